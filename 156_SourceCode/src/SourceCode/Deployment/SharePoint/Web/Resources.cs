using System.Globalization;
using System.Resources;

namespace SourceCode.Deployment.SharePoint.Web
{
    /// <summary>
    /// The item type and status labels the package resolve handler gives the fields and lists it
    /// returns (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("SourceCode.Deployment.SharePoint.Web.Resources", typeof(Resources).Assembly);

        internal static string FieldType => resourceManager.GetString("FieldType", CultureInfo.CurrentUICulture);

        internal static string ListType => resourceManager.GetString("ListType", CultureInfo.CurrentUICulture);

        internal static string MissingRef => resourceManager.GetString("MissingRef", CultureInfo.CurrentUICulture);
    }
}
