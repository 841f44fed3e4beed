/*
 * Base for event-level succeeding rules that pick among named outcomes. The outcomes live in a
 * lazily created OutcomeCollection and are saved as the list "Outcomes" only when non-empty. At
 * build time the class adds helper code files from "Outcome.SucceedingRule\EventHelper". It then
 * flattens the outcomes into configuration keys: SetCount, plus OutcomeRuleN and OutcomeNameN for
 * each index N. Validation is delegated to Common.ValidateOutcomeSucceedingRule.
 */
using System;
using System.Linq;
using SourceCode.Workflow.Design.Outcome.Base;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring.Design;
using SourceCode.Workflow.Design.Common;

using SourceCode.Framework;
using SourceCode.Configuration.Support;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design.Outcome.Base
{
	public abstract class OutcomeEventSucceedingRule : EventSucceedingRule
	{
		#region Fields
		private OutcomeCollection _outcomes;
		#endregion

		#region Constructors
		public OutcomeEventSucceedingRule()
		{}
		#endregion

		#region properties
		public OutcomeCollection Outcomes
		{
			get
			{
				// The collection is created on first read with this rule as its parent. OnSave,
				// build and Clone read _outcomes directly so they do not create an empty one.
				if (_outcomes == null)
				{
					_outcomes = new OutcomeCollection(this);
				}
				
				return _outcomes;
			}
		}
		#endregion

		#region Overridden methods
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);

			if (content.HasProperty("Outcomes"))
			{
				// Clearing first makes the loaded list replace existing items rather than append
				// to them.
				Outcomes.Clear();
				content.GetListProperty ("Outcomes", Outcomes);
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			if (null != _outcomes && _outcomes.Count > 0)
			{
				content.SetListProperty ("Outcomes",_outcomes);
			}
		}

		protected override void PrepareCodeFiles()
		{
			base.PrepareCodeFiles ();

			if (Extender != null)
			{
				CodeFileResolver cfr = new CodeFileResolver(Extender, @"Outcome.SucceedingRule\EventHelper");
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

			int setCount = 0;
			if (null != _outcomes)
			{
				setCount = _outcomes.Count;
			}
			// SetCount is written even with no outcomes, as 0, so the build always finds it.
			Extender.Configuration["SetCount"] = ConfigSettingFactory.CreateField<int>(setCount);
			if (null != _outcomes)
			{
				int intCounter = 0;
				foreach (OutcomeItem oi in _outcomes)
				{
					// Indexes follow collection order. For example, outcomes "Approve" and
					// "Decline" give SetCount 2, OutcomeName0 "Approve" with OutcomeRule0 from its
					// rule, and OutcomeName1 "Decline" with OutcomeRule1.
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
			OutcomeEventSucceedingRule Clone = base.Clone<OutcomeEventSucceedingRule>();
			if (null != _outcomes)
			{
				foreach (OutcomeItem oi in _outcomes)
				{
					// Each item is deep-cloned and added through OutcomeCollection.Add, so its
					// duplicate-name check applies to the clone.
					Clone.Outcomes.Add(oi.Clone<OutcomeItem>());
				}
			}
			return Clone as T;
		}

		#endregion

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (null != _outcomes)
				{
					_outcomes.Dispose();
				}
			}
			// The field is cleared in both disposal paths; a later read of Outcomes builds a new
			// empty collection.
			_outcomes = null;
			base.Dispose(disposing);
		}

		#endregion

		#region Validation Method
		protected override ValidationErrorCollection Validate()
		{
			ValidationErrorCollection validationErrors = base.Validate();
			// Base errors are collected first, and outcome checks append to the same collection.
			Common.ValidateOutcomeSucceedingRule(this, validationErrors);
			return validationErrors;
		}
		#endregion

	}
}
