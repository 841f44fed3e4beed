using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Xml.Serialization;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// A type-declaration base object.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public abstract class TypedItemBase : ModelItemBase, IReferableItem, ITypedItem, IReferableItem<TypedItemRefBase>, ICloneable
	{
		/// <summary>
		/// The <see cref="DebuggerName"/>.
		/// </summary>
		/// <value>The debugger name.</value>
		internal override String DebuggerName
		{
			get
			{
				// Escaped braces yield the namespace in braces before the name, e.g. Namespace
				// "Sales" and Name "Order" give "{Sales}Order".
				return String.Format("{{{0}}}{1}", Namespace, Name);
			}
		}

		#region Fields
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private String _namespace;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private Boolean _exclude;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private String _description;
		#endregion

		#region .ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="TypedItemBase"/> class.
		/// </summary>
		public TypedItemBase()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypedItemBase"/> class.
		/// </summary>
		/// <param name="name">The item name.</param>
		/// <param name="ns">The item namespace.</param>
		public TypedItemBase(String name, String ns)
			: base()
		{
			// An empty string is rejected as well as null, both with ArgumentNullException.
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}
			if (String.IsNullOrEmpty(ns))
			{
				throw new ArgumentNullException("ns");
			}
			Name = name;
			_namespace = ns;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypedItemBase"/> class.
		/// </summary>
		/// <param name="info">The serialization data.</param>
		/// <param name="context">The streaming context.</param>
		protected TypedItemBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// These keys must match the ones GetObjectData writes, or deserialization fails for
			// saved items.
			Exclude = info.GetBoolean("Exclude");
			// Assigned through the property setters, so ChangeProperty runs during
			// deserialization.
			Namespace = info.GetString("Namespace");
			Description = info.GetString("Description");
		}
		#endregion

		#region ICloneable implementation
		Object ICloneable.Clone()
		{
			return OnClone();
		}

		/// <summary>
		/// <see cref="ICloneable"/>.
		/// </summary>
		/// <returns>The cloned object.</returns>
		protected virtual Object OnClone()
		{
			// Creates a new instance of the same item type, then copies only the base fields.
			// Derived types with more state should override this and extend the result.
			var clone = (TypedItemBase)ModelItemBase.GetInstanceOfType(this.ItemType);
			clone.Name = this.Name;
			// Copies through the setters, so each assignment goes through ChangeProperty on the
			// clone.
			clone.Association = this.Association;
			clone.Exclude = this.Exclude;
			clone.Namespace = this.Namespace;
			clone.Description = this.Description;
			return clone;
		}
		#endregion

		#region ITypedItem Members
		/// <summary>
		/// An optional description of this item.
		/// </summary>
		public String Description
		{
			get
			{
				return _description;
			}
			set
			{
				// Each setter routes through ChangeProperty with AssociationType.None rather than
				// assigning the field directly.
				this.ChangeProperty("Description", ref _description, value, AssociationType.None);
			}
		}

		/// <summary>
		/// If set, do not add this item when generating code.
		/// </summary>
		public Boolean Exclude
		{
			get
			{
				return _exclude;
			}
			set
			{
				this.ChangeProperty("Exclude", ref _exclude, value, AssociationType.None);
			}
		}

		/// <summary>
		/// The namespace this item belongs to.
		/// </summary>
		public String Namespace
		{
			get
			{
				return _namespace;
			}
			set
			{
				this.ChangeProperty("Namespace", ref _namespace, value, AssociationType.None);
			}
		}

		/// <summary>
		/// Name and namespace, ({0}, ns={1})
		/// </summary>
		public override String UniqueName
		{
			get
			{
				// E.g. a base unique name "Order" and namespace "Sales" give "Order, ns=Sales".
				return String.Format("{0}, ns={1}", base.UniqueName, this.Namespace);
			}
		}

		#region IReferableItem
		/// <summary>
		/// Both GetReference interface implementations route to OnGetReference, so derived types
		/// implement it once.
		/// </summary>
		TypedItemRefBase IReferableItem.GetReference()
		{
			return OnGetReference();
		}
		#endregion
		#endregion

		/// <summary>
		/// When implemented in a derived class, returns a newly create model reference.
		/// </summary>
		/// <returns>A ModelReference.</returns>
		protected abstract TypedItemRefBase OnGetReference();

		/// <summary>
		/// Gets object data to serialize the current object.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Fields are written directly; the key names are shared with the deserialization
			// constructor.
			info.AddValue("Exclude", this._exclude);
			info.AddValue("Namespace", this._namespace);
			info.AddValue("Description", this._description);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override Int32 GetHashCode()
		{
			// Combines the same fields Equals compares, so equal items produce equal hash codes;
			// keep the two in step.
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), this.Namespace, this.Exclude, this.Description);
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		/// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		public override Boolean Equals(Object obj)
		{
			// Namespace is compared ordinally, so case differences make items unequal.
			var other = obj as TypedItemBase;
			return other != null
				&& base.Equals(other)
				&& StringComparer.Ordinal.Equals(this.Namespace, other.Namespace)
				&& this.Exclude == other.Exclude
				&& this.Description.IsEqual(other.Description);
		}

		#region IReferableItem<TypedItemRefBase>
		TypedItemRefBase IReferableItem<TypedItemRefBase>.GetReference()
		{
			return OnGetReference();
		}
		#endregion
	}
}
