using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Resources
{
    /// <summary>
    /// The texts of the conversion API's Swagger description (App_GlobalResources/Conversion.resx).
    /// </summary>
    [GeneratedCode("Microsoft.VisualStudio.Web.Application.StronglyTypedResourceProxyBuilder", "14.0.0.0")]
    [DebuggerNonUserCode]
    internal class Conversion
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Conversion()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Resources.Conversion", Assembly.Load("App_GlobalResources"));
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

        internal static string HealthCheckSummary => ResourceManager.GetString("HealthCheckSummary", resourceCulture);
        internal static string HealthCheckDescription => ResourceManager.GetString("HealthCheckDescription", resourceCulture);
        internal static string UploadAndConvertSummary => ResourceManager.GetString("UploadAndConvertSummary", resourceCulture);
        internal static string UploadAndConvertDescription => ResourceManager.GetString("UploadAndConvertDescription", resourceCulture);
        internal static string UploadAndConvertFileParameter => ResourceManager.GetString("UploadAndConvertFileParameter", resourceCulture);
        internal static string UploadAndConvertSelectionParameter => ResourceManager.GetString("UploadAndConvertSelectionParameter", resourceCulture);
        internal static string UploadAndConvertContextParameter => ResourceManager.GetString("UploadAndConvertContextParameter", resourceCulture);
        internal static string UploadAndConvertHostParameter => ResourceManager.GetString("UploadAndConvertHostParameter", resourceCulture);
        internal static string UploadAndConvertCatIdParameter => ResourceManager.GetString("UploadAndConvertCatIdParameter", resourceCulture);
        internal static string UploadAndConvertPathParameter => ResourceManager.GetString("UploadAndConvertPathParameter", resourceCulture);
        internal static string UploadAndConvertActionParameter => ResourceManager.GetString("UploadAndConvertActionParameter", resourceCulture);
        internal static string BadRequestResponse => ResourceManager.GetString("BadRequestResponse", resourceCulture);
        internal static string InternalServerErrorResponse => ResourceManager.GetString("InternalServerErrorResponse", resourceCulture);
        internal static string UnsupportedMediaTypeResponse => ResourceManager.GetString("UnsupportedMediaTypeResponse", resourceCulture);
    }
}
