using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using SourceCode.ComponentModel.Collections;
using SourceCode.ComponentModel.Design;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// The base of every item of a model: it carries the id the model hands out, the name, the
	/// parent the item hangs under and the association it has with that parent. Property changes
	/// go through ChangeProperty, which adopts item values and tells the model and its change
	/// manager.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("{DebuggerDisplay}")]
	public abstract class ModelItemBase : INamedItem, IModelItem, ISerializable, INotifyPropertyChanged, IVisitable, IDisposable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private uint _id;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _name;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ModelItemBase _parentItem;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AssociationType _association;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool _modified;

		protected ModelItemBase()
		{
		}

		protected ModelItemBase(SerializationInfo info, StreamingContext context)
		{
			_id = info.GetUInt32("Id");
			_name = info.GetString("Name");
			_association = (AssociationType)info.GetInt32("Association");
		}

		internal virtual string DebuggerName
		{
			get { return Name; }
		}

		internal virtual string DebuggerDisplay
		{
			get { return string.Format("{0} ({1})", DebuggerName, Id); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public uint Id
		{
			get { return _id; }
			internal set { _id = value; }
		}

		public string Name
		{
			get { return _name; }
			set { ChangeProperty("Name", ref _name, value, AssociationType.None); }
		}

		public virtual string UniqueName
		{
			get { return Name; }
		}

		public abstract ItemTypes ItemType { get; }

		/// <summary>
		/// The model this item hangs under, found through its parents; null while the item is not
		/// part of a model.
		/// </summary>
		public Model Model
		{
			get
			{
				ModelItemBase item = this;
				while (item._parentItem != null)
					item = item._parentItem;
				return item as Model;
			}
		}

		IModel IModelItem.Model
		{
			get { return Model; }
		}

		public ModelItemBase ParentItem
		{
			get { return _parentItem; }
			set { _parentItem = value; }
		}

		IModelItem IModelItem.ParentItem
		{
			get { return _parentItem; }
			set { _parentItem = (ModelItemBase)value; }
		}

		public AssociationType Association
		{
			get { return _association; }
			set { _association = value; }
		}

		public bool Modified
		{
			get { return _modified; }
		}

		/// <summary>
		/// Stores a new value for a property. An item value is adopted by this item, or cloned
		/// when it is a reference that already belongs to another item, and the value it replaces
		/// is let go. The model and the change manager hear of the change before PropertyChanged
		/// is raised.
		/// </summary>
		protected void ChangeProperty<T>(string propertyName, ref T field, T value, AssociationType association)
		{
			// Items are compared by instance, since an equal copy still replaces the item held;
			// other values are compared by value.
			if (field is ModelItemBase || value is ModelItemBase ? ReferenceEquals(field, value) : EqualityComparer<T>.Default.Equals(field, value))
				return;

			var oldValue = field;
			var newItem = value as ModelItemBase;
			if (newItem is RefBase && newItem.ParentItem != null && newItem.ParentItem != this)
			{
				newItem = (ModelItemBase)((ICloneable)newItem).CreateClone();
				value = (T)(object)newItem;
			}

			var oldItem = oldValue as ModelItemBase;
			if (oldItem != null && oldItem.ParentItem == this)
			{
				oldItem.ParentItem = null;
				if (association != AssociationType.None)
					oldItem.Association = AssociationType.None;
			}

			if (newItem != null)
			{
				if (newItem.ParentItem == null)
					newItem.ParentItem = this;
				if (association != AssociationType.None)
					newItem.Association = association;
			}

			field = value;
			_modified = true;

			var model = Model;
			if (model != null)
			{
				((IChangeEvents)model).PropertyChanged(this, propertyName, oldValue, value);
				var changeManager = model.GetService<IChangeManagerService>();
				if (changeManager != null)
					changeManager.ItemPropertyChanged(this, propertyName, oldValue, value);
			}

			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, e);
		}

		void IVisitable.Accept(IVisitor visitor)
		{
			if (visitor == null)
				throw new ArgumentNullException("visitor");
			OnAccept(visitor);
		}

		/// <summary>
		/// Hands each child item to the visitor.
		/// </summary>
		protected virtual void OnAccept(IVisitor visitor)
		{
		}

		/// <summary>
		/// Every item of type T below this item, found by walking its children.
		/// </summary>
		public IEnumerable<T> GetDescendants<T>() where T : ModelItemBase
		{
			var descendants = new List<T>();
			var visitor = new GenericVisitor<T>(this);
			visitor.Action = x => { if (!ReferenceEquals(x, this)) descendants.Add(x); };
			visitor.Execute();
			return descendants;
		}

		/// <summary>
		/// Creates an empty item of the given type, as cloning needs.
		/// </summary>
		internal static ModelItemBase GetInstanceOfType(ItemTypes itemType)
		{
			switch (itemType)
			{
				case ItemTypes.File: return new FileItem();
				case ItemTypes.FileReference: return new FileItemRef();
				case ItemTypes.Model: return new Model();
				case ItemTypes.PropertyReference: return new PropertyRef();
				case ItemTypes.MethodReference: return new MethodRef();
				case ItemTypes.ValueReference: return new ValueRef();
				case ItemTypes.ParameterReference: return new ParameterRef();
				case ItemTypes.ListOfTypeReference: return new ListOfTypeRef();
				case ItemTypes.TypeReference: return new TypeRef();
				case ItemTypes.ComplexType: return new ComplexType();
				case ItemTypes.Method: return new Method();
				case ItemTypes.Parameter: return new Parameter();
				case ItemTypes.Property: return new Property();
				case ItemTypes.Variable: return new Variable();
				case ItemTypes.VariableReference: return new VariableRef();
				case ItemTypes.ModelReference: return new ModelReference();
				default: throw new NotSupportedException(string.Format(Resources.ErrorVisitableItemNotSupported, itemType));
			}
		}

		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Id", _id);
			info.AddValue("Name", _name);
			info.AddValue("Association", (int)_association);
		}

		public override int GetHashCode()
		{
			return AdvancedMath.CalculateHashCode(Name, (int)ItemType);
		}

		/// <summary>
		/// Items are equal by content: the same item type and name. The id is left out, so a clone
		/// equals its source.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as ModelItemBase;
			return other != null
				&& ItemType == other.ItemType
				&& StringComparer.Ordinal.Equals(Name, other.Name);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			PropertyChanged = null;
		}
	}
}
