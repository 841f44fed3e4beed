/*
 * Holds fixed English log texts as expression-bodied properties, so each read returns the same
 * literal rather than a lookup through a resource manager.
 */
namespace SourceCode.EventBus.SharePoint15.ProcessStarter.Properties
{
    /// <summary>
    /// The texts the process starter writes to its log messages.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// AfterValue, BeforeValue and the two error texts are plain labels; the other texts are
        /// composite format strings.
        /// </summary>
        internal static string AfterValue => "After";

        internal static string BeforeValue => "Before";

        internal static string ConditionalStartRuleContent => "Conditional start rule: {0}";

        internal static string ConditionalStartRuleFound => "Conditional start rule found for workflow '{0}'.";

        internal static string ConditionalStartRuleResult => "Conditional start rule result: {0}";

        internal static string ErrorResolvingFolio => "An error occurred while resolving the folio.";

        internal static string errorListItemIdNotSet => "The list item id is not set: the item's field values can't be read.";

        /// <summary>
        /// The three List texts keep a space before the colon, so a value of 42 formats as "List Id
        /// : 42".
        /// </summary>
        internal static string ListDisplayName => "List : {0}";

        internal static string ListId => "List Id : {0}";

        internal static string ListItemId => "List Item Id : {0}";

        /// <summary>
        /// Takes two format arguments in order, the method for {0} and the SmartObject for {1};
        /// String.Format with only one argument throws FormatException.
        /// </summary>
        internal static string MethodNotFound => "Method '{0}' was not found on SmartObject '{1}'.";

        internal static string StartingProcess => "Starting process '{0}'.";

        internal static string WorkflowNotFoundMessage => "Workflow '{0}' is not deployed: the start is skipped.";
    }
}
