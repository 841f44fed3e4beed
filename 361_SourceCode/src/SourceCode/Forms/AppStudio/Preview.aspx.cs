/*
 * Shows a form or view running inside a frame on the preview page. Page_PreInit parses the guid,
 * loads the object's name and category, and stores breadcrumb XML in the inherited _breadcrumbXML.
 * Page_Load runs later and uses the same guid. It looks up the item, builds a runtime URL from the
 * current request, and carries over the remaining query parameters. It then either redirects or
 * points the iframe at that URL. SetIcon supplies the icon class for markup.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.AppStudio
{
  [GenerateNewAntiXSRFToken]
  public class Preview : FileDetailsPage
  {
      /// <summary>
      /// Set in Page_PreInit, which runs before Page_Load reads it. A malformed guid makes the Guid
      /// constructor throw a FormatException, and a missing one makes it throw an
      /// ArgumentNullException.
      /// </summary>
      private Guid _guid;

      protected Panel RunPanel;
      protected HtmlIframe RunPanelIframe;
      protected HiddenField HdnBreadcrumbXml;

        protected void Page_PreInit(object sender, EventArgs e)
      {
          CategoryHelper xmlReader = ConnectionClass.GetCategoryHelper();
          var manager = ConnectionClass.GetFormsManager();
          // These stay empty, and catinfo stays null, when datatype is neither "form" nor "view";
          // in that case no breadcrumb is built.
          string name = "";
          string type = "";
          string displayName = "";

          var strguid = Request.QueryString["guid"];
          _guid = new Guid(strguid);

          CategoryHelper.Category catinfo=null;

          // DE22178: AppStudio Run Function Consistency - form preview gives name like /Run/Form/FormName/ but preview for pane view & view gives name like /Run/View/ViewName/ %20 instead of space 
          // Added UrlHelper VanityEncode and VanityDecode methods to ensure compatibility with other browsers

          if (Request.QueryString["datatype"] == "form")
          {
              catinfo = xmlReader.GetFormCategory(_guid);
              var formInfo = manager.GetForm(_guid);
              type = "form";
              name = formInfo.Name;
              displayName = formInfo.DisplayName;
          }
          else if (Request.QueryString["datatype"] == "view")
          {
              catinfo = xmlReader.GetViewCategory(_guid);
              var viewInfo = manager.GetView(_guid);
              type = "view";
              name = viewInfo.Name;
              displayName = viewInfo.DisplayName;
          }
            
          if (catinfo != null)
          {
              // Uses the five-argument base helper, so the breadcrumb includes the object type and
              // names.
              _breadcrumbXML = getBreadcrumbXml(catinfo.Id, manager, type, name, displayName);
          }
      }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Only Internet Explorer, reported as "IE", gets scrolling turned off on the run panel.
        if (Request.Browser.Browser.ToLower().Equals("ie"))
        {
            RunPanel.Scrolling = false;
        }

        // The iframe is taken as an HtmlControl so that its src attribute can be set below.
        var runPanelCtrl = (System.Web.UI.HtmlControls.HtmlControl)RunPanel.FindControl("RunPanelIframe");

        var h = ConnectionClass.GetFormsHelper(Global.EnabledFeatures);

        ItemCollection itemCollection = null;

        if (Request.QueryString["datatype"] == "form")
        {
            // Forms are looked up with the Display target type, while views use the SmartObject
            // target type.
            itemCollection = h.GetItems(TargetType.Display, _guid, ResultTypes.Form);
        }
        else if (Request.QueryString["datatype"] == "view")
        {
            itemCollection = h.GetItems(TargetType.SmartObject, _guid, ResultTypes.View);
        }

        // When no item is found, nothing is set and the iframe is left without a src.
        if (itemCollection != null && itemCollection.Count > 0)
        {
                string datatype = Request.QueryString["datatype"];
                // Convert app datatype to runtimes
                if (datatype == "application") 
                {
                    datatype = "AppRuntime";
                }
                string url = string.Empty;
                if (Request.Url.Port == 80)
                {
                    if (Request.ApplicationPath == "/")
                    {
                        url = Request.Url.Scheme + "://" + Request.Url.Host;
                    }
                    else
                    {
                        url = Request.Url.Scheme + "://" + Request.Url.Host + Request.ApplicationPath;
                    }
                }
                else
                {
                    if (Request.ApplicationPath == "/")
                    {
                        url = Request.Url.Scheme + "://" + Request.Url.Host + ":" + Request.Url.Port;
                    }
                    else
                    {
                        url = Request.Url.Scheme + "://" + Request.Url.Host + ":" + Request.Url.Port + Request.ApplicationPath;
                    }
                }
                // Capitalizes the type for the runtime path, so "form" becomes "Form".
                datatype = datatype.Substring(0, 1).ToUpper() + datatype.Substring(1).ToLower();
                url = url.TrimEnd('/');
                url += url.Contains("/Runtime") ? 
                    "/" + datatype + "/" + UrlHelper.VanityEncode(itemCollection[0].Name) + "/" : 
                    "/Runtime/" + datatype + "/" + UrlHelper.VanityEncode(itemCollection[0].Name) + "/";

                // Request.QueryString is read-only, so a writable copy is parsed from its string
                // form.
                var queryString = HttpUtility.ParseQueryString(Request.QueryString.ToString());

                //Removing the guid named parameter because it's not processed at the runtime designer
                queryString.Remove("guid");
                // The datatype is already carried in the runtime path.
                queryString.Remove("datatype");

                bool parameterRedirect = false;

                //Storing the information whether we need to redirect with or without runtime parameters
                if (queryString["_redirect"] != null)
                {
                    //Removing the parameter because it's going to be processed at the runtime designer
                    //And sending incorrect value causes errors
                    queryString.Remove("_redirect");
                    parameterRedirect = true;
                }
                // Converting the parsed collection to a string re-encodes it as "a=1&b=2".
                if (queryString.Count > 0)
                {
                    url = url + "?" + queryString;
                }
                if (parameterRedirect)
                {
                    // Passing false redirects without ending the response at this point.
                    Response.Redirect(url, false);
                }
                else
                {
                    // Will show the runtime designer inside of iframe in AB version.
                    runPanelCtrl.Attributes.Add("src", url);
                }
            }
    }

    /// <summary>
    /// For a view, returns the first matching item's subtype in lower case plus "-view". Any other
    /// datatype is returned as given. In both cases the result is HTML-encoded for markup.
    /// </summary>
    public string SetIcon()
    {
        var type = Request.QueryString["datatype"];

        switch (type)
        {
            case "view":
                var items = ConnectionClass.GetFormsHelper(Global.EnabledFeatures).GetItems(TargetType.SmartObject, new Guid(Request.QueryString["guid"]), ResultTypes.View);
                type = items[0].SubType.ToString().ToLower() + "-view";
                break;
        }
        return HttpUtility.HtmlEncode(type);
    }
  }
}
