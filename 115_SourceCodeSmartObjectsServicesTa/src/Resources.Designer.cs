namespace SourceCode.SmartObjects.Services.TaskAllocation
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Resources;

    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(Resources.resourceMan, null))
                {
                    ResourceManager manager = new ResourceManager("SourceCode.SmartObjects.Services.TaskAllocation.Properties.Resources", typeof(Resources).Assembly);
                    Resources.resourceMan = manager;
                }
                return Resources.resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return Resources.resourceCulture;
            }
            set
            {
                Resources.resourceCulture = value;
            }
        }

        internal static string svcName
        {
            get
            {
                return ResourceManager.GetString("svcName", resourceCulture);
            }
        }

        internal static string svcDisplayName
        {
            get
            {
                return ResourceManager.GetString("svcDisplayName", resourceCulture);
            }
        }
        
        internal static string svcDescription
        {
            get
            {
                return ResourceManager.GetString("svcDescription", resourceCulture);
            }
        }

    }
}
