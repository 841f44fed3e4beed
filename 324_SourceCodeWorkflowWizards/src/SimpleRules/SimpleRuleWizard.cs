/*
 * Provides two property wizards for editing the simple rule that runs before or after a workflow
 * activity. Initialize checks whether the parent is an activity. If it has no rule of that kind, a
 * new simple rule is created and attached. If it already has a simple rule, that rule is reused.
 * Any other rule type leaves the wizard with no editor page. On finish, the page's edited rule is
 * copied back onto the rule object, and only then does the base finish run.
 */
namespace SourceCode.Workflow.Wizards.SimpleRules
{
	using SourceCode.Configuration;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design.SimpleRules;
	using SourceCode.Workflow.WizardFramework;
	using System.Windows.Threading;

	[ConfigurationName("192BEB05-2569-4e44-BFB4-7ED57C3EC768")]
	public class SimplePrecedingRulePropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
	{
		/// <summary>
		/// Set only when the parent activity has no preceding rule or already holds a simple one;
		/// it stays null otherwise.
		/// </summary>
		private SimplePrecedingRule _rule;
		private SimpleRulesEditorPage _rulesPage;

		public SimplePrecedingRulePropertyWizard()
			: base()
		{
			Definition = new SimplePrecedingRulePropertyWizardDefinition();
		}

		public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
		{
			base.Initialize(e);

			// See if we already have a rule on this activity..
			if (e.Parent is Authoring.Activity)
			{
				Authoring.Activity activity = e.Parent as Authoring.Activity;

				if (activity.PrecedingRule == null)
				{
					// A missing rule is created and attached here during initialization, not at
					// finish, so the activity holds an empty simple rule before any editing.
					activity.PrecedingRule = new SimplePrecedingRule();
					_rule = (SimplePrecedingRule)activity.PrecedingRule;
				}
				else if (activity.PrecedingRule is SimplePrecedingRule)
				{
					_rule = (SimplePrecedingRule)activity.PrecedingRule;
				}
			}

			if (_rule != null)
			{
				// Let us go ahead and create it..
				Authoring.Activity activity = e.Parent as Authoring.Activity;
				// _rule can only be non-null when e.Parent was an activity, so activity is not
				// null here.
				_rulesPage = new SimpleRulesEditorPage(activity, _rule.Rule);
				_rulesPage.TitleBarContent = Resources.PrecedingRuleEditorPageTitleBar;
				_rulesPage.InfoBarContent = Resources.PrecedingRuleEditorPageInfoBar;
				_rulesPage.PageHelpIndex = "50000";
				this.Pages.Add(_rulesPage);
			}
		}

		public override void Execute(SourceCode.Framework.IWizardHostService host)
		{
			base.Execute(host);
		}

		protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
		{
			bool result = false;

			if (_rulesPage != null)
			{
				// The page is created only together with a non-null _rule, so _rule is set
				// whenever this runs.
				_rule.Rule = _rulesPage.GetRule();
			}

			result = base.OnFinish(host);

			return result;
		}
	}

	[ConfigurationName("D432E2E2-E5EC-476a-9647-B30702805FBF")]
	public class SimpleSucceedingRulePropertyWizard : SourceCode.Workflow.WizardFramework.PropertyWizard
	{
		private SimpleSucceedingRule _rule;
		private SimpleRulesEditorPage _rulesPage;

		public SimpleSucceedingRulePropertyWizard()
			: base()
		{
			Definition = new SimpleSucceedingRulePropertyWizardDefinition();
		}

		public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
		{
			base.Initialize(e);

			// See if we already have a rule on this activity..
			if (e.Parent is Authoring.Activity)
			{
				Authoring.Activity activity = e.Parent as Authoring.Activity;

				// Same selection as the preceding wizard: a succeeding rule of another type leaves
				// _rule null, and no page is added.
				if (activity.SucceedingRule == null)
				{
					activity.SucceedingRule = new SimpleSucceedingRule();
					_rule = (SimpleSucceedingRule)activity.SucceedingRule;
				}
				else if (activity.SucceedingRule is SimpleSucceedingRule)
				{
					_rule = (SimpleSucceedingRule)activity.SucceedingRule;
				}
			}

			if (_rule != null)
			{
				// Let us go ahead and create it..
				Authoring.Activity activity = e.Parent as Authoring.Activity;
				_rulesPage = new SimpleRulesEditorPage(_rule, _rule.Rule);
				_rulesPage.TitleBarContent = Resources.SucceedingRuleEditorPageTitleBar;
				_rulesPage.InfoBarContent = Resources.SucceedingRuleEditorPageInfoBar;
				_rulesPage.PageHelpIndex = "49000";
				this.Pages.Add(_rulesPage);
			}
		}

		public override void Execute(SourceCode.Framework.IWizardHostService host)
		{
			base.Execute(host);
		}

		protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
		{
			bool result = false;

			if (_rulesPage != null)
			{
				_rule.Rule = _rulesPage.GetRule();
			}

			result = base.OnFinish(host);

			return result;
		}
	}
}
