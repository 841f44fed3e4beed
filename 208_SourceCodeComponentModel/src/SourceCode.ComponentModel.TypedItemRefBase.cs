/*
 * Base for referenced items that carry a namespace beside the name kept by RefBase. The namespace
 * takes part in equality, hashing, serialization under the "Namespace" key, cloning and the
 * debugger name, and InferNamespace derives a namespace for a target when none is given.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Base class for all items that can define a namespace.
	/// </summary>
	[DebuggerDisplay("{DebuggerDisplay}")]
	public abstract class TypedItemRefBase : RefBase, ITypedItem
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _namespace;

		internal override string DebuggerName
		{
			get { return string.Format("{0} {1}", Namespace, Name); }
		}

		/// <summary>
		/// Create an instance of TypedItemRefBase with a name and a namespace.
		/// </summary>
		public TypedItemRefBase(string name, string ns)
		{
			// The name must be non-empty, but an empty namespace is allowed; only null is
			// rejected.
			if (String.IsNullOrEmpty(name))
				throw new ArgumentNullException("name");

			if (ns == null)
				throw new ArgumentNullException("ns");

			this.Name = name;
			this._namespace = ns;
		}

		/// <summary>
		/// Initializes a new instance of the TypedItemRefBase.
		/// </summary>
		protected TypedItemRefBase()
		{
		}

		/// <summary>
		/// Initializes a new instance of the TypedItemRefBase.
		/// </summary>
		protected TypedItemRefBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Unlike the public constructor, this sets the namespace through the property, so it
			// passes through ChangeProperty.
			this.Namespace = info.GetString("Namespace");
		}

		/// <summary>
		/// Property Namespace item.
		/// </summary>
		public override string Namespace
		{
			get { return _namespace; }
			set { ChangeProperty("Namespace", ref _namespace, value, AssociationType.None); }
		}

		#region Overloaded

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Namespace", _namespace);
		}

		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode(new object[] { base.GetHashCode(), Namespace });
		}

		public override bool Equals(object obj)
		{
			TypedItemRefBase other = obj as TypedItemRefBase;
			// Namespaces compare ordinally, so items differing only in namespace case are unequal;
			// GetHashCode mixes the same namespace into the base hash, keeping the two consistent.
			return other != null && (base.Equals(other) && StringComparer.Ordinal.Equals(Namespace, other.Namespace));
		}

		/// <summary>
		/// A non-empty ns is returned unchanged. Otherwise the target's own namespace is used; if
		/// that is non-empty, has no '*' and parses without an object name, the target's name
		/// becomes the object name under the same root. A target that is not an ITypedItem yields
		/// an empty string.
		/// </summary>
		protected static string InferNamespace(RefBase target, string ns)
		{
			if (String.IsNullOrEmpty(ns))
			{
				string result = "";
				ITypedItem item = target as ITypedItem;
				if (item != null)
				{
					result = item.Namespace;
				}

				if (!String.IsNullOrEmpty(result) && !result.Contains("*"))
				{
					FormalNamespace fullNamespace = FormalNamespace.Parse(result);
					if (string.IsNullOrEmpty(fullNamespace.ObjectName))
						return new FormalNamespace(fullNamespace.RootNamespace, target.Name).ToString();
				}

				return result;
			}
			return ns;
		}

		protected override object OnClone()
		{
			var copy = (TypedItemRefBase)base.OnClone();
			copy.Namespace = this.Namespace;
			return copy;
		}

		#endregion
	}
}
