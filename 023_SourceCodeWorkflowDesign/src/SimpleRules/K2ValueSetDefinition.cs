/*
 * Models named destinations grouped into named destination sets, where each set also carries a
 * SimpleRule, plus the two collections that hold them. Destination stores a name, a K2Field value
 * and a DestinationTypes value; DestinationSet owns a DestinationCollection and a lazily created
 * rule. Both collections find items by name without regard to case and take the first match. Each
 * object saves only non-default members, loads whichever are present, deep-copies its children in
 * Clone and disposes them in Dispose. A Destination finds its sibling list through its parent set,
 * while a DestinationSet finds its list through a DestinationSets property looked up by reflection
 * on its container.
 */
using System;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Collections;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.Design.SimpleRules
{
	/// <summary> A collection of Destination Set objects </summary>
	public class DestinationCollection : PersistableObjectCollectionBase<DestinationSet, Destination>
	{
		internal DestinationCollection(DestinationSet parent) : base(parent){}
		/// <summary>
		/// Linear scan with invariant-culture, case-insensitive comparison: with names "Approve"
		/// and "approve" in that order, a search for either returns the first one's index; -1 when
		/// nothing matches.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			int index = -1;
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (String.Compare(this[i].Name, name, StringComparison.InvariantCultureIgnoreCase) == 0) //Found it 
				{
					index = i;
					break;
				}
			}
			return index;
		}
	}

	public class DestinationSetCollection : PersistableObjectCollectionBase<PersistableContainerObject, DestinationSet>
	{
		internal DestinationSetCollection(PersistableContainerObject parent) : base(parent) { }
		protected override int GetItemIndexByName(string name)
		{
			int index = -1;
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (String.Compare(this[i].Name, name, StringComparison.InvariantCultureIgnoreCase) == 0) //Found it 
				{
					index = i;
					break;
				}
			}
			return index;
		}
		/// <summary>
		/// Identity is by name, so two different DestinationSet objects whose names differ only in
		/// case report the same index.
		/// </summary>
		public override int IndexOf(DestinationSet item)
		{
			return GetItemIndexByName(item.Name);
		}
	}

	public class Destination : PersistableContainerObject
	{
		#region Private Properties relating to this object

		private String _name;
		private K2Field _value;
		/// <summary>
		/// Stays at default(DestinationTypes) unless set, and OnSave does not write that default.
		/// </summary>
		private DestinationTypes _type;

		#endregion Private Properties relating to the line

		#region Constructs

		public Destination()
		{
			_name = String.Empty;
		}

		public Destination(string name)
			: this()
		{
			this._name = name;
		}

		public string Name
		{
			get { return _name; }
			set
			{
				OnNotifyPropertyChanged<string>("Name", ref this._name, value);
			}
		}

		public K2Field Value
		{
			get
			{
				if (_value == null)
				{
					// Created with this destination as its container.
					_value = new K2Field(this);
				}
				return _value;
			}
			set { OnNotifyPropertyChanged("Value", ref (this._value), value); }
		}

		public DestinationTypes Type
		{
			get { return _type; }
			set { OnNotifyPropertyChanged<DestinationTypes>("Type", ref (_type), value); }
		}



		#endregion Constructs

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (!String.IsNullOrEmpty(this._name)) content.SetProperty("Name", this._name);
			if (!K2Field.IsNullOrEmpty(_value)) content.SetProperty("Value", _value);
			// The default enum value is not written, and OnLoad then leaves Type at that default,
			// so it still round-trips.
			if (_type != default(DestinationTypes)) content.SetProperty("DestinationType", _type);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");
			if (content.HasProperty("Value")) Value = (K2Field)content.GetPropertyAsPersistableObject("Value");
			if (content.HasProperty("DestinationType")) Type = (DestinationTypes)content.GetPropertyAsEnum("DestinationType", typeof(DestinationTypes));
		}

		#region Overrides

		public override T Clone<T>()
		{
			Destination clone = base.Clone<Destination>();
			clone.Name = _name;
			// An empty value is not copied; the copy's getter creates a fresh empty field with the
			// copy as its container.
			if (!K2Field.IsNullOrEmpty(_value)) clone.Value = _value.Clone<K2Field>();
			clone.Type = _type;
			return clone as T;
		}

		#region Containment Methods & Access

		public DestinationSet DestinationSet
		{
			get { return this.Container as DestinationSet; }
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				// Assumes any container is a DestinationSet; that set's Destinations collection is
				// the list this object belongs to.
				if (this.Container != null)
				{
					return (this.Container as DestinationSet).Destinations;
				}
				return null;
			}
		}

		#endregion Containment Methods & Access

		#region Disposable Methods

		protected override void Dispose(bool disposing)
		{
			// Repeated calls return early here.
			if (IsDisposed) return;
			if (disposing)
			{
				if (_value != null) _value.Dispose();
			}

			_name = null;
			_value = null;
			base.Dispose(disposing);
		}

		#endregion Disposable Methods

		#endregion

	}

	/// <summary> An object to represent a set of destinations </summary>
	public class DestinationSet : PersistableContainerObject
	{
		#region Private Properties relating to this line

		private String _name;
		private SimpleRule _rule;
		/// <summary>
		/// Created in the constructor, and recreated by the getter if it is absent.
		/// </summary>
		private DestinationCollection _destinations;

		#endregion Private Properties relating to this line

		#region Constructs

		public DestinationSet()
		{
			_name = String.Empty;
			_destinations = new DestinationCollection(this);
		}

		public DestinationSet(string name)
			: this()
		{
			this._name = name;
			// Called after the name is stored directly in the field, so the newly built set is
			// marked as not modified.
			SetModified(false);
		}

		#endregion Constructs

		#region Public Properties

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				OnNotifyPropertyChanged<string>("Name", ref this._name, value);
			}
		}

		public SimpleRule Rule
		{
			get
			{
				if (_rule == null)
				{
					// The lazy default goes through the setter and so through
					// OnNotifyPropertyChanged.
					Rule = new SimpleRule();
				}
				return _rule;
			}
			set
			{
				OnNotifyPropertyChanged<SimpleRule>("Rule", ref _rule, value);
			}
		}

		public DestinationCollection Destinations
		{
			get
			{
				if (_destinations == null)
				{
					_destinations = new DestinationCollection(this);
				}
				return _destinations;
			}
		}

		public PersistableContainerObject Parent
		{
			get
			{
				return this.Container;
			}
		}
		#endregion Public Properties

		#region Private Methods
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!String.IsNullOrEmpty(this._name)) content.SetProperty("Name", this.Name);
			if ((_destinations != null) && (_destinations.Count > 0)) content.SetListProperty("Destinations", _destinations);
			// A rule is saved only when it has at least one expression, so a rule with no
			// expressions is not persisted and comes back as a fresh empty rule on first read;
			// reading _rule.Expressions here also creates the rule's list if it was null.
			if ((_rule != null) && (_rule.Expressions.Count > 0)) content.SetProperty("Rule", _rule);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");
			if (content.HasProperty("Destinations")) content.GetListProperty("Destinations", Destinations);
			if (content.HasProperty("Rule")) Rule = (SimpleRule)content.GetPropertyAsPersistableObject("Rule");
		}
		#endregion Private Methods

		#region Override Methods & Impelemtation

		protected override IEnumerable ContainedList
		{
			get
			{
				if (this.Container != null)
				{
					// Looks up a public DestinationSets property returning
					// DestinationSetCollection on whatever type the container is, so any container
					// can hold sets without a shared base type; null is returned when there is no
					// such readable property.
					System.Reflection.PropertyInfo property = this.Container.GetType().GetProperty("DestinationSets", typeof(DestinationSetCollection));
					if (property != null)
					{
						if (property.CanRead)
						{
							return (DestinationSetCollection)property.GetGetMethod().Invoke(this.Container, null);
						}
					}
				}
				return null;
			}
		}

		public override T Clone<T>()
		{
			DestinationSet clone = base.Clone<DestinationSet>();

			clone.Name = _name;
			// The rule and each destination are cloned, so the copy shares no children with this
			// set.
			if(_rule != null) clone.Rule = _rule.Clone<SimpleRule>();
			if(_destinations != null)
			{
				foreach(Destination p in _destinations)
				{
					clone.Destinations.Add(p.Clone<Destination>());
				}
			}
			return clone as T;
		}

		#region Disposable Pattern

		protected override void Dispose(bool disposing)
		{
			// Repeated calls return early here.
			if (IsDisposed) return;
			if (disposing)
			{
				if (_destinations != null) _destinations.Dispose();
				if (_rule != null) _rule.Dispose();
			}
			_destinations = null;
			_name = null;
			_rule = null;
			base.Dispose(disposing);
		}

		#endregion

		#endregion Override Methods & Impelemtation

	}
}
