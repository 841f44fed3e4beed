/*
 * One change record from a SharePoint change query. It holds the kind of change, its time and
 * editor, the site, web, list and item it affects, its server-relative URL, unique id and change
 * token.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
	public class SpChange
	{
		[JsonProperty(PropertyName = "__metadata")]
		public ResultMetadata __metadata {get;set;}
		public ChangeToken ChangeToken { get; set; }
		public ChangeType ChangeType { get; set; }
		public string SiteId { get; set; }
		public DateTime Time { get; set; }
		public string Editor { get; set; }
		/// <summary>
		/// These members are typed as object, so whatever JSON shape arrives is kept without
		/// conversion to a fixed type.
		/// </summary>
		public object EditorEmailHint { get; set; }
		public int ItemId { get; set; }
		public string ListId { get; set; }
		public string ServerRelativeUrl { get; set; }
		public object SharedByUser { get; set; }
		public object SharedWithUsers { get; set; }
		public string WebId { get; set; }

		/// <summary>
		/// The odata.* JSON names contain dots, so they are mapped explicitly onto properties with
		/// dot-free names.
		/// </summary>
		[JsonProperty(PropertyName = "odata.type")]
		public string odatatype { get; set; }

		[JsonProperty(PropertyName = "odata.id")]
		public string odataid { get; set; }

		[JsonProperty(PropertyName = "odata.editLink")]
		public string odataeditLink { get; set; }

		public string UniqueId { get; set; }
	}
}
