/*
 * Activity-level succeeding rule that picks among named outcomes. Like the event variant, it holds
 * an OutcomeCollection, saves it under "Outcomes", adds helper code files from
 * "Outcome.SucceedingRule\Helper", and writes SetCount, OutcomeRuleN and OutcomeNameN at build
 * time. On load, save and build it also makes sure the parent activity has "Outcome" and "Action
 * Result" data fields. During the build it registers the outcome succeeding-rule property
 * definition. Once it is placed in a container, it watches for item removal: when a client event
 * is removed from an activity that uses an outcome rule, the lines tied to each outcome are
 * removed, the rule is cleared, and the simple-rule definition is restored.
 */
using System;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Workflow.Design.Common;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Authoring;

using SourceCode.Framework;
using SourceCode.Configuration.Support;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Outcome.Base
{
	public abstract class OutcomeSucceedingRule : SucceedingRule
	{
		#region Fields
		private OutcomeCollection _outcomes;

		#endregion

		#region Constructors
		public OutcomeSucceedingRule()
		{}
		#endregion

		#region Properties

		public OutcomeCollection Outcomes
		{
			get
			{
				if (_outcomes == null)
				{
					_outcomes = new OutcomeCollection(this);
				}
				
				return _outcomes;
			}
		}
		#endregion

		#region Overridden Methods
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);

			if (content.HasProperty("Outcomes"))
			{
				Outcomes.Clear();
				// Clearing first makes the loaded list replace the current outcomes instead of
				// adding to them.
				content.GetListProperty ("Outcomes", Outcomes);
			}
			EnsureThatRequiredDataFieldsExists();
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			if (null != _outcomes && _outcomes.Count > 0)
			{
				content.SetListProperty ("Outcomes",_outcomes);
			}
			// The fields are ensured after the base save, so saving also repairs an activity
			// missing them.
			EnsureThatRequiredDataFieldsExists();
		}

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles ();

			if (Extender != null)
			{
				CodeFileResolver cfr = new CodeFileResolver(Extender, @"Outcome.SucceedingRule\Helper");
				CodeFile[] cfc = cfr.GetCodeFilesFromDisk();
				foreach (CodeFile cf in cfc)
				{
					if (!Extender.CodeFiles.Contains(cf.FileName))
						Extender.CodeFiles.Add(cf);
				}
			}
		}

		protected override void PrepareConfigurationForBuild()
		{
			base.PrepareConfigurationForBuild ();
			// Data fields are ensured before the property definition and the configuration
			// settings are written.
			EnsureThatRequiredDataFieldsExists();

			Common.EnsureThatSucceedingRulePropertyDefinitionExists(Parent as Authoring.Activity, Common.SucceedingRuleTypes.OutcomeSucceedingRule);

			int setCount = 0;
			if (null != _outcomes)
			{
				setCount = _outcomes.Count;
			}
			Extender.Configuration["SetCount"] = ConfigSettingFactory.CreateField<int>(setCount);
			if (null != _outcomes)
			{
				int intCounter = 0;
				foreach (OutcomeItem oi in _outcomes)
				{
					// Indexes follow collection order. For example, three outcomes give SetCount 3
					// and keys OutcomeName0 through OutcomeName2, each paired with its OutcomeRule
					// key.
					Extender.Configuration[string.Format("OutcomeRule{0}", intCounter)] = ConfigSettingFactory.CreateField<bool>(SourceCode.Workflow.Design.SimpleRules.SimpleRuleFactory.CreateSimpleRuleField(oi.Rule));
					Extender.Configuration[string.Format("OutcomeName{0}", intCounter)] = ConfigSettingFactory.CreateField<string>(oi.Name);
					intCounter++;
				}
			}
		}
		#endregion

		#region IEditable Members
		public override T Clone<T>()
		{
			OutcomeSucceedingRule Clone = base.Clone<OutcomeSucceedingRule>();
			if (null != _outcomes)
			{
				foreach (OutcomeItem oi in _outcomes)
				{
					// Items are deep-cloned and added through OutcomeCollection.Add, so its
					// case-insensitive duplicate-name check applies.
					Clone.Outcomes.Add(oi.Clone<OutcomeItem>());
				}
			}
			return Clone as T;
		}

		/// <summary>
		/// Watch for when this succeeding rule is added to a container.
		/// </summary>
		protected override void OnContainerChanged()
		{
			base.OnContainerChanged();
			if(Container != null)
			{
				// The handler is attached to the new container each time the container changes.
				Container.AnyItemRemoving += new EventHandler<ItemChangeEventArgs>(OutcomeSucceedingRule_AnyItemRemoving);
			}
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if(Container != null)
				{
					// A fresh delegate still detaches the earlier one, because delegates compare
					// equal by target and method.
					Container.AnyItemRemoving -= new EventHandler<ItemChangeEventArgs>(OutcomeSucceedingRule_AnyItemRemoving);
				}
				
				if (null != _outcomes)
				{
					_outcomes.Dispose();
				}
			}
			// The reference is dropped in both disposal paths; a later read of Outcomes creates an
			// empty collection.
			_outcomes = null;
			base.Dispose(disposing);
		}

		#endregion

		#region Validation Method
		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection validationErrors = base.Validate();
			Common.ValidateOutcomeSucceedingRule(this, validationErrors);
			return validationErrors;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Handle the event when a container is removing an Item.
		/// </summary>
		/// <param name="sender">object that is sending the event</param>
		/// <param name="e">Information about the event.</param>
		private void OutcomeSucceedingRule_AnyItemRemoving(object sender, ItemChangeEventArgs e)
		{
			// Only client events trigger cleanup; removing any other item is ignored.
			if (e.Item is EventItem && (e.Item as EventItem).Event.Type == EventTypes.Client)
			{
				Activity myActivity = (e.Item as EventItem).Event.Activity;
				// The handler acts on the activity that owns the removed event and that activity's
				// own succeeding rule, which may differ from this instance.
				if (myActivity.SucceedingRule is OutcomeSucceedingRule)
				{
					OutcomeSucceedingRule newSR = (OutcomeSucceedingRule)myActivity.SucceedingRule;

					//go through the outcome items and remove any line to it.
					for (int intCounter = newSR.Outcomes.Count -1; intCounter >=0; intCounter--)
					{
						// Outcomes are visited from the last index to the first, and the lines
						// tied to each are removed from the activity.
						Common.RemoveOutcomeFromLines(newSR.Outcomes[intCounter], myActivity);						
					}
					//succeeding rule
					myActivity.SucceedingRule = null;
					// After the outcome rule is cleared, the activity gets the simple-rule
					// property definition in its place.
					Common.EnsureThatSucceedingRulePropertyDefinitionExists(myActivity, Common.SucceedingRuleTypes.SimpleRuleSucceedingRule);
				}
			}
		}

		private void EnsureThatRequiredDataFieldsExists()
		{
			// "Outcome" is kept per instance and "Action Result" per destination, which succeeding rules
			// read as a list.
			Common.EnsureThatRequiredDataFieldExists(Parent as Authoring.Activity, "Outcome", DataTypes.String, FieldScope.Activity);
			Common.EnsureThatRequiredDataFieldExists(Parent as Authoring.Activity, "Action Result", DataTypes.String, FieldScope.Destination);
		}
		#endregion
	}
}
