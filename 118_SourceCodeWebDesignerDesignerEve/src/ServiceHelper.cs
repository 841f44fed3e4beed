/*
 * Builds a SOAP client for a given service URL and attaches a custom header behavior that carries
 * a connection string. The binding uses transport security when the URL starts with https and no
 * security otherwise. The connection string is read once from the application's input XML and
 * cached in a static field for later calls.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using static Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath
{
    internal class ServiceHelper
    {
        /// <summary>
        /// Stays empty until the first client is built and is then reused by every later call, so
        /// later changes to the input data are ignored.
        /// </summary>
        private static string smoConnectionString = string.Empty;

        public static SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient GetSilverlightServiceSoapClient(string silverlightServiceUrl)
        {
            var serviceAddress = new EndpointAddress(silverlightServiceUrl);
            var soapClient = new SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service.SilverlightServiceSoapClient(GetDefaultBinding
                (serviceAddress.Uri.AbsoluteUri.ToLower().StartsWith("https")
                     ? BasicHttpSecurityMode.Transport
                     : BasicHttpSecurityMode.None), serviceAddress);

            if (string.IsNullOrEmpty(smoConnectionString))
            {
                // Finds the one child named Name whose value is SmartObjectServer and reads its
                // sibling Value; Single throws if none or several match.
                smoConnectionString = XDocument.Parse(MainApplicationControl.InputData).Root.Elements("Property").Elements()
                    .Single(tmp => tmp.Name == "Name" && tmp.Value == "SmartObjectServer").Parent.Element("Value").Value;
            }

            soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));

            return soapClient;
        }

        private static BasicHttpBinding GetDefaultBinding(BasicHttpSecurityMode securityMode)
        {
            var binding = new BasicHttpBinding(securityMode)
            {
                MaxBufferSize = Int32.MaxValue,
                MaxReceivedMessageSize = Int32.MaxValue
            };

            binding.CloseTimeout = new TimeSpan(0, 59, 0);
            binding.OpenTimeout = new TimeSpan(0, 53, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
            binding.SendTimeout = new TimeSpan(0, 21, 0);
            return binding;
        }
        
    }
}
