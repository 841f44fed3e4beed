/*
 * Sets up the property wizard for an activity's destination rule. Initialize makes sure the
 * activity has a simple destination rule with at least one destination set, then adds the welcome,
 * option, set and set-user pages. It picks Advanced mode when the rule has more than one set and
 * Normal mode otherwise. Each mode change shows and hides pages by type and records the mode in
 * the definition's RunAdvanceMode flag, which is written again on finish. The startup page is the
 * first visible page after the welcome page.
 */
using DSD = SourceCode.Workflow.Design.SimpleRules;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Framework;
using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.Wizards.SimpleRules
{

    [SourceCode.Configuration.ConfigurationName("AAE10A29-8F80-4934-9623-0A1C4FA4FD09")]
    public class SimpleDestinationRulePropertyWizard : PropertyWizard
    {
        private AddDestSetPage addDestSetPage;
        private AddDestSetUsersPage addDestSetUsersPage;

        public SimpleDestinationRulePropertyWizard()
        {
            this.Definition = new DSD.SimpleDestinationRulePropertyWizardDefinition();
        }

        /// <summary>
        /// Typed view of Definition; it is null if Definition holds some other type.
        /// </summary>
        private DSD.SimpleDestinationRulePropertyWizardDefinition PropWizDef
        {
            get
            {
                return this.Definition as DSD.SimpleDestinationRulePropertyWizardDefinition;
            }
        }

        public override void Initialize(WizardInitializeArgs e)
        {
            base.Initialize(e);

            // Pages are added only for an activity parent. An existing rule of another type is
            // left alone, and then no pages are added.
            if (e.Parent is Authoring.Activity)
            {
                if ((e.Parent as Authoring.Activity).DestinationRule == null)
                {
                    (e.Parent as Authoring.Activity).DestinationRule = new DSD.SimpleDestinationRule();
                }

                if ((e.Parent as Authoring.Activity).DestinationRule is DSD.SimpleDestinationRule)
                {
                    var rule = (e.Parent as Authoring.Activity).DestinationRule as DSD.SimpleDestinationRule;
                    DSD.DestinationSet destSet = null;
                    if (rule.DestinationSets.Count == 0)
                    {
                        // An empty rule gets a set named Default, so the set-user page, which is
                        // given the first set, always has a set to edit.
                        destSet = new DSD.DestinationSet("Default");
                        rule.DestinationSets.Add(destSet);
                    }
                    else
                    {
                        destSet = rule.DestinationSets[0];
                        // More than one set forces advanced mode. With a single set, the flag
                        // keeps whatever value the definition already had.
                        if (rule.DestinationSets.Count > 1)
                        {
                            this.PropWizDef.RunAdvanceMode = true;
                        }
                    }

                    this.Pages.Add(new DestRuleWelcomePage(e.Parent as Authoring.Activity));
                    this.Pages.Add(new DestinationRulesOptionsSelection(e.Parent as Authoring.Activity));
                    this.Pages.Add(new DestinationRulesOptionsWithDests(e.Parent as Authoring.Activity));
                    this.Pages.Add(new DestinationRulesOptionsWithoutDests(e.Parent as Authoring.Activity));
                    this.addDestSetPage = new AddDestSetPage(e.Parent as Authoring.Activity);
                    this.Pages.Add(this.addDestSetPage);
                    this.addDestSetUsersPage = new AddDestSetUsersPage(e.Parent as Authoring.Activity, destSet);
                    this.Pages.Add(this.addDestSetUsersPage);

                    if (this.PropWizDef.RunAdvanceMode)
                    {
                        this.SetWizardMode(WizardModes.Advanced);
                    }
                    else
                    {
                        this.SetWizardMode(WizardModes.Normal);
                    }

                    // The search starts at index 1 to skip the welcome page. It runs after the
                    // mode is set, since it reads each page's Visible flag. Example: Normal mode
                    // shows only the set-user page at index 5 among pages 1 to 5, so that page
                    // becomes the startup page. In Advanced mode, the options selection page at
                    // index 1 does.
                    if (this.Pages.Count >= 1 && this.Pages[0] is DestRuleWelcomePage)
                    {
                        for (int i = 1; i < this.Pages.Count; i++)
                        {
                            if (this.Pages[i].Visible)
                            {
                                this.StartupPage = this.Pages[i];
                                break;
                            }
                        }

                    }

                }
            }
        }

        protected override void OnWizardModeChanged()
        {
            base.OnWizardModeChanged();
            this.TogglePageVisibilityForAdvancedMode();

            // Stored after the pages are toggled, so the definition follows the mode the user
            // switched to.
            this.PropWizDef.RunAdvanceMode = this.WizardMode == WizardModes.Advanced;
        }

        protected override bool OnFinish(IWizardHostService host)
        {
            // Written again before finishing, so the saved definition matches the final mode.
            this.PropWizDef.RunAdvanceMode = this.WizardMode == WizardModes.Advanced;
            return base.OnFinish(host);
        }

        /// <summary>
        /// Advanced mode shows the set page and the options selection page and hides the set-user
        /// page. It leaves the two options pages, with and without destinations, as they are.
        /// Normal mode shows the set-user page and hides the other four.
        /// </summary>
        private void TogglePageVisibilityForAdvancedMode()
        {
            List<Type> hidePageTypes = new List<Type>();
            List<Type> showPageTypes = new List<Type>();
            if (this.WizardMode == WizardModes.Advanced)
            {
                showPageTypes.Add(typeof(AddDestSetPage));
                showPageTypes.Add(typeof(DestinationRulesOptionsSelection));

                hidePageTypes.Add(typeof(AddDestSetUsersPage));  
            }
            else
            {
                showPageTypes.Add(typeof(AddDestSetUsersPage));  

                hidePageTypes.Add(typeof(AddDestSetPage));
                hidePageTypes.Add(typeof(DestinationRulesOptionsSelection));
                hidePageTypes.Add(typeof(DestinationRulesOptionsWithDests));
                hidePageTypes.Add(typeof(DestinationRulesOptionsWithoutDests));
            }

            SimpleDestinationRulePropertyWizard.TogglePageVisibility(this.Pages, showPageTypes.ToArray(), true);
            SimpleDestinationRulePropertyWizard.TogglePageVisibility(this.Pages, hidePageTypes.ToArray(), false);            
        }

        /// <summary>
        /// Pages are matched by exact runtime type, so subclasses of a listed type are not
        /// affected. Visible is assigned only when it would change.
        /// </summary>
        internal static void TogglePageVisibility(WizardPageCollection wizardPages, Type[] wizardPageTypes, bool visible)
        {
            foreach (WizardPage wizardPage in wizardPages)
            {
                foreach (Type wizardPageType in wizardPageTypes)
                {
                    if (wizardPage.GetType() == wizardPageType)
                    {
                        if (wizardPage.Visible != visible)
                        {
                            wizardPage.Visible = visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Single-type form that forwards to the array overload above.
        /// </summary>
        internal static void TogglePageVisibility(WizardPageCollection wizardPages, Type wizardPageType, bool visible)
        {
            SimpleDestinationRulePropertyWizard.TogglePageVisibility(wizardPages, new Type[] { wizardPageType }, visible);
        }
    }
}
