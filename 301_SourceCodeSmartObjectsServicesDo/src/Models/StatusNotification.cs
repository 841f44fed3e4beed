/*
 * Sets where and how run status changes are pushed: url, state and format.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class StatusNotification
    {
        public string url { get; set; }

        public string state { get; set; }

        public string format { get; set; }
    }
}
