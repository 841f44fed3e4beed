using System.Globalization;
using System.Resources;

namespace SourceCode.Runtime.Services.SharePoint
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Runtime.Services.SharePoint.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string CategoryIDUpdateFailed
        {
            get
            {
                return ResourceManager.GetString("CategoryIDUpdateFailed", resourceCulture);
            }
        }

        internal static string DuplicateListSettingCategory
        {
            get
            {
                return ResourceManager.GetString("DuplicateListSettingCategory", resourceCulture);
            }
        }

        internal static string exception_argument_null
        {
            get
            {
                return ResourceManager.GetString("exception_argument_null", resourceCulture);
            }
        }

        internal static string exception_argument_property_null
        {
            get
            {
                return ResourceManager.GetString("exception_argument_property_null", resourceCulture);
            }
        }

        internal static string exception_cannot_find_reference_member
        {
            get
            {
                return ResourceManager.GetString("exception_cannot_find_reference_member", resourceCulture);
            }
        }

        internal static string exception_cannot_get_deployment_item
        {
            get
            {
                return ResourceManager.GetString("exception_cannot_get_deployment_item", resourceCulture);
            }
        }

        internal static string exception_cannot_get_subsite
        {
            get
            {
                return ResourceManager.GetString("exception_cannot_get_subsite", resourceCulture);
            }
        }

        internal static string FilterBeforePropertyDisplayText
        {
            get
            {
                return ResourceManager.GetString("FilterBeforePropertyDisplayText", resourceCulture);
            }
        }

        internal static string methodNotFound
        {
            get
            {
                return ResourceManager.GetString("methodNotFound", resourceCulture);
            }
        }

        internal static string missing_list_setting
        {
            get
            {
                return ResourceManager.GetString("missing_list_setting", resourceCulture);
            }
        }

        internal static string NoCategoryIDFound
        {
            get
            {
                return ResourceManager.GetString("NoCategoryIDFound", resourceCulture);
            }
        }

        internal static string warning_deployment_category_not_updated
        {
            get
            {
                return ResourceManager.GetString("warning_deployment_category_not_updated", resourceCulture);
            }
        }

        internal static string warning_unable_to_create_workflowSetting
        {
            get
            {
                return ResourceManager.GetString("warning_unable_to_create_workflowSetting", resourceCulture);
            }
        }

        internal static string warning_unable_to_execute_post_deployment
        {
            get
            {
                return ResourceManager.GetString("warning_unable_to_execute_post_deployment", resourceCulture);
            }
        }

        internal static string warning_unable_to_find_environmentField
        {
            get
            {
                return ResourceManager.GetString("warning_unable_to_find_environmentField", resourceCulture);
            }
        }

        internal static string warning_unable_to_validate_ListSettingList
        {
            get
            {
                return ResourceManager.GetString("warning_unable_to_validate_ListSettingList", resourceCulture);
            }
        }
    }
}
