using System;

using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents an exception that occurs when the <see cref="StartRule"/> and <see cref="PrecedingRule"/> rules evaluate to a state where
	/// the <see cref="Activity"/> and its Line Rules cannot be evaluated and executed.
	/// </summary>
	public abstract class ExceptionRule : ExecutableItem
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="ExceptionRule"/> class.
		/// </summary>
		public ExceptionRule()
			: base()
		{
			// The stored property name is "Exception", not the type name. Persisted data relies on
			// this key.
			this.PropertyName = "Exception";
			this.SetModified( false );
		}


		/// <summary>
		/// Creates the code generator based on the parent object for this instance.
		/// </summary>
		/// <returns></returns>
		internal override ExecutableItemCodeGenerator CreateGenerator()
		{
			// The generator is created the same way for any container.
			return new ExceptionRuleCodeGenerator(this);
		}
	}
}
