/*
 * Helpers for the cmdlet's progress and log messages: a capped integer percentage, and a short
 * type label taken from an item's namespace for the verbose column output.
 */
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.PowerShell
{
    internal static class Utilities
    {
        /// <summary>
        /// Returns cur/total as a truncated percentage capped at 100; e.g. 2 of 3 gives 66 and 5 of
        /// 4 gives 100. A zero or negative total yields 100 rather than dividing by zero.
        /// </summary>
        internal static int CalculatePercentage(this int cur, int total)
        {
            if (total <= 0)
                return 100;
            int value = (int)(double.Parse(cur.ToString()) / double.Parse(total.ToString()) * 100);
            return value > 100 ? 100 : value;
        }

        internal static string GetTypeFromNamespace(string ns)
        {
            // Only the root namespace of the parsed value is matched, and several roots share one
            // label; e.g. both Workflow and Workflows give "Process".
            FormalNamespace fns = FormalNamespace.Parse(ns);
            switch (fns.RootNamespace)
            {
                case "urn:SourceCode/Categories":
                case "urn:SourceCode/Category":
                    return "Category";

                case "urn:SourceCode/EventBus/Events":
                case "urn:SourceCode/EventBus":
                    return "Event";

                case "urn:SourceCode/SmartObjects/ServiceObject":
                    return "ServiceObject";

                case "urn:SourceCode/SmartObjects/SmartObject":
                case "urn:SourceCode/SmartObjects":
                    return "SmartObject";

                case "urn:SourceCode/SmartObjects/SmartObjectData":
                    return "SmartObjectData";

                case "urn:SourceCode/SmartObjects/ServiceInstance":
                    return "Service Instance";

                case "urn:SourceCode/SmartObjects/Service":
                    return "Service";

                case "urn:SourceCode/Workflow":
                case "urn:SourceCode/Workflows":
                    return "Process";

                case "urn:SourceCode/Identities/Roles":
                    return "Role";

                case "urn:SourceCode/Identities/Users":
                    return "User";

                case "urn:SourceCode/Identities/Groups":
                    return "Group";

                case "urn:SourceCode/WebWorkflows":
                    return "Workflow";

                case "urn:SourceCode/EnvironmentSettings/Fields":
                    return "Field";

                case "urn:SourceCode/SmartForms/View":
                    return "View";

                case "urn:SourceCode/SmartForms/Form":
                    return "Form";

                case "urn:SourceCode/SmartObjects/Association":
                    return "SmartObject Association";

                case "urn:SourceCode/Files/Assembly":
                case "urn:SourceCode/Files/Workflow/Assembly":
                    return "Assembly";

                case "urn:SourceCode/Files/Workflow":
                case "urn:SourceCode/Files/File":
                    return "File";

                case "urn:SourceCode/SmartForms/Font":
                    return "Font";

                case "urn:SourceCode/SmartForms/ValidationPattern":
                    return "ValidationPattern";

                case "urn:SourceCode/SmartForms/Image":
                    return "Image";

                // For an unmatched root that carries an object name, the lookup is repeated on the
                // root namespace alone; otherwise the label falls back to "Category".
                default:
                    if (!string.IsNullOrEmpty(fns.ObjectName))
                        return Utilities.GetTypeFromNamespace(fns.RootNamespace);

                    return "Category";
            }
        }
    }
}
