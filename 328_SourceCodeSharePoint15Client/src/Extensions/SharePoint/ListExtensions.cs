/*
 * Reports whether a content type id, ignoring case, equals the first entry in the list root
 * folder's content type order, which is taken as the default.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;

namespace SourceCode.SharePoint15.Client.Extensions.SharePoint
{
  public static class ListExtensions
  {
    public static bool CheckIfContentTypeIsListDefaultContentType(this List list, string contentTypeIdStringValue)
    {
      return list.RootFolder.ContentTypeOrder[0].StringValue.Equals(contentTypeIdStringValue, StringComparison.OrdinalIgnoreCase);
    }
  }
}
