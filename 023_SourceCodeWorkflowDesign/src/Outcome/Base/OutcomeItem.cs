/*
 * One named outcome: a SimpleRule plus an ItemLocked flag. When built with a parent, it gets a
 * name unique among its siblings, which ContainedList finds through the owning succeeding rule's
 * Outcomes. The rule is created lazily. OnSave writes the rule only when set and ItemLocked only
 * when true. Clone deep-copies the rule.
 */
using System.Collections;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring.Design;

namespace SourceCode.Workflow.Design.Outcome.Base
{
	/// <summary>
	/// Outcome Item will hold the name/value 
	/// </summary>
	public class OutcomeItem : K2Object
	{
		#region Fields
		private bool _itemLocked;
		private SimpleRule _rule;
		#endregion

		#region Constructors
		public OutcomeItem()
		{}

		public OutcomeItem(PersistableContainerObject parent)
			: this()
		{
			Container = parent;
			// Container must be set first, because ContainedList reads it to find the sibling
			// names the generated name must avoid.
			Name = NameGenerationService.GenerateUniqueName(ContainedList, this.SerializationName);
		}

		#endregion

		#region Properties
		public bool ItemLocked
		{
			get{ return _itemLocked; }
			set
			{
				this.OnNotifyPropertyChanged<bool>(
					"ItemLocked",
					ref _itemLocked,
					value
					);
			}
		}

		public SimpleRule Rule
		{
			get
			{
				if (_rule == null)
				{
					// The default rule goes through the Rule setter, the same path as an assigned
					// rule.
					Rule = new SimpleRule();
				}
				return _rule;
			}
			set
			{
				this.OnNotifyPropertyChanged<SimpleRule>(
					"Rule",
					ref _rule,
					value
					);
			}
		}

		protected override System.Collections.IEnumerable ContainedList
		{
			get 
			{
				//now we only have a set of choices being outcomeitems, so we will need to cast the object based on the container
				if (Container != null)
				{
					// Only the two outcome succeeding-rule types are recognised; any other
					// container yields null.
					if (Container is OutcomeSucceedingRule)
					{
						return ((OutcomeSucceedingRule)Container).Outcomes;
					}
					else if (Container is OutcomeEventSucceedingRule)
					{
						return ((OutcomeEventSucceedingRule)Container).Outcomes;
					}
				}
				return null;
			}
		}

		#endregion

		#region Methods
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);
			if (content.HasProperty("ItemLocked"))
			{
				ItemLocked = content.GetPropertyAsBoolean ("ItemLocked");
			}
			if (content.HasProperty("Rule"))
			{
				// The "as" cast yields null for a non-SimpleRule value, and the getter then
				// supplies a new rule.
				Rule = content.GetPropertyAsPersistableObject("Rule") as SimpleRule;
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			if (null != _rule)
			{
				content.SetProperty ("Rule", _rule);
			}
			if (_itemLocked)
			{
				// Only true is stored, so a missing key leaves the item unlocked.
				content.SetProperty ("ItemLocked",_itemLocked);
			}
		}
		#endregion

		#region IEditable Members

		public override T Clone<T>()
		{
			OutcomeItem r = base.Clone<OutcomeItem>();
			if (null != _rule)
			{
				// The rule is cloned rather than shared, so editing the copy's rule leaves this
				// item unchanged.
				r.Rule = _rule.Clone<SimpleRule>();
			}
			if (_itemLocked)
			{
				r.ItemLocked = _itemLocked;
			}
			return r as T;
		}
		#endregion

		#region Dispose methods
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (null != _rule)
				{
					_rule.Dispose();
				}
			}
			// The rule reference is dropped in both disposal paths; a later read of Rule creates a
			// fresh one.
			_rule = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
