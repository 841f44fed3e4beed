/*
 * Serves the artifact page for one category. Page_Load reads the category id from the query
 * string, looks the category up, and registers the scripts, styles, resources and hidden fields
 * the client side needs. The lookup result is kept in fields that the three Set methods later
 * return as text, with the name and path HTML-encoded. A missing or unparsable id throws, while a
 * failed lookup only sets an error marker, so the page still loads.
 */
#region Using Directives

using System;
using SourceCode.Forms.Management;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Utilities;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;
using SourceCode.Forms.AppFramework;
using System.Xml;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

#endregion

namespace SourceCode.Forms.SP15.Artifacts
{
    #region ArtifactPage

    /// <summary>
    /// The main page for the SmartForms Entrypoint.
    /// </summary>
    [GenerateNewAntiXSRFToken()]
    public class ArtifactPage : BasePage
    {
        #region Fields

        private int _catid;
        /// <summary>
        /// These default to empty strings, so the Set methods return empty text when the category
        /// lookup fails.
        /// </summary>
        private string _catPath = string.Empty;
        private string _catname = string.Empty;
        /// <summary>
        /// This stays empty on success and is set to the marker "categoryerror" when the category
        /// is null or its data is malformed XML.
        /// </summary>
        private string _errorMessage = string.Empty;
        private CategoryHelper.Category category;

        #endregion

        #region Methods

        protected void Page_Load(object sender, EventArgs e)
        {
            HtmlGenericControl loadingJS = null;

            string categoryId = Request.QueryString["categoryid"];

            // Check if categoryId querystring is set.
            if (String.IsNullOrEmpty(categoryId))
                throw new ArgumentException(Resources.ErrorCategoryIdNotSet);

            try
            {
                // Invariant culture keeps parsing independent of the request's culture. Text such
                // as "abc", or a value beyond Int32 range such as "3000000000", fails and is
                // rethrown as an ArgumentException carrying the cast message.
                _catid = Convert.ToInt32(categoryId, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                throw new ArgumentException(Resources.ErrorCategoryIdCast);
            }

            CategoryHelper categoryHelper = ConnectionClass.GetCategoryHelper();

            try
            {
                // The list name is passed as a delegate, so GetCategory reads the splistname query
                // value only when it invokes it.
                category = categoryHelper.GetCategory(_catid, () => { return Request.QueryString["splistname"]; });

                if (category != null)
                {
                    // The backslash-separated path becomes a breadcrumb, e.g. "Root\Sales\Orders"
                    // becomes "Root > Sales > Orders".
                    _catPath = Regex.Replace(category.Path, @"\\", " > ");
                    _catname = category.Name;
                }
                else
                {
                    _errorMessage = "categoryerror";
                }
            }
            catch (XmlException)
            {
                _errorMessage = "categoryerror";
            }

            try
            {
                ClientScript.RegisterHiddenField("supportedViewTypesXml", SupportedViewTypes.ToXml());

                RegisterStyleSheet("Styles/Platinum/CSS/artifactpage.css");

                loadingJS = new HtmlGenericControl("Script");
                loadingJS.Attributes.Add("type", "text/javascript");
                // The theme list is loaded from the AJAX handler as a script, which is added
                // straight into the page head.
                loadingJS.Attributes.Add("src", ResolveUrl("~/Utilities/AJAXCall.ashx") + "?method=getthemes");
                Header.Controls.Add(loadingJS);

                BasePage.RegisterAntiXsrfJsVariables(Page);
                BasePage.RegisterJSBundle(Page,"Common");
                RegisterJavaScriptBlock(EnvironmentSettingsJS + BasePage.GetUserSettingsJs(Context));
                ClientScript.RegisterHiddenField("supportedViewTypesXml", SupportedViewTypes.ToXml());

                TransformResourceToJSVar(new[] { "CalendarControl", "MessageBox", "WizardButtons", "GenericMappings", "ConditionsViewer", "ContextTree" }, true);
                RegisterResourceJson(new[] { "AppStudio", "Categories", "CommonActions", "CommonLabels", "CommonPhrases", "ContextTree", "Designers","ExceptionHandler",
                                     "ExpressionBuilder","Filtering", "MessageBox", "ObjectNames", "FormDesigner","RuntimeMessages","SmartObjectDesigner","ViewDesigner","Wizard","WizardButtons","ControlProperties","Icons", "ColorPicker" });

                BasePage.RegisterJSBundle(Page, "DT");

                string currentCulture = Thread.CurrentThread.CurrentUICulture.ToString();
                // The current UI culture selects which localized strings the resource handler
                // returns for this assembly's Resources.
                RegisterJavaScript(ResolveUrl(string.Format(@"~/JsonResources.axd?scope=control&culture={0}&resources=SourceCode.Forms.SP15.Artifacts.Resources&assembly=SourceCode.Forms.SP15.ArtifactPage&_v=4.14020.14084.1", currentCulture)));
                RegisterJavaScript("Script/SourceCode.Forms.SP15.ArtifactPage.js");
                RegisterJavaScript("Script/SourceCode.Forms.Widget.MessagePane.js");

                #region Loading CSS from control

                // Load control type css/js resources
                using (var mgr = ConnectionClass.GetFormsManager())
                {
                    // The forms manager is needed only to list control types, so it is disposed as
                    // soon as their CSS and script resources are registered.
                    BundlingHelper.EnsureControlResourcesForDesigner(this, mgr.GetControlTypes());
                }

                #endregion
            }
            finally
            {
                loadingJS.Dispose();
            }
        }

        public string SetCatName()
        {
            // The stored name is encoded so that any text in a category name is shown literally
            // rather than parsed as markup.
            return Server.HtmlEncode(_catname);
        }

        public string SetDetailsHeader()
        {
            // The path is HTML-encoded, like the name in SetCatName.
            return "CALRELIO Designer > All Items > " + Server.HtmlEncode(_catPath);
        }

        public string SetMessage()
        {
            // This returns either an empty string or "categoryerror", never an exception message.
            return _errorMessage;
        }
        #endregion
    }

    #endregion
}
