using System;
using System.Linq;
using System.Web.UI;
using System.Text.RegularExpressions;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    // Scripts load in ascending Order, so a shared script must keep an Order lower than any script
    // that calls into it. DataSourceConfig is the only one here given Scopes.All.
    [ResourceDefinition("SourceCode.Forms.Controls.Web.ControlPack.Common.Register.xml")]

    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.SettingsUtil.js", Order = 1)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackBase.js", Order = 2)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackUtils.js", Order = 3)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.ControlPackCultureHelper.js", Order = 4)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.DataSourceConfig.js", Scope = ClientScriptAttribute.Scopes.All, Order = 5)]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.TreeUtil.js", Order = 6)]

    //Date Range Picker JS
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.DateRange.js", Order = 8)]

    //Velocity JS
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.Velocity.js", Order = 9)]

    //Animation Nofity JS
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.AnimationNotify.js", Order = 10)]

    //Eventutil JS
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.EventUtil106.js", Order = 11)]

    //Multi Datasource Load Event Helper
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.MultiDataSourceEventHelper.js", Order = 12)]

    //Users
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Users.Resources.JS.UserProfileLoader.js", Order = 13)]

    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.Resources")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.ReportingCommon")]

    // SimpleBar.js
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.JS.SimpleBar.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Common.Resources.Style.SimpleBar.css")]

    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.Common")]

    //Bundle hierarchy tracking, so bundle with dependencies can be put into proper /'BundleName'/ directory and the dependencies do not need to be added to the bundle file.
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.ListControls", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.Common")]
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.InputControls", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.Common")]
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.Worklist", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.Common")]
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.KendoUI", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.Common")]
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.TreeView", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.KendoUI")]
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.GenericChart", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.KendoUI")]
    [BundleOrder(BundleName = "SourceCode.Forms.Controls.Web.ControlPack.Reporting", LoadsAfter = "SourceCode.Forms.Controls.Web.ControlPack.KendoUI")]
    public abstract class ControlPackBase : TemplatedControl
    {
        /// <summary>
        /// Static and shared by every control in the process. The first ControlPackBase(widget,
        /// manualLoad) call creates it, and later ones reuse it.
        /// </summary>
        protected internal static WebStyleBuilder _outerStyleBuilder;

        /// <summary>
        /// When set, the control will register all the resources used and not use bundling.  
        /// </summary>
        /// <remarks>
        /// Used by FormsControls debug window.  This allows form controls the init and render all the resources used.
        /// </remarks>
        public bool ManualLoad;

        /// <summary>
        /// Width
        /// </summary>
        public virtual string Width
        {
            //100% default seems natural considering the height doesn't have a 100% default.
            get
            {
                // Empty or invalid stored values fall back to "100%", the same value used as the
                // stored default.
                return UnitHelper(GetOption<string>("width", "100%"), "100%");
            }
            set { SetOption("width", value, "100%"); }
        }

        /// <summary>
        /// Height
        /// </summary>
        public virtual string Height
        {
            get
            {
                // Percentages are rejected here, so "50%" and empty values both come back as
                // "auto".
                return UnitHelper(GetOption<string>("height", string.Empty), "auto", false);
            }
            set { SetOption("height", value, string.Empty); }
        }

        /// <summary>
        /// True if control does not allow input, false if allows input 
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return GetOption<bool>("isreadonly", false); }
            set { SetOption("isreadonly", value, false); }
        }

        /// <summary>
        /// True if control is visible, false if control is hidden
        /// </summary>
        public virtual bool IsVisible
        {
            get { return GetOption<bool>("isvisible", true); }
            set { SetOption("isvisible", value, true); }
        }

        /// <summary>
        /// Passed to the client WidgetBase so that widgets can report validation messages in a consistent manner.
        /// </summary>
        public virtual string ValidationMessage
        {
            get { return GetOption<string>("validationMessage", string.Empty); }
            set { SetOption("validationMessage", value, string.Empty); }
        }

        /// <summary>
        /// Passed to the client WidgetBase so that widgets can report validation messages in a consistent manner.
        /// </summary>
        public virtual string ValidationPattern
        {
            get { return GetOption<string>("validationPattern", string.Empty); }
            set { SetOption("validationPattern", value, string.Empty); }
        }

        /// <summary>
        /// TabIndex - The tab index of the control and its controls.  Default 0.
        /// For controls that have multiple pieces that need tab index, the first one is this value, then they increment from this value.
        /// </summary>
        public virtual string TabIndex
        {
            get { return GetOption<string>("tabIndex", "0"); }
            set { SetOption("tabIndex", value, "0"); }
        }


        /// <summary>
        /// Override this instead of overiding the render client includes and report to client includes
        /// </summary>
        public virtual ClientIncludeItem[] ClientTypeIncludes
        {
            // Null means no extra includes; derived controls override this to return their items.
            get { return null; }
        }

        /// <summary>
        /// A hack for the ControlPackHost viewfinder, making sure the control is always visible.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreRender(EventArgs e)
        {
            // Keeps Visible true so ASP.NET still calls Render. The isvisible option is applied to
            // the attributes only.
            this.Visible = true;
            base.OnPreRender(e);
        }

        /// <summary>
        /// A hack for the ControlPackHost viewfinder, making sure the control is always visible.
        /// </summary>
        /// <param name="writer"></param>
        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // Visible reflects the isvisible option only while attributes are written. It then
            // goes back to true so the content still renders.
            this.Visible = GetOption("isvisible", true);
            base.RenderAttributes(writer);
            this.Visible = true;
        }


        /************Constructors************/
        public ControlPackBase(string widget, bool manualLoad = false)
            : this(widget, "DIV")
        {
            // Only this constructor creates the shared builder. Controls built only through the
            // (widget, tag) constructor find it null until one goes through here.
            if (_outerStyleBuilder == null)
            {
                _outerStyleBuilder = new WebStyleBuilder();
                _outerStyleBuilder.DoBorders = true;
                _outerStyleBuilder.DoMargins = true;
                _outerStyleBuilder.DoPadding = true;
                _outerStyleBuilder.DoBackground = true;
                _outerStyleBuilder.DoFonts = true;
                _outerStyleBuilder.DoTextAlign = true;
            }
            ManualLoad = manualLoad;
        }
        public ControlPackBase(string widget, string tag)
            : base(tag)
        {
            // The data-widget attribute is written in every state except ProdServer.
            if (State != ControlState.ProdServer)
                Attributes.Add("data-widget", widget);
        }

        private void IncludeFrameworks()
        {
        }

        /// <summary>
        /// This is a helper method for converting pixel or percentage Dimension values (string).
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public virtual string UnitHelper(string input, string defaultValue = "100%", bool allowPercentage = true, string pixelValueRegex = "3276[0-7]|327[0-5][0-9]|32[0-6][0-9]{2}|3[0-1][0-9]{3}|[1-2][0-9]{4}|[1-9][0-9]{0,3}|[0-9]")
        {
            // A null input throws here, and an empty one returns defaultValue. With the default
            // pattern, "50%" stays as is, or gives defaultValue when allowPercentage is false.
            // "200px" and "200PX" stay as is, and "200" becomes "200px". With a px suffix the
            // number must fall in 0–32767, so "40000px" gives defaultValue, as does "abc".
            if (input.Length == 0) return defaultValue;
            // XSD validation is too slow, so just use the regex here.
            if (Regex.IsMatch(input, "^(100|[0-9]{1,2})+%$"))
                if (allowPercentage) return input;
                else return defaultValue;
            else if (Regex.IsMatch(input, "^(" + pixelValueRegex + ")(?i:px)$"))
                return input;
            else if (Regex.IsMatch(input, "^(" + pixelValueRegex + ")+$"))
                return input + "px";
            else return defaultValue;
        }

        /// <summary>
        /// Gets the CALRELIO Server URL from the SmartObjects WCF Environment Field.
        /// </summary>
        /// <returns></returns>
        public static string GetUrlFromEnvironmentField(string scheme)
        {
            // Returns null when there is no current environment, when it has no fields, or when
            // none of them is a default WebServiceField.
            string url = null;
            // The using block disposes the settings manager before the URL is returned.
            using (var manager = ConnectionClass.GetEnvironmentSettingsManagerInstance())
            {
                //Get the environment field from the Host Client API
                EnvironmentInstance environment = manager.CurrentEnvironment;

                EnvironmentField derivedDefaultEnvironmentField = null;

                if (environment != null && environment.EnvironmentFields.Count > 0)
                {
                    // Matches on the runtime type name. Only a field whose class is named exactly
                    // WebServiceField qualifies, not a class derived from it.
                    derivedDefaultEnvironmentField = environment.EnvironmentFields
                        .Cast<EnvironmentField>()
                        .Where(
                            (EnvironmentField x) => x.GetType().Name.Equals("WebServiceField")
                                && x.IsDefaultField
                        )
                        .FirstOrDefault();
                }
                if (derivedDefaultEnvironmentField != null)
                    url = derivedDefaultEnvironmentField.Value;
            }
            return url;
        }
    }

    public class ControlPackBasePropertyConfig : BasePropertyConfig, IPropertyConfiguration
    {
        public ControlPackBasePropertyConfig()
            : base()
        {
        }
    }
}
