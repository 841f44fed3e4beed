/*
 * Carries a query's final command text, a paging flag, and a separate total-record command text.
 */
namespace SourceCode.SmartObjects.ServiceBroker
{
    internal class SmartObjectQuery
    {
        internal string FinalCommandText { get; set; }
        internal bool IsPaged { get; set; }
        internal string TotalRecordCommandText { get; set; }
    }
}
