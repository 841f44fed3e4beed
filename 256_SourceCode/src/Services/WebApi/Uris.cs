using System;

namespace SourceCode.Services.WebApi
{
	/// <summary>
	/// Definition of all URIs that are used
	/// </summary>
	public class Uris
	{
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String RestUri = "http://schemas.k2.com/2013/web/rest/";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String WorklistItemUri = "http://schemas.k2.com/2013/web/rest/worklistitem.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String CategoryUri = "http://schemas.k2.com/2013/web/rest/category.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String IdentityUri = "http://schemas.k2.com/2013/web/rest/identity.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String ProcessUri = "http://schemas.k2.com/2013/web/rest/process.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String SecurityUri = "http://schemas.k2.com/2013/web/rest/security.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String VersionUri = "http://schemas.k2.com/2013/web/rest/version.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String CommentUri = "http://schemas.k2.com/2013/web/rest/comment.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String AttachmentUri = "http://schemas.k2.com/2013/web/rest/attachment.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String FormUri = "http://schemas.k2.com/2013/web/rest/form.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String SettingUri = "http://schemas.k2.com/2013/web/rest/setting.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String FeaturesUri = "http://schemas.k2.com/2013/web/rest/features.xsd";
		/// <summary>See <see cref="T:SourceCode.Services.WebApi.Uris" />.</summary>
		public const String WorkspaceUri = "http://schemas.k2.com/2013/web/rest/workspace.xsd";
	}
}
