/*
 * Builds display and system names for service instances, service objects and SmartObjects from
 * SharePoint site and list URLs. A site URL becomes a display name made of host, an explicit port
 * and path segments joined by " - ". A display name becomes a system name by turning each non-word
 * character into an underscore and dropping leading underscores. List service object names combine
 * the root web URL with the list path, but titles containing an underscore ask the SmartObject
 * management server which of two candidate names already has a SmartObject.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Text.RegularExpressions;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
	public static class ServiceInstanceArtifactNaming
	{
		public static string GenerateInstanceSystemName(string siteUrl)
		{
			return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl));
		}

		public static string GenerateInstanceDisplayName(string siteUrl)
		{
			return FormatUrlForNaming(siteUrl);
		}

		public static string GenerateServiceObjectSystemName(string displayName)
		{
			return GetNameFromDisplay(displayName);
		}
		public static string GenerateServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName)
		{
			// Underscore titles go through a server lookup instead of pure string building.
			if (listTitle.Contains("_"))
			{
				return GetSmartObject(rootWebUrl, listServerRelativeUrl, listEntityTypeName);
			}
			else
			{
				return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listServerRelativeUrl, true));
			}
		}

		public static string GetSmartObject(string rootWebUrl, string listServerRelativeUrl, string listEntityTypeName)
		{
			var managementServer = new SmartObjectManagementServer();
			managementServer.CreateConnection();
			// Opens with the "HostServer" connection string from application configuration; the
			// finally block closes it on every return.
			managementServer.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);

			string serviceObjectSystemName = null;

			try
			{
				// The older candidate name is built from the entity type name alone, placed under
				// the root web.
				string oldSystemName = ServiceInstanceArtifactNaming.GenerateServiceObjectSystemName(ServiceInstanceArtifactNaming.CombineUrlWithRelativeUrl(rootWebUrl, listEntityTypeName, true));
				string oldSmartObjectSystemName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(rootWebUrl, oldSystemName);
				if (managementServer.GetSmartObjects(oldSmartObjectSystemName).SmartObjects.Count > 0)
				{
					serviceObjectSystemName = oldSystemName;
				}

				// The newer candidate is checked second, so it wins when both exist, and it is
				// also the fallback when neither SmartObject exists.
				string newSystemName = GenerateNewServiceObjectSystemName(rootWebUrl, listServerRelativeUrl, listEntityTypeName);
				string newSmartObjectSystemName = ServiceInstanceArtifactNaming.GenerateSmartObjectSystemName(rootWebUrl, newSystemName);
				if (managementServer.GetSmartObjects(newSmartObjectSystemName).SmartObjects.Count > 0)
				{
					serviceObjectSystemName = newSystemName;
				}

				if (!String.IsNullOrEmpty(serviceObjectSystemName))
				{
					return serviceObjectSystemName;
				}

				return newSystemName;
			}
			finally
			{
				managementServer.Connection.Close();
			}
		}

		private static string GenerateNewServiceObjectSystemName(string rootWebUrl, string listServerRelativeUrl, string listEntityTypeName)
		{
			string listUrl = listServerRelativeUrl.Replace("/Lists", String.Empty);
			// Example: "/sites/a/Lists/Tasks" with entity "TasksList" gives listUrl
			// "/sites/a/Tasks", then "/sites/a/TasksList". Replace removes every case-sensitive
			// "/Lists" occurrence.
			string newListRelativeUrl = String.Format("{0}/{1}", listUrl.Substring(0, listUrl.LastIndexOf('/')), listEntityTypeName);

			return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, newListRelativeUrl, true));
		}

		public static string GenerateSmartObjectSystemName(string siteUrl, string serviceObjectSystemName)
		{
			return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " " + serviceObjectSystemName);
		}

		public static string GenerateManagmentSmartObjectSystemName(string siteUrl, ManagmentSmartObjectType type)
		{
			return GetNameFromDisplay(GenerateInstanceDisplayName(siteUrl) + " Management " + type.ToString());
		}

		public static string CombineUrlWithRelativeUrl(string url, string relativeUrl, bool stripStartAndTrailingSlash = false, bool returnFullUrl = false)
		{
			if (string.IsNullOrEmpty(url)) throw new ArgumentNullException("url");
			if (relativeUrl == null) throw new ArgumentNullException("relativeUrl");

			Uri baseUri = null;
			Uri relativeUri = null;
			Uri combined = null;

			string correctPath = string.Empty;

			try
			{
				// A single trailing slash makes the base act as a directory when combined. A
				// relative part starting with "/" replaces the base path, so results stay relative
				// only for server-relative input.
				url = String.Format(CultureInfo.InvariantCulture, "{0}/", url.TrimStart('/').TrimEnd('/'));
				relativeUrl = String.Format(CultureInfo.InvariantCulture, "/{0}/", relativeUrl.TrimStart('/').TrimEnd('/'));

				// If any Uri cannot be built, the method falls through and returns an empty
				// string.
				if (Uri.TryCreate(url, UriKind.Absolute, out baseUri) && Uri.TryCreate(relativeUrl, UriKind.Relative, out relativeUri) && Uri.TryCreate(baseUri, relativeUri, out combined))
				{

					if (returnFullUrl)
					{
						correctPath = combined.ToString();
					}
					else {

						// With a root base, the whole combined path is returned.
						if (baseUri.AbsolutePath.Equals("/"))
						{
							correctPath = combined.AbsolutePath;
							correctPath = stripStartAndTrailingSlash ? correctPath.TrimStart('/').TrimEnd('/') : correctPath;
							correctPath = Uri.UnescapeDataString(correctPath);

							return correctPath;
						}
						else {
							correctPath = Regex.Replace(combined.AbsolutePath, Regex.Escape(baseUri.AbsolutePath), string.Empty, RegexOptions.IgnoreCase);
						}
					}
					correctPath = stripStartAndTrailingSlash ? correctPath.TrimStart('/').TrimEnd('/') : correctPath;
					// Unescapes so encoded characters such as %20 become literal before naming.
					correctPath = Uri.UnescapeDataString(correctPath);

					return correctPath;
				}

				correctPath = stripStartAndTrailingSlash ? correctPath.TrimStart('/').TrimEnd('/') : correctPath;
				return correctPath;
			}
			finally
			{
				baseUri = null;
				relativeUri = null;
				combined = null;
			}
		}

		internal static string FormatUrlForNaming(string siteUrl, bool appendLocalPath = true)
		{
			var siteUri = new Uri(siteUrl.ToLowerInvariant());

			var host = siteUri.Host;
			if (siteUri.AbsoluteUri.Contains(":" + siteUri.Port))
			{
				host += " " + siteUri.Port;
			}

			if (!siteUri.LocalPath.Equals("/") && appendLocalPath)
			{
				var uriLocalPath = siteUri.LocalPath;
				if (uriLocalPath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
				{
					uriLocalPath = uriLocalPath.Substring(0, uriLocalPath.Length - 1);
				}
				return (host + uriLocalPath).Replace("/", " - ");
			}

			return host;
		}
		public static string GetNameFromDisplay(string displayName)
		{
			// Example: "host 8080 - sites - team" becomes "host_8080___sites___team".
			foreach (Match match in Regex.Matches(displayName, @"\W"))
			{
				displayName = displayName.Replace(match.Value, "_");
			}
			return GetCLSCompliantName(displayName);
		}

		private static string GetCLSCompliantName(string value)
		{
			// Leading underscores are removed. For example "__abc" becomes "abc", and an
			// all-underscore value becomes empty.
			if (value.Contains("_") && value.StartsWith("_"))
			{
				var number = 0;
				for (var i = 0; i < value.Length; i++)
				{
					if (value.Substring(i, 1) != "_")
					{
						break;
					}

					number++;
				}

				value = value.Remove(0, number);
			}

			return value;
		}
	}
}
