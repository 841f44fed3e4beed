using System;
using Newtonsoft.Json;

namespace SourceCode.Designer.Client
{
	/// <summary>
	/// Stores essential file metadata in CALRELIO
	/// </summary>
	[Serializable()]
	public class FileInfoModel : IFileInfoModel
	{
		/// <summary>
		/// categoryId
		/// </summary>
		[JsonProperty("categoryId")]
		public String CategoryId { get; set; }

		/// <summary>
		/// categoryName
		/// </summary>
		[JsonProperty("categoryName")]
		public String CategoryName { get; set; }

		/// <summary>
		/// path
		/// </summary>
		[JsonProperty("path")]
		public string Path { get; set; }

		/// <summary>
		/// owner
		/// </summary>
		[JsonProperty("owner")]
		public string Owner { get; set; }

		/// <summary>
		/// modifiedOwner
		/// </summary>
		[JsonProperty("modifiedOwner")]
		public string ModifiedOwner { get; set; }

		/// <summary>
		/// createdDate
		/// </summary>
		[JsonProperty("createdDate")]
		public string CreatedDate { get; set; }

		/// <summary>
		/// modifiedDate
		/// </summary>
		[JsonProperty("modifiedDate")]
		public string ModifiedDate { get; set; }

		/// <summary>
		/// title
		/// </summary>
		[JsonProperty("title")]
		public String Title { get; set; }

		/// <summary>
		/// designerVersion
		/// </summary>
		[JsonProperty("designerVersion")]
		public Int32 DesignerVersion { get; set; }

		/// <summary>
		/// clientIdentifier
		/// </summary>
		[JsonProperty("clientIdentifier")]
		public String ClientIdentifier { get; set; }
	}
}
