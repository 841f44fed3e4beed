/*
 * Adds lookup helpers over a wizard's page collection, plus a way to find the process behind
 * wizard initialization arguments. The page lookups cast the collection to WizardPage and match on
 * runtime type. HasPageOfType needs the exact type, while GetPage and GetPages also accept
 * subclasses and give results in collection order. GetProcess accepts a process directly, returns
 * the Process of a line or activity, and returns null for any other parent.
 */
using SourceCode.Workflow.WizardFramework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Workflow.Wizards.Common.Extensions
{
    public static class WizardExtensions
    {
            public static bool HasPageOfType<T>(this WizardPageCollection pages) where T : WizardPage
            {
                // Only the exact type counts here, so a page that is a subclass of T gives false,
                // unlike GetPage<T>.
                return pages.Cast<WizardPage>().Any(p => p.GetType() == typeof(T));
            }
    
            public static T GetPage<T>(this WizardPageCollection pages) where T : WizardPage
            {
                // Returns the first match, or null when nothing matches, because FirstOrDefault
                // yields null and the as-cast keeps it.
                return pages.Cast<WizardPage>().FirstOrDefault(p => p.GetType() == typeof(T) || p.GetType().IsSubclassOf(typeof(T))) as T;
            }
    
            public static IEnumerable<T> GetPages<T>(this WizardPageCollection pages) where T : WizardPage
            {
                // Matches T or any subclass, in page order.
                return pages.Cast<WizardPage>().Where(p => p.GetType() == typeof(T) || p.GetType().IsSubclassOf(typeof(T))).Cast<T>();
            }
    
            /// <summary>
            /// Works like GetPage&lt;T&gt; but takes a type known only at runtime, and returns a
            /// WizardPage that callers must cast themselves.
            /// </summary>
            public static WizardPage GetPage(this WizardPageCollection pages, Type pageType)
            {
                return pages.Cast<WizardPage>().FirstOrDefault(p => p.GetType() == pageType || p.GetType().IsSubclassOf(pageType));
            }

        /// <summary>
        /// A params overload, so several pages can be added in one call; for example, Add(a, b)
        /// adds a and then b.
        /// </summary>
        public static void Add(this WizardPageCollection collection, params WizardPage[] pages)
        {
            foreach (var page in pages)
            {
                collection.Add(page);
            }
        }

        public static IEnumerable<WizardPage> Pages(this Wizard wizard)
        {
            return wizard.Pages.Cast<WizardPage>();
        }

    }

    public static class WizardInitializeArgsExtensions
    {
        public static SourceCode.Workflow.Authoring.Process GetProcess(this SourceCode.Framework.WizardInitializeArgs args)
        {
            if (args.Parent is SourceCode.Workflow.Authoring.Process)
            {
                return args.Parent as SourceCode.Workflow.Authoring.Process;
            }
            
            // Lines and activities are resolved through their own Process property, while a
            // process parent has already been returned directly above.
            if (args.Parent is SourceCode.Workflow.Authoring.Line)
            {
                var line = args.Parent as SourceCode.Workflow.Authoring.Line;
                return line.Process;
            }
            
            if (args.Parent is SourceCode.Workflow.Authoring.Activity)
            {
                var act = args.Parent as SourceCode.Workflow.Authoring.Activity;
                return act.Process;
            }
            
            return null;
        }
    }
}
