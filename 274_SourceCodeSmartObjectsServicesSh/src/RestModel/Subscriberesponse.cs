/*
 * Shape of the response to a subscribe call. It holds the subscription id, client state,
 * notification URL, resource, resource data and expiry time, plus OData metadata, type, id and
 * edit link fields.
 */
using System;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	public class Subscriberesponse
	{
		public string odatametadata { get; set; }
		public string odatatype { get; set; }
		public string odataid { get; set; }
		public string odataeditLink { get; set; }
		public string clientState { get; set; }
		public DateTime expirationDateTime { get; set; }
		public string id { get; set; }
		public string notificationUrl { get; set; }
		public string resource { get; set; }
		public object resourceData { get; set; }
	}
}
