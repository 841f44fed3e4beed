/*
 * Exposes the PDF converter as a SmartObject service. GetConfigSection registers three settings
 * with their defaults, and DescribeSchema publishes a service object built from K2PdfConverter.
 * Execute builds a converter from those settings and passes it the inputs of the one method
 * called. Failures in DescribeSchema and Execute are caught and recorded as an error message with
 * IsSuccessful false, instead of being thrown.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    /// <summary>
    /// The PDF converter service: describes the PDFConverter service object and runs its methods on
    /// a converter set up from the service instance's settings.
    /// </summary>
    public class PdfConverterService : ServiceAssemblyBase
    {
        internal const string SmartObjectServerConnectionString = "SmartObjectServerConnectionString";
        internal const string UseWebkit = "UseWebkit";
        internal const string SerializeResources = "SerializeResources";

        public override string GetConfigSection()
        {
            // The connection string defaults to an integrated login on the local host. The other
            // two settings default to "true" and "false", the same values Execute falls back to
            // when a setting is missing.
            Service.ServiceConfiguration.Add(SmartObjectServerConnectionString, true, "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=localhost;Port=5555", true);
            Service.ServiceConfiguration.Add(UseWebkit, true, "true");
            Service.ServiceConfiguration.Add(SerializeResources, true, "false");
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            try
            {
                Service.ServiceObjects.Create(new ServiceObject(typeof(K2PdfConverter)));
                Service.Name = Properties.Resources.ServiceName;
                Service.MetaData.DisplayName = Properties.Resources.ServiceDisplayName;
                Service.MetaData.Description = Properties.Resources.ServiceDescription;
                ServicePackage.IsSuccessful = true;
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
            // base.DescribeSchema runs even after a failure, so the package still returns with the
            // error message.
            return base.DescribeSchema();
        }

        /// <summary>
        /// Runs the first method of the first service object with the properties that carry a
        /// value as its inputs. The converter reports its own failures in the service package.
        /// </summary>
        public override void Execute()
        {
            // Only the first service object is run. It is read before the try, so a failure here
            // leaves Execute instead of becoming a message.
            ServiceObject serviceObject = Service.ServiceObjects[0];
            try
            {
                var converter = new K2PdfConverter
                {
                    ServicePackage = ServicePackage,
                    ServiceConfiguration = Service.ServiceConfiguration,
                    SmoConnectionString = Convert.ToString(Service.ServiceConfiguration[SmartObjectServerConnectionString]),
                    UseWebkit = Convert.ToBoolean(Service.ServiceConfiguration[UseWebkit] ?? "true"),
                    SerializeResources = Convert.ToBoolean(Service.ServiceConfiguration[SerializeResources] ?? "false")
                };
                // Only properties that hold a value go to the converter, so an unset property is
                // absent from inputs rather than passed as null.
                Property[] inputs = serviceObject.Properties.Where(p => p.Value != null).ToArray();
                // Success is set before the dispatch, so it stands unless the converter or the
                // catch below sets it to false.
                ServicePackage.IsSuccessful = true;

                // Only the first method is dispatched, and its name chooses the converter call; an
                // unknown name throws NotSupportedException, which is recorded as an error.
                string method = serviceObject.Methods[0].Name;
                switch (method)
                {
                    case "CreatePDFUrlOrHTML":
                        converter.CreatePDFUrlOrHTML(inputs, serviceObject);
                        break;
                    case "CreatePDFFromHTML":
                        converter.CreatePDFFromHTML(inputs, serviceObject);
                        break;
                    case "CreatePDFFromURL":
                        converter.CreatePDFFromURL(inputs, serviceObject);
                        break;
                    case "GetPDFFromHTML":
                        converter.GetPDFFromHTML(inputs, serviceObject);
                        break;
                    default:
                        throw new NotSupportedException(string.Format("The service object {0} has no method {1}.", serviceObject.Name, method));
                }
            }
            catch (Exception ex)
            {
                ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error);
                ServicePackage.IsSuccessful = false;
            }
        }

        /// <summary>
        /// Left empty, so the service has no extension step.
        /// </summary>
        public override void Extend()
        {
        }
    }
}
