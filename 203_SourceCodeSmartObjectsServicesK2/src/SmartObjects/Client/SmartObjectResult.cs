/*
 * Holds the outcome of a SmartObject call: an empty flag, a result count and the returned rows.
 */
namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Client
{
    public class SmartObjectResult
    {
        #region "Properties"

        public bool IsEmpty { get; set; }

        public int ResultCount { get; set; }

        public SmartObjectResultRow[] SmartObjectResultRows { get; set; }

        #endregion
    }
}
