using SourceCode.SharePoint.Administration;

namespace SourceCode.Install.Common.SPAdministration
{
    /// <summary>
    /// The installer's clean-up of the product's SharePoint features, event receivers and deployed
    /// workflow integration over every site collection of the local farm's content service.
    /// </summary>
    public static class K2FeatureManagement
    {
        public static void DeactivateAllK2FeaturesOnAllSiteCollections()
        {
            new ContentService().DeactivateAllK2FeaturesOnAllSiteCollections();
        }

        public static void DeactivateAllDeployedWorkflowIntegrationFeatures()
        {
            new ContentService().DeactivateAllDeployedWorkflowIntegrationFeatures();
        }

        public static void RemoveAllEventReceivers()
        {
            new ContentService().RemoveAllEventReceivers();
        }
    }
}
