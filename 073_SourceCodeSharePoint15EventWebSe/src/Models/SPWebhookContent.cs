using System.Collections.Generic;

namespace SourceCode.SharePoint15.Event.WebService.Models
{
    /// <summary>
    /// The JSON body of a SharePoint webhook call: its notifications.
    /// </summary>
    public class SPWebhookContent
    {
        public List<SPWebhookNotification> Value { get; set; }
    }
}
