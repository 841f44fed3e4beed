using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.NotificationService
{
    /// <summary>
    /// Root of the notification settings of a deployment package, read back from the XML the
    /// designer writes.
    /// </summary>
    public class ServiceItem
    {
        private NotificationCollection _notifications;

        public NotificationCollection Notifications
        {
            get
            {
                if (_notifications == null) { Notifications = new NotificationCollection(); }
                return _notifications;
            }
            set { _notifications = value; }
        }

        /// <summary>
        /// Parses the text and deserializes a new ServiceItem from it; malformed XML throws.
        /// </summary>
        public static ServiceItem LoadFromXmlString(string xmlstring)
        {
            XmlDocument xdoc = SourceCode.Workflow.Common.XmlHelper.CreateXmlDocument(xmlstring, false, null);

            using (MemoryStream outStream = new MemoryStream())
            {
                xdoc.Save(outStream);
                outStream.Position = 0;
                return (ServiceItem)new XmlSerializer(typeof(ServiceItem)).Deserialize(outStream);
            }
        }
    }
}
