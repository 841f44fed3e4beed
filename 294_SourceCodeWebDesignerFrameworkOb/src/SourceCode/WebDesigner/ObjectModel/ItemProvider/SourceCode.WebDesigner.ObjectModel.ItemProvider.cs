/*
 * Maps a .NET type to a context browser item type by exact type comparison, with everything
 * unmatched treated as an object.
 */
using System;

namespace SourceCode.WebDesigner.ObjectModel.ItemProvider
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

    public static class WorkflowContextBrowserItemTypesConverter
    {
        public static WorkflowContextBrowserItemTypes FromDotNetType(Type type)
        {
            if (type == typeof(string))
            {
                return WorkflowContextBrowserItemTypes.@string;
            }
            // Matching is by exact type, so float, short or int? are not listed and return
            // @object, while long returns number.
            if (type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(byte))
            {
                return WorkflowContextBrowserItemTypes.number;
            }
            if (type == typeof(decimal))
            {
                return WorkflowContextBrowserItemTypes.@decimal;
            }
            if (type == typeof(DateTime))
            {
                return WorkflowContextBrowserItemTypes.dateTime;
            }
            if (type == typeof(bool))
            {
                return WorkflowContextBrowserItemTypes.yesNo;
            }
            // A null type matches none of the checks above and also lands here.
            return WorkflowContextBrowserItemTypes.@object;
        }
    }
}
