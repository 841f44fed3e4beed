/*
 * Defines a form control that holds SmartObject routing settings as named options and shows a grey
 * placeholder outside the Published state; its browser behaviour comes from the embedded scripts
 * listed in its attributes. Settings are read and written through the base option accessors. Just
 * before rendering, they are rewritten when the ControlHelper flag is set. The configured
 * visibility is applied only while attributes are written.
 */
using SourceCode.Forms.Controls.Web.ControlPack;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.ManagementControlPack
{
    [ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.Routing.Resources.Script.Routing.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.Routing.Resources.Script.RoutingType.js")]
    [ClientScript("SourceCode.Forms.Controls.Web.ManagementControlPack.Routing.Resources.Script.RoutingSourceConfig.js", Scope = ClientScriptAttribute.Scopes.Design)]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ManagementControlPack.Routing.Resources.Install.xml")]
    public class Routing : ControlPack.ControlPackBase
    {
        #region Constructor

        public Routing() : base("SFCRouting", false) { }

        #endregion

        #region Properties
        
        /// <summary>
        /// Each property below stores one option under the string key given to GetOption/SetOption,
        /// with an empty string as the default; the key, not the property name, identifies the
        /// stored option.
        /// </summary>
        public string AssociationSO
        {
            get => GetOption<string>("associationSO", string.Empty);
            set => SetOption("associationSO", value, string.Empty);
        }

        public string AssociationMethod
        {
            get => GetOption<string>("associationMethod", string.Empty);
            set => SetOption("associationMethod", value, string.Empty);
        }

        public string DataSource
        {
            get => GetOption("dataSource", "");
            set => SetOption("dataSource", value, "");
        }

        public string DataSourceId
        {
            get => GetOption("dataSourceId", "");
            set => SetOption("dataSourceId", value, "");
        }

        public string Route
        {
            get => GetOption("route", "");
            set => SetOption("route", value, "");
        }
        
        public string RouteColumn
        {
            get => GetOption("routeColumn", "");
            set => SetOption("routeColumn", value, "");
        }
        
        public string PathColumn
        {
            get => GetOption("pathColumn", "");
            set => SetOption("pathColumn", value, "");
        }
        
        #endregion

        #region Private Funcations

        protected override void CreateChildControls()
        {
            // Design mode
            if (State != Shared.ControlState.Published)
            {
                // In any state other than Published, a fixed 50x50 grey div stands in for the
                // control so it has a visible shape.
                var label = new HtmlGenericControlInternal
                {
                    TagName = "div"
                    
                };

                label.Attributes.Add("style", "width: 50px; height: 50px; background: grey;");
                Controls.Add(label);
            }
            
            base.CreateChildControls();
        }
        
        protected override void OnPreRender(EventArgs e)
        {
            // When the ControlHelper flag is true, DataSource and AssociationMethod are replaced
            // with the result of EncryptSmartObjectMethodName. DataSourceId is passed as the
            // second argument to both calls and is left unchanged.
            if (ControlHelper.ObfuscateMethodNames == true)
            {
                DataSource = ControlHelper.EncryptSmartObjectMethodName(DataSource, DataSourceId);
                AssociationMethod = ControlHelper.EncryptSmartObjectMethodName(AssociationMethod, DataSourceId);
            }

            // Forcing Visible to true keeps ASP.NET from skipping this control's rendering; the
            // configured visibility is applied later in RenderAttributes.
            Visible = true;
            base.OnPreRender(e);
        }

        protected override void RenderAttributes(HtmlTextWriter writer)
        {
            // The isvisible option (default true) takes effect only while the base writes
            // attributes. Visible is then reset to true so the control is not left marked
            // invisible.
            Visible = GetOption<bool>("isvisible", true);
            base.RenderAttributes(writer);
            Visible = true;
        }

        #endregion   
    }
}
