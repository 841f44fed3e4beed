/*
 * Keeps a wizard's page collection in step with a state enum and the wizard mode, using rules a
 * subclass supplies from GetWizardPageStates. Setting CurrentState, or a WizardModeChanged event,
 * runs ChangeState. ChangeState removes pages of failed add rules and inserts missing pages built
 * from rule initializers. It then hides and disables, or shows and enables, pages of Enable rules
 * according to their conditions. Enable rules always get their pages added and only toggle them.
 */
namespace SourceCode.Workflow.Wizards.Common
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using SourceCode.Framework;
    using SourceCode.Workflow.Design;
    using SourceCode.Workflow.Design.Base;
    using SourceCode.Workflow.WizardFramework;
    using SourceCode.Workflow.Wizards.Common.Extensions;

    public abstract class WizardPageManager
    {
        private Enum _currentState;
        private WizardPageStates _wizardPageStates;

        public event EventHandler<WizardStateChangedEventArgs> WizardStateChanged;

        protected PropertyWizard Wizard { get; private set; }

        protected SourceCode.Workflow.WizardFramework.WizardPageCollection Pages { get { return Wizard.Pages; } }

        /// <summary>
        /// Initializes a new instance of the WizardPageManager class
        /// </summary>
        protected WizardPageManager(PropertyWizard wizard, Enum defaultState)
        {
            Wizard = wizard;
            // The rules must be loaded before CurrentState is set, because the setter calls
            // ChangeState, which reads them; this call runs before the subclass constructor body.
            _wizardPageStates = GetWizardPageStates();
            CurrentState = defaultState;

            // Hook up to the wizard mode changed event
            Wizard.WizardModeChanged += (sender, e) => ChangeState();
        }

        public Enum CurrentState
        {
            get { return _currentState; }
            set
            {
                // Handlers run before the field is stored, so they still see the old state. The
                // first assignment reports a null previous state, and setting an equal value still
                // raises the event and reruns ChangeState.
                OnWizardStateChanged(_currentState, value);
                _currentState = value;
                ChangeState();
            }
        }

        protected abstract WizardPageStates GetWizardPageStates();

        protected void ChangeState()
        {
            WizardState state = new WizardState(CurrentState);
            WizardMode mode = new WizardMode(Wizard.WizardMode);

            // First remove all pages that should not be added.
            foreach (var s in GetUnAvailablePageTypes(WizardPageAction.AddPage, state, mode))
            {
                // Removes pages of rules covered by AddPage whose conditions fail, where present.
                var page = Pages.GetPage(s.Value);
                if (page != null)
                    Pages.Remove(page);
            }

            // Add all page types to add.
            foreach (var s in GetPagesToAdd(state, mode, this.Pages))
            {
                // Only types not yet in Pages get a new instance, inserted at its key position; a
                // BasePage then gets SetContext.
                var wizardPage = Pages.GetPage(s.Value.GetType());

                if (wizardPage == null)
                {
                    Pages.Insert(s.Key, s.Value);

                    if (s.Value is BasePage)
                        (s.Value as BasePage).SetContext();
                }
            }

            // Disable and hide all pages that are not available.
            foreach (var s in GetUnAvailablePageTypes(WizardPageAction.Enable, state, mode))
            {
                // Disabling runs before enabling, so a page type in both a failing and a passing
                // Enable rule ends enabled and visible.
                var page = Pages.GetPage(s.Value);
                if (page != null)
                    page.Enabled = page.Visible = false;
            }

            // Enable and show all available pages.
            foreach (var s in GetAvailablePages(WizardPageAction.Enable, state, mode))
            {
                var page = Pages.GetPage(s.Value);
                if (page != null)
                    page.Enabled = page.Visible = true;
            }
        }

        private Dictionary<int, Type> GetAvailablePages(WizardPageAction action, WizardState state, WizardMode mode)
        {
            int i = 0;
            // The captured counter i advances once per matched type as ToDictionary enumerates, so
            // keys run 0, 1, 2 and a type listed by two rules gets two keys. A rule matches when
            // all its Action flags lie within action, so a rule with no action always matches.
            var result = from pageState in _wizardPageStates
                         where ((action & pageState.Action) == pageState.Action) && pageState.Conditions.RunAll(state, mode)
                         from p in pageState.GetPageTypes().Select(p => new {Page = p, Index = i++})
                         select new { Key = p.Index, Value = p.Page };
            return result.ToDictionary(p => p.Key, p => p.Value);
        }

        private Dictionary<int, WizardPage> GetPagesToAdd(WizardState state, WizardMode mode, SourceCode.Workflow.WizardFramework.WizardPageCollection existingPages)
        {
            // Qualifying rules are no-action rules whose conditions pass plus every Enable rule
            // regardless of conditions; this query keeps only types Pages lacks.
            var addPageTypes = from pageState in _wizardPageStates
                          where ((pageState.Action == 0 && pageState.Conditions.RunAll(state, mode)) || pageState.Action == WizardPageAction.Enable)
                               from p in pageState.GetPageTypes()
                               where existingPages.GetPage(p) == null
                          select p;
            // With qualifying types [A, B, C] where only B is missing, B's initializer is compiled
            // and run, and B gets key 1, its index in this unfiltered list.
            var allPageTypes =     from pageState in _wizardPageStates
                          where ((pageState.Action == 0 && pageState.Conditions.RunAll(state, mode)) || pageState.Action == WizardPageAction.Enable)
                          from p in pageState.GetPageTypes()
                        select p;
            // ToDictionary reads these deferred queries before returning, so the inserts
            // ChangeState makes afterwards do not affect the result.
            var result = from pageState in _wizardPageStates
                         where ((pageState.Action == 0 && pageState.Conditions.RunAll(state, mode)) || pageState.Action == WizardPageAction.Enable)
                         from init in pageState.PageInitializers
                         where addPageTypes.Contains(init.Body.Type)
                         let p = init.Compile().Invoke()
                         select p;
            // If the same page type comes from two rules, IndexOf would give both the same key, so
            // only the first page of each type is kept.
            return result.GroupBy(p => p.GetType()).Select(g => g.First()).ToDictionary(p => allPageTypes.ToList().IndexOf(p.GetType()), p => p);
        }

        private Dictionary<int, WizardPage> GetUnAvailablePages(WizardPageAction action, WizardState state, WizardMode mode)
        {
            int i = 0;
            // Works like GetUnAvailablePageTypes but compiles and invokes each initializer,
            // building new page instances on each call.
            var result = from pageState in _wizardPageStates
                         where ((action & pageState.Action) == pageState.Action) && !pageState.Conditions.RunAll(state, mode)
                         from p in pageState.GetPages().Select(p => new { Page = p, Index = i++ })
                         select new { Key = p.Index, Value = p.Page };
            return result.ToDictionary(p => p.Key, p => p.Value);
        }

        private Dictionary<int, Type> GetUnAvailablePageTypes(WizardPageAction action, WizardState state, WizardMode mode)
        {
            int i = 0;
            // Types of rules whose Action flags lie within action and whose conditions fail, keyed
            // by a running counter.
            var result = from pageState in _wizardPageStates
                         where ((action & pageState.Action) == pageState.Action) && !pageState.Conditions.RunAll(state, mode)
                         from p in pageState.GetPageTypes().Select(t => new { Type = t, Index = i++ })
                         select new { Key = p.Index, Value = p.Type };
            return result.ToDictionary(p => p.Key, p => p.Value);
        }

        private void OnWizardStateChanged(Enum previousState, Enum newState)
        {
            // With no subscribers the event is null and nothing is raised.
            if (WizardStateChanged != null)
            {
                WizardStateChanged(this, new WizardStateChangedEventArgs
                {
                    PreviousState = previousState,
                    NewState = newState
                });
            }
        }
    }
}
