/*
 * Pairs an app instance with a dictionary of its metadata, and names the list title that holds
 * apps.
 */
using Microsoft.SharePoint.Client;
using System.Collections.Generic;

namespace SourceCode.SharePoint15.Client.Objects
{
  public class ApplicationInfo
  {
    public const string AppsForSharepointListName = "Apps for SharePoint";

    public AppInstance ApplicationInstance { get; set; }

    public Dictionary<string, object> AppMetadata { get; set; }
  }
}
