/*
 * Builds the SOAP client for FormsWebService.asmx under the application's root URL, for subclasses
 * to issue calls through.
 */
using System;
using System.ServiceModel;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms
{
    using General = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General;
    public class WebservicesBase
    {
        public WebservicesBase()
        {
            var ep = new EndpointAddress(MainApplication.MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx");
            // An https address selects Transport security; any other scheme, such as http, uses
            // None.
            var binding = General.GetWebServiceBinding(ep.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            SoapClient = new Service.FormsWebServiceSoapClient(binding, ep);
        }

        protected Service.FormsWebServiceSoapClient SoapClient { get; set; }
    }
}
