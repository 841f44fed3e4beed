/*
 * Event data carrying one context browser item, which stays null when built with the parameterless
 * constructor.
 */
using System;

using SourceCode.Workflow.WizardFramework.Interfaces;

namespace SourceCode.Workflow.WizardFramework
{
    public class ContextBrowserEventArgs : EventArgs
    {
        public ContextBrowserEventArgs()
            : this(null)
        {
        }

        public ContextBrowserEventArgs(IContextBrowserItem item)
        {
            Item = item;
        }

        /// <summary>
        /// The private setter means only the constructor assigns Item, so it never changes
        /// afterwards.
        /// </summary>
        public IContextBrowserItem Item { get; private set; }
    }
}
