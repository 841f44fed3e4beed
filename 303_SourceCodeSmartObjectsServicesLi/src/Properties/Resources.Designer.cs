namespace SourceCode.SmartObjects.Services.Licensing.Properties
{
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new System.Resources.ResourceManager("SourceCode.SmartObjects.Services.Licensing.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap cross
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("cross", resourceCulture); }
        }

        internal static string DescriptionLicenseService
        {
            get { return ResourceManager.GetString("DescriptionLicenseService", resourceCulture); }
        }

        internal static string DisplayNameLicenseService
        {
            get { return ResourceManager.GetString("DisplayNameLicenseService", resourceCulture); }
        }

        internal static string ErrorAdminRight
        {
            get { return ResourceManager.GetString("ErrorAdminRight", resourceCulture); }
        }

        internal static string ErrorMethodNotFound
        {
            get { return ResourceManager.GetString("ErrorMethodNotFound", resourceCulture); }
        }

        internal static string ErrorNull
        {
            get { return ResourceManager.GetString("ErrorNull", resourceCulture); }
        }

        internal static string Graph
        {
            get { return ResourceManager.GetString("Graph", resourceCulture); }
        }

        internal static string Header
        {
            get { return ResourceManager.GetString("Header", resourceCulture); }
        }

        internal static string HeaderMonth
        {
            get { return ResourceManager.GetString("HeaderMonth", resourceCulture); }
        }

        internal static string HeaderProcessInstances
        {
            get { return ResourceManager.GetString("HeaderProcessInstances", resourceCulture); }
        }

        internal static string HeaderWorkflowDefinitions
        {
            get { return ResourceManager.GetString("HeaderWorkflowDefinitions", resourceCulture); }
        }

        internal static System.Drawing.Bitmap logo
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("logo", resourceCulture); }
        }

        internal static string NoExpirationLicense
        {
            get { return ResourceManager.GetString("NoExpirationLicense", resourceCulture); }
        }

        internal static string Product
        {
            get { return ResourceManager.GetString("Product", resourceCulture); }
        }

        internal static string ProductBody
        {
            get { return ResourceManager.GetString("ProductBody", resourceCulture); }
        }

        internal static string ProductDetails
        {
            get { return ResourceManager.GetString("ProductDetails", resourceCulture); }
        }

        internal static string ProductItem
        {
            get { return ResourceManager.GetString("ProductItem", resourceCulture); }
        }

        internal static string ProductTitle
        {
            get { return ResourceManager.GetString("ProductTitle", resourceCulture); }
        }

        internal static string ReportMain
        {
            get { return ResourceManager.GetString("ReportMain", resourceCulture); }
        }

        internal static string ServerUsageReportActivityInstances
        {
            get { return ResourceManager.GetString("ServerUsageReportActivityInstances", resourceCulture); }
        }

        internal static string ServerUsageReportEventInstances
        {
            get { return ResourceManager.GetString("ServerUsageReportEventInstances", resourceCulture); }
        }

        internal static string ServerUsageReportForms
        {
            get { return ResourceManager.GetString("ServerUsageReportForms", resourceCulture); }
        }

        internal static string ServerUsageReportHeading
        {
            get { return ResourceManager.GetString("ServerUsageReportHeading", resourceCulture); }
        }

        internal static string ServerUsageReportMonth
        {
            get { return ResourceManager.GetString("ServerUsageReportMonth", resourceCulture); }
        }

        internal static string ServerUsageReportProcessInstances
        {
            get { return ResourceManager.GetString("ServerUsageReportProcessInstances", resourceCulture); }
        }

        internal static string ServerUsageReportSmartObjects
        {
            get { return ResourceManager.GetString("ServerUsageReportSmartObjects", resourceCulture); }
        }

        internal static string ServerUsageReportStyle
        {
            get { return ResourceManager.GetString("ServerUsageReportStyle", resourceCulture); }
        }

        internal static string ServerUsageReportViews
        {
            get { return ResourceManager.GetString("ServerUsageReportViews", resourceCulture); }
        }

        internal static string ServerUsageReportWorkflowDefinitions
        {
            get { return ResourceManager.GetString("ServerUsageReportWorkflowDefinitions", resourceCulture); }
        }

        internal static string Spacer
        {
            get { return ResourceManager.GetString("Spacer", resourceCulture); }
        }

        internal static string style
        {
            get { return ResourceManager.GetString("style", resourceCulture); }
        }

        internal static System.Drawing.Bitmap tick
        {
            get { return (System.Drawing.Bitmap)ResourceManager.GetObject("tick", resourceCulture); }
        }

        internal static string UserDetails
        {
            get { return ResourceManager.GetString("UserDetails", resourceCulture); }
        }

        internal static string UserMain
        {
            get { return ResourceManager.GetString("UserMain", resourceCulture); }
        }
    }
}
