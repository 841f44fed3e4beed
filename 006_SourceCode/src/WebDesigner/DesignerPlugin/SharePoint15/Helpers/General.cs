using System.ServiceModel;
using System.Xml.Linq;
using FormsGeneral = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;

namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.Helpers
{
    /// <summary>
    /// The SharePoint15 plug-in's helpers: its default folio and manual-start settings; the rest is
    /// handed on to the forms plug-in's helpers.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// The folio expression that shows the list item's field (Title, or LinkFilename for a
        /// document library), read through the list SmartObject's method.
        /// </summary>
        public static XElement DefaultFolio(string smartObjectName, string smartObjectDisplayName, string methodName, string methodType, string fieldName, string fieldDisplayName)
        {
            XElement folio = FormsGeneral.DataBoundReferenceField(fieldName, "System.String", smartObjectName, smartObjectDisplayName, string.Empty, methodName, methodName, methodType);
            folio.Element("ExpressionField").SetElementValue("Text", fieldDisplayName);
            return folio;
        }

        /// <summary>
        /// The settings of a workflow that SharePoint starts by hand only: the manual-run event
        /// (1111) and the Manual start option.
        /// </summary>
        public static string ReturnSharePoint15ManualSettings()
        {
            return new XElement("SharePoint15Settings",
                new XElement("SharePointRemoteEventTypes", new XElement("SharePointRemoteEventType", "1111")),
                new XElement("StartOption", "Manual")).ToString();
        }

        public static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
        {
            return FormsGeneral.GetWebServiceBinding(securityMode);
        }

        public static string GetProcessFQN()
        {
            return FormsGeneral.GetProcessFQN();
        }

        public static bool IsActivityLive(XElement elSettings)
        {
            return FormsGeneral.IsActivityLive(elSettings);
        }

        public static string GetFormId(XElement expression)
        {
            return FormsGeneral.GetFormId(expression);
        }
    }
}
