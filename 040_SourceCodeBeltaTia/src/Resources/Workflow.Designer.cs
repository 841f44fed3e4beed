using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Resources
{
    [GeneratedCode("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "14.0.0.0")]
    [DebuggerNonUserCode]
    internal class Workflow
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Workflow()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Resources.Workflow", Assembly.Load("App_GlobalResources"));
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string workflowDesignerTitle => ResourceManager.GetString("workflowDesignerTitle", resourceCulture);
        internal static string defaultNewWorkflowName => ResourceManager.GetString("defaultNewWorkflowName", resourceCulture);
        internal static string popup_newDataField_label_datatype => ResourceManager.GetString("popup_newDataField_label_datatype", resourceCulture);
        internal static string popup_newDataField_label_description => ResourceManager.GetString("popup_newDataField_label_description", resourceCulture);
        internal static string popup_newDataField_label_empty_value => ResourceManager.GetString("popup_newDataField_label_empty_value", resourceCulture);
        internal static string popup_newDataField_label_hidden => ResourceManager.GetString("popup_newDataField_label_hidden", resourceCulture);
        internal static string popup_newDataField_label_hidden_sub => ResourceManager.GetString("popup_newDataField_label_hidden_sub", resourceCulture);
        internal static string popup_newDataField_label_initial_value => ResourceManager.GetString("popup_newDataField_label_initial_value", resourceCulture);
        internal static string popup_newDataField_label_meta_data => ResourceManager.GetString("popup_newDataField_label_meta_data", resourceCulture);
        internal static string popup_newDataField_label_on_audit => ResourceManager.GetString("popup_newDataField_label_on_audit", resourceCulture);
        internal static string popup_newDataField_label_on_audit_sub => ResourceManager.GetString("popup_newDataField_label_on_audit_sub", resourceCulture);
        internal static string popup_newDataField_label_on_demand => ResourceManager.GetString("popup_newDataField_label_on_demand", resourceCulture);
        internal static string popup_newDataField_label_on_demand_sub => ResourceManager.GetString("popup_newDataField_label_on_demand_sub", resourceCulture);
        internal static string popup_newDataField_label_on_shared => ResourceManager.GetString("popup_newDataField_label_on_shared", resourceCulture);
        internal static string popup_newDataField_label_on_shared_sub => ResourceManager.GetString("popup_newDataField_label_on_shared_sub", resourceCulture);
        internal static string popup_newDataField_label_schema => ResourceManager.GetString("popup_newDataField_label_schema", resourceCulture);
        internal static string popup_newDataField_label_scope => ResourceManager.GetString("popup_newDataField_label_scope", resourceCulture);
        internal static string popup_newDataField_label_type_dateTime => ResourceManager.GetString("popup_newDataField_label_type_dateTime", resourceCulture);
        internal static string popup_newDataField_label_type_decimal => ResourceManager.GetString("popup_newDataField_label_type_decimal", resourceCulture);
        internal static string popup_newDataField_label_type_number => ResourceManager.GetString("popup_newDataField_label_type_number", resourceCulture);
        internal static string popup_newDataField_label_type_text => ResourceManager.GetString("popup_newDataField_label_type_text", resourceCulture);
        internal static string popup_newDataField_label_type_xml => ResourceManager.GetString("popup_newDataField_label_type_xml", resourceCulture);
        internal static string popup_newDataField_label_type_yesNo => ResourceManager.GetString("popup_newDataField_label_type_yesNo", resourceCulture);
        internal static string popup_newDataField_label_value_false => ResourceManager.GetString("popup_newDataField_label_value_false", resourceCulture);
        internal static string popup_newDataField_label_value_true => ResourceManager.GetString("popup_newDataField_label_value_true", resourceCulture);
        internal static string popup_newDataField_placeholder_schema => ResourceManager.GetString("popup_newDataField_placeholder_schema", resourceCulture);
        internal static string taskNotificationTemplate => ResourceManager.GetString("taskNotificationTemplate", resourceCulture);
        internal static string taskNotificationTemplateSmartActions => ResourceManager.GetString("taskNotificationTemplateSmartActions", resourceCulture);
        internal static string topbar_header_view_flow => ResourceManager.GetString("topbar_header_view_flow", resourceCulture);
    }
}
