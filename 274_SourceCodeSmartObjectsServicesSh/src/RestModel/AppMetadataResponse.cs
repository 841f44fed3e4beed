/*
 * Data shape for an app's catalog metadata: its id and product id, title, catalog version, and
 * whether it is deployed and enabled.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	using System;

	public class AppMetadataResponse
	{
		public string appCatalogVersion { get; set; }

		public bool deployed { get; set; }

		public Guid id { get; set; }

		public bool isEnabled { get; set; }

		public Guid productId { get; set; }

		public string title { get; set; }
	}
}
