/*
 * Gives the enabled state of list editing buttons from item counts: remove and edit need at least
 * one selected item, remove-all needs a non-empty list. Each method reads only Count, so passing
 * null throws a NullReferenceException.
 */
using System.Collections.Generic;
using SourceCode.Workflow.WizardFramework;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Wizards.Internal;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Workflow.Design.UIHints;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
    static class Common
    {
        internal static bool GetRemoveEnabledState(System.Collections.IList selectedItems)
        {
            return selectedItems.Count > 0;
        }

        internal static bool GetRemoveAllEnabledState(System.Collections.IList items)
        {
            return items.Count > 0;
        }

        internal static bool GetEditEnabledState(System.Collections.IList selectedItems)
        {
            return selectedItems.Count > 0;
        }
    }
}
