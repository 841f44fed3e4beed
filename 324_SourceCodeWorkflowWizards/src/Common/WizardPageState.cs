/*
 * Describes one page rule: expression initializers for its pages, conditions that must all pass,
 * and an optional action. Because initializers are kept as expressions, the body's static type
 * names each page without creating it. A page is built only when its expression is compiled and
 * invoked.
 */
namespace SourceCode.Workflow.Wizards.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using SourceCode.Workflow.Design.Base;
    using SourceCode.Workflow.WizardFramework;

    public class WizardPageState
    {
        public WizardPageState(Expression<Func<WizardPage>> pageInitializer, params Func<WizardState, WizardMode, bool>[] conditions)
        {
            // This form leaves Action at its default of zero, which WizardPageManager treats as an
            // add rule.
            PageInitializers = new[] { pageInitializer };

            Conditions = new WizardConditions();
            Conditions.AddRange(conditions);
        }

        public WizardPageState(Func<WizardState, WizardMode, bool> condition, WizardPageAction action, params Expression<Func<WizardPage>>[] pageInitializers)
        {
            PageInitializers = pageInitializers;
            Conditions = new WizardConditions { condition };
            Action = action;
        }

        public WizardPageState(params Expression<Func<WizardPage>>[] pageInitializers)
        {
            PageInitializers = pageInitializers;
            // An empty condition list always passes RunAll, so these pages apply in every state
            // and mode.
            Conditions = new WizardConditions();
        }

        public WizardPageAction Action { get; private set; }

        public Expression<Func<WizardPage>>[] PageInitializers { get; private set; }

        public WizardConditions Conditions { get; private set; }

        /// <summary>
        /// Gets the collection of pages associated with this state.
        /// </summary>
        public IEnumerable<WizardPage> GetPages()
        {
            // This compiles the WizardPage expressions to actual objects.
            var x = from init in PageInitializers
                    let p = init.Compile().Invoke()
                    select p;
            // The query is deferred, so each enumeration compiles and invokes the initializers
            // again and returns new page instances.
            return x;
        }

        public IEnumerable<WizardPage> GetPages(Type type)
        {
            // Matches the body's exact static type, e.g. () => new FooPage() has type FooPage;
            // subclasses and base types do not match.
            var x = from init in PageInitializers
                    where init.Body.Type == type
                    let p = init.Compile().Invoke()
                    select p;
            return x;
        }

        /// <summary>
        /// Gets the collection of page types associated with this state.
        /// </summary>
        public IEnumerable<Type> GetPageTypes()
        {
            foreach (var init in PageInitializers)
                yield return init.Body.Type;
        }
    }
}
