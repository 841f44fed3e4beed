namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
  using System;
  using System.Text.RegularExpressions;

  public static class ServiceInstanceArtifactNaming
  {
    public static string GenerateInstanceSystemName(string siteUrl)
    {
      return GenerateInstanceDisplayName(siteUrl).GetNameFromDisplay();
    }

    public static string GenerateInstanceDisplayName(string siteUrl)
    {
      return siteUrl.FormatUrlForNaming();
    }

    public static string GenerateServiceObjectSystemName(string displayName)
    {
      return displayName.GetNameFromDisplay();
    }

    public static string GenerateServiceObjectSystemName(string rootWebUrl, string listTitle, string listServerRelativeUrl, string listEntityTypeName)
    {
      if (string.IsNullOrEmpty(listTitle))
      {
        throw new ArgumentNullException("listTitle");
      }

      // List titles containing an underscore are named from the entity type name instead of the
      // list's server-relative URL.
      if (listTitle.Contains("_"))
      {
        return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listEntityTypeName, true));
      }
      else
      {
        return GenerateServiceObjectSystemName(CombineUrlWithRelativeUrl(rootWebUrl, listServerRelativeUrl, true));
      }
    }

    public static string GenerateSmartObjectSystemName(string siteUrl, string serviceObjectSystemName)
    {
      // The names are lowercase because FormatUrlForNaming lowercases the site URL.
      return (siteUrl.FormatUrlForNaming() + " " + serviceObjectSystemName).GetNameFromDisplay();
    }

    public static string GenerateManagmentSmartObjectSystemName(string siteUrl, ManagmentSmartObjectType type)
    {
      return (siteUrl.FormatUrlForNaming() + " Management " + type.ToString()).GetNameFromDisplay();
    }

    public static string CombineUrlWithRelativeUrl(string url, string relativeUrl, bool stripStartAndTrailingSlash = false, bool returnFullUrl = false)
    {
      if (string.IsNullOrEmpty(url))
      {
        throw new ArgumentNullException("url");
      }

      if (relativeUrl == null)
      {
        throw new ArgumentNullException("relativeUrl");
      }

      System.Uri baseUri = null;
      System.Uri relativeUri = null;
      System.Uri combinedUri = null;
      string removedBaseUri = string.Empty;

      try
      {
        // Ensure that the url and relativeUrl are prepared to get the right output.
        url = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}/", url.TrimStart('/').TrimEnd('/'));
        relativeUrl = string.Format(System.Globalization.CultureInfo.InvariantCulture, "/{0}/", relativeUrl.TrimStart('/').TrimEnd('/'));

        if (System.Uri.TryCreate(url, UriKind.Absolute, out baseUri)
            && System.Uri.TryCreate(relativeUrl, UriKind.Relative, out relativeUri)
            && System.Uri.TryCreate(baseUri, relativeUri, out combinedUri))
        {
          if (returnFullUrl)
          {
            removedBaseUri = combinedUri.ToString();
          }
          else
          {
            // At a root base there is no base path to strip, so the combined path is trimmed and
            // unescaped as it stands.
            if (baseUri.AbsolutePath.Equals("/"))
            {
              removedBaseUri = combinedUri.AbsolutePath;
              removedBaseUri = stripStartAndTrailingSlash ? removedBaseUri.TrimStart('/').TrimEnd('/') : removedBaseUri;
              removedBaseUri = System.Uri.UnescapeDataString(removedBaseUri);
              return removedBaseUri;
            }

            // The base path is removed once from the start when it matches case-insensitively.
            // For example, "/site/Lists/A/" minus "/site/" gives "Lists/A/".
            removedBaseUri = combinedUri.AbsolutePath.StartsWith(baseUri.AbsolutePath, StringComparison.OrdinalIgnoreCase)
              ? combinedUri.AbsolutePath.Substring(baseUri.AbsolutePath.Length)
              : combinedUri.AbsolutePath;
          }

          removedBaseUri = stripStartAndTrailingSlash ? removedBaseUri.TrimStart('/').TrimEnd('/') : removedBaseUri;
          removedBaseUri = System.Uri.UnescapeDataString(removedBaseUri);
          return removedBaseUri;
        }

        // Reached when a URI cannot be built. The result is then an empty string.
        removedBaseUri = stripStartAndTrailingSlash ? removedBaseUri.TrimStart('/').TrimEnd('/') : removedBaseUri;
        return removedBaseUri;
      }
      finally
      {
        baseUri = null;
        relativeUri = null;
        combinedUri = null;
      }
    }

    /// <summary>
    /// Format <paramref name="siteUrl" /> for naming.
    /// </summary>
    /// <param name="siteUrl">Url of site.</param>
    /// <param name="appendLocalPath">Whether to append the local path portion of the URI.</param>
    /// <returns>URL that is way "nicer".</returns>
    internal static string FormatUrlForNaming(this string siteUrl, bool appendLocalPath = true)
    {
      // Start with getting the Uri object of the provided site URL
      Uri uri = new Uri(siteUrl.ToLowerInvariant());

      // Set the instance host
      var host = uri.Host;

      // If the absolute URL contains the port number, add it to the value, else just use the host name
      if (uri.AbsoluteUri.Contains(":" + uri.Port))
      {
        host += " " + uri.Port;
      }

      if (!uri.LocalPath.Equals("/") && appendLocalPath)
      {
        string localpath = uri.LocalPath;

        // Remove tailing slash if exists
        if (localpath.EndsWith("/", StringComparison.OrdinalIgnoreCase))
        {
          localpath = localpath.Substring(0, localpath.Length - 1);
        }

        // Each path separator becomes " - ", which GetNameFromDisplay later turns into
        // underscores.
        return (host + localpath).Replace("/", " - ");
      }
      else
      {
        return host;
      }
    }

    /// <summary>
    /// Converts name references input to ones approved by .NET CLR.
    /// </summary>
    /// <param name="displayName">name to work on.</param>
    /// <returns>A CLS compliant name.</returns>
    public static string GetNameFromDisplay(this string displayName)
    {
      // Create regex for non-alpha numeric characters
      MatchCollection nonAlphaNumerics = Regex.Matches(displayName, @"\W");

      // Replace any non-alpha characters with underscore
      foreach (Match m in nonAlphaNumerics)
      {
        displayName = displayName.Replace(m.Value, "_");
      }

      return GetCLSCompliantName(displayName);
    }

    /// <summary>
    /// Converts name reference to CLR compliant format
    /// </summary>
    /// <param name="value">name to work on</param>
    /// <returns>Returns CLR complinat name</returns>
    private static string GetCLSCompliantName(string value)
    {
      // Check for leading underscores
      if (value.Contains("_") && value.StartsWith("_"))
      {
        // Only leading underscores are removed. Inner and trailing ones stay, and an
        // all-underscore name becomes empty.
        int underscoreCount = 0;

        // Replace all leading underscores with none.
        for (int i = 0; i < value.Length; i++)
        {
          if (value.Substring(i, 1) != "_")
          {
            break;
          }

          underscoreCount++;
        }

        value = value.Remove(0, underscoreCount);
      }

      return value;
    }
  }
}
