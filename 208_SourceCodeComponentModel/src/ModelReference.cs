/*
 * Names a model by name and namespace; all state lives in TypedItemRefBase, and this class fixes
 * the item type to ModelReference and passes its constructors through, the protected one
 * rebuilding it from serialized data.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// A reference to a model by its name and namespace.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "modelRef", Namespace = "urn:SourceCode/ComponentModel")]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public class ModelReference : TypedItemRefBase
	{
		internal ModelReference()
		{
		}

		public ModelReference(string name, string ns)
			: base(name, ns)
		{
		}

		protected ModelReference(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override ItemTypes ItemType
		{
			get { return ItemTypes.ModelReference; }
		}
	}
}
