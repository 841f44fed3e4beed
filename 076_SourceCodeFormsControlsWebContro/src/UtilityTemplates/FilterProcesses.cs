/*
 * Filters a posted XML tree of grouped items by display name and writes the pruned XML back as
 * plain text. Each request reads the search text and the XML from the form, removes non-matching
 * entries in place and serialises the result.
 */
namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Web;
  using System.Xml.Linq;

  using SourceCode.Forms.Controls.Web.SDK.Attributes;

  using SourceCode.Forms.Controls.Web.ControlPack.Common;

  [ClientAjaxHandler("FilterProcessHandler.sdk")]
  internal class FilterProcesses : IHttpHandler
  {

    public bool IsReusable => true;

    public void ProcessRequest(HttpContext context)
    {
      var formParams = context.Request.Form;

      // A missing text or xml form field makes this line throw.
      string searchText = formParams["text"].ToString().ToLower();
      XDocument xdoc = XDocument.Parse(formParams["xml"].ToString());

      foreach (var element in xdoc.Document.Element("Items").Elements())
      {
        var itemsElement = element.Element("Items");
        // Entries are copied into a list first, so removing one does not cut short the loop over
        // its siblings. For example, text "inv" keeps "Invoice" and drops "Leave Request".
        var itemsCopy = new List<XElement>(itemsElement.Elements());
        foreach (var item in itemsCopy)
        {
          // Both the display name and the search text are lowered, so matching ignores case;
          // an empty search text keeps every entry.
          if (!item.Element("DisplayName").Value.ToLower().Contains(searchText))
            item.Remove();
        }
      }

      context.Response.ContentType = "text/plain";
      context.Response.AddHeader("X-Content-Type-Options", "nosniff");
      context.Response.Write(xdoc.ToString());
    }
  }
}
