using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client.BaseClasses;

namespace SourceCode.SmartObjects.Client
{
	/// <summary>
	/// Class that holds information concerning joins in filters
	/// </summary>
	public class Join : BaseContainer
	{
		/// <summary>
		/// Both ends start as empty SmartObjects, so From and To are non-null until set to null.
		/// </summary>
		private SmartObject _from = new SmartObject();
		private SmartObject _to = new SmartObject();
		private JoinType _type;
		private JoinScope _scope;
		private ConditionCollection _conditions;

		/// <summary>
		/// Instance constructor
		/// </summary>
		public Join()
		{
			// The collection is given this join as its owner.
			this._conditions = new ConditionCollection(this);
		}

		/// <summary>
		/// Gets or sets the SmartObject to join from
		/// </summary>
		public SmartObject From
		{
			get { return this._from; }
			set { this._from = value; }
		}

		/// <summary>
		/// Gets or sets the SmartObject to join to
		/// </summary>
		public SmartObject To
		{
			get { return this._to; }
			set { this._to = value; }
		}

		/// <summary>
		/// Gets or sets the JoinType
		/// </summary>
		public JoinType Type
		{
			get { return this._type; }
			set { this._type = value; }
		}

		/// <summary>
		/// Gets or sets the Join scope
		/// </summary>
		public JoinScope Scope
		{
			get { return this._scope; }
			set { this._scope = value; }
		}

		/// <summary>
		/// Gets the condition(s) for this join
		/// </summary>
		public ConditionCollection Conditions
		{
			get { return this._conditions; }
		}

		/// <summary>
		/// Gets the joindetails
		/// </summary>
		public JoinDetails JoinDetails
		{
			// Null when the join is not held by a JoinDetails container.
			get { return this.Container as JoinDetails; }
		}

		/// <summary>
		/// The ContainedList
		/// </summary>
		protected internal override IEnumerable ContainedList
		{
			get
			{
				if (this.JoinDetails != null)
				{
					return this.JoinDetails.Joins;
				}
				// Null tells the base class there is no sibling list when the join has no
				// JoinDetails container.
				return null;
			}
		}
		/// <summary>
		/// Adds a condition and toProperty/fromProperty
		/// </summary>
		/// <param name="toProperty">The to property</param>
		/// <param name="fromProperty">The from property</param>
		public void AddCondition(SmartProperty toProperty, SmartProperty fromProperty)
		{
			Condition item = new Condition();
			item.To = toProperty;
			item.From = fromProperty;
			this._conditions.Add(item);
		}


		#region "IDisposable & ICloneable"
		/// <summary>
		/// Interface that implements dispose
		/// </summary>
		public override void Dispose()
		{
			if (_conditions != null)
			{
				this._conditions.Dispose();
			}
		}

		/// <summary>
		/// Interface that implements clone
		/// </summary>
		/// <returns>a clone of this class</returns>
		public override object DeepClone()
		{
			// MemberwiseClone shares the conditions and both SmartObjects with the source, so each
			// is replaced with its own copy below.
			Join item = (Join)this.MemberwiseClone();
			// A fresh collection owned by the clone keeps cloned conditions from being added to
			// the source's collection.
			item._conditions = new ConditionCollection(item);
			foreach (Condition condition in this.Conditions)
			{
				item.Conditions.Add((Condition)condition.DeepClone());
			}
			// A null From or To stays null on the clone.
			if (this.From != null)
			{
				item._from = (SmartObject)this.From.DeepClone();
			}
			if (this.To != null)
			{
				item._to = (SmartObject)this.To.DeepClone();
			}
			return item;
		}
		#endregion
	}
}
