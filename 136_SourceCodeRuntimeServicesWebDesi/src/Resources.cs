using System.Globalization;
using System.Resources;

namespace SourceCode.Runtime.Services.WebDesigner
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Runtime.Services.WebDesigner.Properties.Resources", typeof(Resources).Assembly);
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

        internal static string errorProcessDependencyNotFound
        {
            get
            {
                return ResourceManager.GetString("errorProcessDependencyNotFound", resourceCulture);
            }
        }

        internal static string FailedToDeployAllowUseInWorkflows
        {
            get
            {
                return ResourceManager.GetString("FailedToDeployAllowUseInWorkflows", resourceCulture);
            }
        }

        internal static string newIDNullException
        {
            get
            {
                return ResourceManager.GetString("newIDNullException", resourceCulture);
            }
        }

        internal static string UpdateIDChange
        {
            get
            {
                return ResourceManager.GetString("UpdateIDChange", resourceCulture);
            }
        }
    }
}
