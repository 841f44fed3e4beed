using System;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;

namespace SourceCode.SharePoint
{
    public class Sites
    {
        /// <summary>
        /// Holds the site collection all feature lookups and deactivations run against. Every
        /// constructor sets it and nothing here reassigns it later.
        /// </summary>
        private SPSite _spSite = null;
        #region Sites

        #region Sites()
        private Utilities.Logger _logger = new Utilities.Logger();
        /// <summary>
        /// Constructor for the Sites class. This will set the SPSite to the Current application context.
        /// </summary>
        public Sites()
        {
            // Requires an HTTP request context. SPContext.Current is null outside one, so this
            // line throws a NullReferenceException there.
            _spSite = Microsoft.SharePoint.SPContext.Current.Site;
        }
        #endregion

        #region Sites(SPSite site)
        /// <summary>
        /// Constructor for the Sites class. Sets the SPSite to the specified argument.
        /// </summary>
        /// <param name="site"></param>
        public Sites(SPSite site)
        {
            _spSite = site;
        }
        #endregion

        #region Sites(K2SPContext context)
        /// <summary>
        /// Constructor for the Sites class. Sets the SPSite based on the context given in the argument.
        /// </summary>
        /// <param name="context"></param>
        public Sites(K2SPContext context)
        {
          // Takes the site from the supplied context. A null context throws here.
          _spSite = context.Site;
        }
        #endregion

        #region GetFeatureDefintion(Guid featureId)
        /// <summary>
        /// Gets a SPFeatureDefinition of the specified feature id.
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns></returns>
        public Microsoft.SharePoint.Administration.SPFeatureDefinition GetFeatureDefintion(Guid featureId)
        {
            // Only features activated in this site collection are in the collection. For a feature
            // that is not active, the indexer gives null and reading Definition throws.
            return _spSite.Features[featureId].Definition;
        }
        #endregion

        #region  GetK2WorkflowIntegrationFeatures()
        /// <summary>
        /// Gets all the K2 Workflow Integration Feature Definitions in the current site collection
        /// </summary>
        /// <returns></returns>
        public Microsoft.SharePoint.Administration.SPFeatureDefinition[] GetK2WorkflowIntegrationFeatures()
        {
            // Collects definitions whose "K2Feature" property has the Value "WorkflowIntegration".
            // An empty array means no active feature matched.
            List<Microsoft.SharePoint.Administration.SPFeatureDefinition> _definitions = new List<Microsoft.SharePoint.Administration.SPFeatureDefinition>();
            XmlNode node = null;

            foreach (SPFeature spFeature in _spSite.Features)
            {
                Microsoft.SharePoint.Administration.SPFeatureDefinition _def = spFeature.Definition;
                // An activated feature can lack an installed definition, for example after its
                // files are removed from the farm. Such features are skipped.
                if (_def == null)
                    continue;

                XmlNode _defNode;
                try
                {
                     // The definition XML is read in the current thread's culture, so localized
                     // definition files are used where present.
                     _defNode = _def.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture);
                     node = Utilities.XMLUtil.GetPropertyNode(_defNode, "K2Feature");
                }
                catch 
                {
                }

                if (node != null)
                {
                    // The match is exact and case-sensitive. A property node with no Value
                    // attribute throws a NullReferenceException here.
                    if (node.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        _definitions.Add(_def);
                    }
                }
            }
            return _definitions.ToArray();
        }
        #endregion

        #region  DeactivateAllWorkflowIntegrationFeatures()
        /// <summary>
        /// Deactivates all K2 workflow integration features
        /// </summary>
        public void DeactivateAllWorkflowIntegrationFeatures()
        {
            XmlNode workflowIntegrationNode = null;
            List<Guid> featureIds = new List<Guid>();

            // Uses the same matching rule as GetK2WorkflowIntegrationFeatures, but read errors are
            // not caught, so one bad definition stops the whole run.
            foreach (SPFeature spFeature in _spSite.Features)
            {
                Microsoft.SharePoint.Administration.SPFeatureDefinition featureDefinition = spFeature.Definition;
                if (featureDefinition == null)
                    continue;

                XmlNode defNode = featureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture);
                workflowIntegrationNode = Utilities.XMLUtil.GetPropertyNode(defNode, "K2Feature");

                if (workflowIntegrationNode != null)
                {
                    if (workflowIntegrationNode.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        featureIds.Add(featureDefinition.Id);
                    }
                }
            }

            // Removal goes through DeactivateFeature, so a failure on one feature is
            // logged rather than thrown.
            foreach (Guid featureId in featureIds)
            {
                this.DeactivateFeature(featureId);
            }
        }
        #endregion

        #region DeactivateFeature(Guid featureId)
        /// <summary>
        /// Deactivates a specific feature
        /// </summary>
        /// <param name="featureId"></param>
        public void DeactivateFeature(Guid featureId)
        {
            try
            {
                // The force flag is true, so deactivation goes ahead even when the feature's
                // receivers or state would otherwise block it.
                _spSite.Features.Remove(featureId, true);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed. Callers get no signal that the feature is
                // still active.
                _logger.LogError(Utilities.LogSourceTypes.K2SharePoint, System.Reflection.Assembly.GetExecutingAssembly().FullName, "SourceCode.SharePoint.Sites", "DeactivateFeature()", ex);
            }
        }
        #endregion

        #endregion
    }
}
