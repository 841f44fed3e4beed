/*
 * Prepares the "run with parameters" page for a form or a view. In Page_PreInit it turns off
 * caching and picks the configured runtime URL, or the designer runtime URL when none is
 * configured. It then dispatches on dataType to fill the details, the breadcrumb, and hidden
 * fields holding the parameter XML, the form states, the runtime URL and the data type. The name,
 * display name, description, image and breadcrumb fields are inherited from FileDetailsPage. The
 * public Set methods hand the stored values to markup.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Text;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

namespace SourceCode.Forms.AppStudio
{
    public class RunWithParameters : FileDetailsPage
    {

        #region local
        /// <summary>
        /// These are written by SetDetails and read by the accessor methods; they stay empty if
        /// dataType matches neither branch.
        /// </summary>
        private string _header = string.Empty;
        private string _urlheader = string.Empty;
        private string _url = string.Empty;
        private string _type = string.Empty;
        #endregion
        /// <summary>
        /// Holds the object's category, whose FullPath is used in the details and whose Id is used
        /// for the breadcrumb.
        /// </summary>
        private CategoryHelper.Category category;

        protected Grid ParmGrid;
        protected ButtonGroup ButtonGroupLeft;
        protected Button btnHelp;
        protected Button btnTestLink;
        protected ButtonGroup ButtonGroupRight;
        protected Button btnRun;
        protected Button btnCancel;
        protected HiddenField ParameterDef;
        protected HiddenField StateDef;
        protected HiddenField OriginalURL;
        protected HiddenField DataType;
        protected HiddenField HdnBreadcrumbXml;

        protected void Page_PreInit(object sender, EventArgs e)
        {
            // The cache headers and an already-expired Expires value tell browsers and proxies not
            // to reuse the page.
            Response.CacheControl = "no-cache";
            Response.AddHeader("Pragma", "no-cache");
            Response.AddHeader("CACHE-CONTROL", "NO-CACHE");
            Response.Expires = -1;

            var guid = Request.QueryString["guid"];
            // "Type" only feeds the CSS class string; for example, "form" gives "object-details
            // form".
            var type = Request.QueryString["Type"];
            var dataType = Request.QueryString["dataType"];
            _type = "object-details " + type;
            var xmlReader = ConnectionClass.GetCategoryHelper();
            var formsManager = ConnectionClass.GetFormsManager();
            var settingsCollection = formsManager.User.Settings;

            var url = Caching.Cache.GetConfiguredRuntimeUrl();
            if (string.IsNullOrEmpty(url))
            {
                url = Caching.Cache.GetDesignerRuntimeUrl();
            }

            // The comparison ignores case. Any other value leaves _url empty, so the test link
            // gets an empty URL.
            if (dataType.ToLower() == "form")
            {
                InitializeForForm(guid, url, formsManager, xmlReader);
            }
            else if (dataType.ToLower() == "view")
            {
                InitializeForView(guid, url, formsManager, xmlReader);
            }

            btnTestLink.Url = _url;
        }

        /// <summary>
        /// Order matters here: the object is loaded first, then its runtime URL is built before
        /// SetDetails stores it. A form that is missing throws a CustomException with localized
        /// type and source data.
        /// </summary>
        private void InitializeForForm(string objectId, string url, FormsManager manager, CategoryHelper categoryHelper)
        {
            var formInfo = manager.GetForm(new Guid(objectId));

            if (formInfo == null)
            {
                var ce = new Management.CustomException((string)GetGlobalResourceObject("ExceptionHandler", "FormError"));
                ce.Data.Add("Type", (string)GetGlobalResourceObject("ExceptionHandler", "FormErrorType"));
                ce.Data.Add("Source", (string)GetGlobalResourceObject("ExceptionHandler", "FormErrorSource"));
                throw ce;
            }
            // Builds the runtime URL the same way as the preview page, adding "/Runtime" only when
            // the base URL lacks it.
            url = url.TrimEnd('/');
            url += url.Contains("/Runtime") ? 
                    "/Form/" + UrlHelper.VanityEncode(formInfo.Name) + "/" : 
                    "/Runtime/Form/" + UrlHelper.VanityEncode(formInfo.Name) + "/";

            category = categoryHelper.GetFormCategory(new Guid(objectId));
            // Version 2 is formatted as "2.0". The dates use the "g" general short date and time
            // pattern of the current culture.
            SetDetails(url, formInfo.Name, formInfo.Description, category.FullPath, formInfo.Version.ToString("0.0"),
              (string)GetGlobalResourceObject("AppStudio", "RunWithParameters"), formInfo.CreatedDate.ToString("g"),
              formInfo.CreatedBy, formInfo.ModifiedDate.ToString("g"), formInfo.ModifiedBy,
              "details-form-icon icon-size64 ic-form dark", (string)GetGlobalResourceObject("AppStudio", "RunWithURL"));

            var xDoc = new XmlDocument();
            // A null or empty definition throws with the guid in the message, before any parsing
            // is attempted.
            if (string.IsNullOrEmpty(manager.GetFormDefinition(new Guid(objectId))))
            {
                throw new System.Exception(string.Format(Resources.ExceptionHandler.FormNotFound, objectId));
            }
            XmlHelper.LoadXmlDocument(xDoc, manager.GetFormDefinition(new Guid(objectId)));
            // When the definition has no Parameters element, ParameterDef is set to an empty
            // string.
            var parNode = xDoc.SelectSingleNode("SourceCode.Forms/Forms/Form/Parameters");

            var stateNodes  = xDoc.SelectNodes("SourceCode.Forms/Forms/Form/States/State");
            var stateBuilder = new StringBuilder();

            // States are written only when more than one exists, and states carrying IsBase are
            // skipped. For example, Base (IsBase), Main (IsDefault) and Review give a Default
            // state named Main plus a Review state. The using block flushes the writer before
            // stateBuilder is read.
            if (stateNodes .Count > 1)
            {
                using (var xWriter = XmlHelper.CreateXmlWriter(stateBuilder))
                {
                    xWriter.WriteStartElement("States");

                    foreach (XmlNode state in stateNodes )
                    {
                        if (state.Attributes["IsBase"] == null)
                        {
                            xWriter.WriteStartElement("State");
                            xWriter.WriteAttributeString("StateType", state.Attributes["IsDefault"] == null ? state.SelectSingleNode("Name").InnerText : "Default");
                            xWriter.WriteAttributeString("dsplname", state.SelectSingleNode("Name").InnerText);
                            xWriter.WriteEndElement();
                        }
                    }
                    xWriter.WriteEndElement();
                }
            }

            // Forms use the five-argument breadcrumb overload, which takes the type and names;
            // views use the two-argument one.
            _breadcrumbXML = getBreadcrumbXml(category.Id, manager, "form", formInfo.Name, formInfo.DisplayName);

            // ParameterDef and StateDef are looked up in the master page's content placeholder,
            // whereas OriginalURL and DataType are set through their fields.
            var masterContent = (System.Web.UI.WebControls.ContentPlaceHolder)Master.FindControl("PartialPageContentPlaceHolder");

            ParameterDef = (HiddenField)masterContent.FindControl("ParameterDef");
            if (parNode == null)
            {
                ParameterDef.Value = "";
            }
            else
            {
                ParameterDef.Value = parNode.OuterXml;
            }
            StateDef = (HiddenField)masterContent.FindControl("StateDef");
            StateDef.Value = stateBuilder.ToString();

            OriginalURL.Value = url;
            DataType.Value = "form";
        }

        /// <summary>
        /// Works like InitializeForForm, except that it reads the view's definition and has no
        /// state list.
        /// </summary>
        private void InitializeForView(string objectId, string url, FormsManager manager, CategoryHelper categoryHelper)
        {
            var viewInfo = manager.GetView(new Guid(objectId));

            if (viewInfo == null)
            {
                var ce = new Management.CustomException((string)GetGlobalResourceObject("ExceptionHandler", "FormError"));
                ce.Data.Add("Type", (string)GetGlobalResourceObject("ExceptionHandler", "FormErrorType"));
                ce.Data.Add("Source", (string)GetGlobalResourceObject("ExceptionHandler", "FormErrorSource"));
                throw ce;
            }
            url = url.TrimEnd('/');
            url += url.Contains("/Runtime") ? 
                "/View/" + UrlHelper.VanityEncode(viewInfo.Name) + "/" : 
                "/Runtime/View/" + UrlHelper.VanityEncode(viewInfo.Name) + "/";

            category = categoryHelper.GetViewCategory(new Guid(objectId));
            SetDetails(url, viewInfo.Name, viewInfo.Description, category.FullPath, viewInfo.Version.ToString("0.0"),
              (string)GetGlobalResourceObject("AppStudio", "RunWithParameters"), viewInfo.CreatedDate.ToString("g"),
              viewInfo.CreatedBy, viewInfo.ModifiedDate.ToString("g"), viewInfo.ModifiedBy,
              "details-view-icon icon-size64 ic-view dark", (string)GetGlobalResourceObject("AppStudio", "RunWithURL"));

            if (string.IsNullOrEmpty(manager.GetViewDefinition(new Guid(objectId))))
            {
                throw new System.Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, objectId));
            }
            var xDoc = XmlHelper.CreateXmlDocument(manager.GetViewDefinition(new Guid(objectId)));
            var parNode = xDoc.SelectSingleNode("SourceCode.Forms/Views/View/Parameters");
            _breadcrumbXML = getBreadcrumbXml(category.Id, manager);

            var masterContent = (System.Web.UI.WebControls.ContentPlaceHolder)Master.FindControl("PartialPageContentPlaceHolder");
            ParameterDef = (HiddenField)masterContent.FindControl("ParameterDef");
            if (parNode == null)
            {
                ParameterDef.Value = "";
            }
            else
            {
                ParameterDef.Value = parNode.OuterXml;
            }

            OriginalURL.Value = url;
            DataType.Value = "view";
        }

        /// <summary>
        /// SetObjectType and SetDetailsEncodedName HTML-encode their values, while the other
        /// accessors return the stored strings unchanged.
        /// </summary>
        public string SetObjectType()
        {
            return HttpUtility.HtmlEncode(_type);
        }

        public string SetDetailsHeader()
        {
            return _header;
        }

        public string SetURLHeader()
        {
            return _urlheader;
        }

        public string SetDetailsEncodedName()
        {
            return HttpUtility.HtmlEncode(_name);
        }

        public string SetDetailsName()
        {
            return _name;
        }

        public string SetDetailsUrl()
        {
            return _url;
        }

        /// <summary>
        /// Copies the values that the accessors and the base page read into fields; _displayName
        /// receives the same name as _name.
        /// </summary>
        private void SetDetails(string url, string name, string description, string categoryFullPath, string version, string detailsHeader, string createDate, string createBy, string modifiedDate, string modifiedBy, string imageURL, string URLHeader)
        {
            _header = detailsHeader;
            _name = name;
            _displayName = name;
            _description = description;
            _url = url;
            _imageURL = imageURL;
            _urlheader = URLHeader;
        }
    }
}
