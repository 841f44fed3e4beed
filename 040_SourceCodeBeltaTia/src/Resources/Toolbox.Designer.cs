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
    internal class Toolbox
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Toolbox()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Resources.Toolbox", Assembly.Load("App_GlobalResources"));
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

        internal static string tlbx_SearchItemsPlaceHolder => ResourceManager.GetString("tlbx_SearchItemsPlaceHolder", resourceCulture);
        internal static string tlbx_SearchPlaceHolder => ResourceManager.GetString("tlbx_SearchPlaceHolder", resourceCulture);
        internal static string toolbox_breadcrumb_root_text => ResourceManager.GetString("toolbox_breadcrumb_root_text", resourceCulture);
    }
}
