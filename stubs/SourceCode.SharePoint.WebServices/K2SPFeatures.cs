// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPFeatures.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPFeaturesSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPFeatures : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "AddWorkflowFeature", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public System.Guid AddWorkflowFeature(bool isDefaultForms, string featureName, string description, K2SPStartForms startForms, K2SPTaskForm[] taskForms, K2SPModificationForm[] modForms)
        {
            return (System.Guid)this.Invoke("AddWorkflowFeature", new object[] { isDefaultForms, featureName, description, startForms, taskForms, modForms })[0];
        }
    }
}
