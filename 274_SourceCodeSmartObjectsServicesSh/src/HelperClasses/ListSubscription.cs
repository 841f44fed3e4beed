/*
 * Holds the details of a subscription to change notifications on one SharePoint list: the site and
 * list, the subscription's id and client state, the resource, the notification URL, a display name
 * and a change token.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.HelperClasses
{
	public class ListSubscription
	{
		public string SiteURL { get; set; }

		public string ListId { get; set; }

		public string SubscriptionId { get; set; }
		public string ClientState { get; set; }
		public string Resource { get; set; }
		public string NotificationUrl { get; set; }
		public string ListDisplayName { get; set; }
		public string ChangeToken { get; set; }
	}
}
