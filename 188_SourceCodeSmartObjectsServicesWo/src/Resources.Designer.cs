namespace SourceCode.SmartObjects.Services.Workflow
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The strongly typed resource class of Resources.resx: one property per string the code reads.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("SourceCode.SmartObjects.Services.Workflow.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string exEmptyValue
        {
            get { return ResourceManager.GetString("exEmptyValue", Culture); }
        }

        internal static string exInvalidAttachmentId
        {
            get { return ResourceManager.GetString("exInvalidAttachmentId", Culture); }
        }

        internal static string exInvalidConnectionString
        {
            get { return ResourceManager.GetString("exInvalidConnectionString", Culture); }
        }

        internal static string exInvalidProcInstId
        {
            get { return ResourceManager.GetString("exInvalidProcInstId", Culture); }
        }

        internal static string exInvalidXml
        {
            get { return ResourceManager.GetString("exInvalidXml", Culture); }
        }

        internal static string exNoConnection
        {
            get { return ResourceManager.GetString("exNoConnection", Culture); }
        }

        internal static string svcDescription
        {
            get { return ResourceManager.GetString("svcDescription", Culture); }
        }

        internal static string svcDisplayName
        {
            get { return ResourceManager.GetString("svcDisplayName", Culture); }
        }

        internal static string svcName
        {
            get { return ResourceManager.GetString("svcName", Culture); }
        }
    }
}
