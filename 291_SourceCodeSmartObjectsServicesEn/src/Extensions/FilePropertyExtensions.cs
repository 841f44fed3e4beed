/*
 * Works out a MIME type for a file property. It prefers the mapping from the file name's extension
 * and falls back to a default supplied by the caller.
 */
using System;
using System.Web;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions
{
  public static class FilePropertyExtensions
  {
    public static string GetMimeType(this FileProperty property) => GetMimeType(property, default(string));

    public static string GetMimeType(this FileProperty property, string defaultMimeType)
    {
      if (property == default(FileProperty))
      {
        throw new ArgumentNullException(nameof(property));
      }

      // Any non-blank file name wins over the default, so report.pdf is mapped through MimeMapping
      // even when a default is given.
      if (!string.IsNullOrWhiteSpace(property.FileName))
      {
        return MimeMapping.GetMimeMapping(property.FileName);
      }

      // The one-argument overload passes null here, so it throws whenever the property has no file
      // name.
      if (string.IsNullOrEmpty(defaultMimeType))
      {
        throw new ArgumentNullException(nameof(defaultMimeType), Resources.Error_UnableToDetermineFileMimeType);
      }

      return defaultMimeType;
    }
  }
}
