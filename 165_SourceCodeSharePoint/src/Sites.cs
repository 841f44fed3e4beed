/*
 * Reads and deactivates features of one SharePoint site collection, taken from the current request
 * context, a given SPSite or a K2SPContext. Workflow integration features are recognised by a
 * K2Feature property in their XML definition whose Value attribute is WorkflowIntegration.
 * DeactivateAllWorkflowIntegrationFeatures finds these and removes each one through
 * DeactivateFeature, which logs failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.Utilities;
using System.Reflection;

namespace SourceCode.SharePoint
{ 
    public class Sites
    {
        #region Private Fields

        private SPSite _spSite;
        private Logger _logger = new Logger();

        #endregion

        #region Constructors

        /// <summary>
        /// Only usable inside a SharePoint request, where SPContext.Current exists.
        /// </summary>
        public Sites()
        {
            this._spSite = SPContext.Current.Site;
        }

        public Sites(SPSite site)
        {
            this._spSite = site;
        }

        public Sites(K2SPContext context)
        {
            this._spSite = context.Site;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Looks only among features activated on this site collection, not among the farm's
        /// installed definitions.
        /// </summary>
        public SPFeatureDefinition GetFeatureDefintion(Guid featureId)
        {
            return this._spSite.Features[featureId].Definition;
        }

        /// <summary>
        /// Errors while reading a definition's XML are swallowed so the scan continues with the
        /// next feature.
        /// </summary>
        public SPFeatureDefinition[] GetK2WorkflowIntegrationFeatures()
        {
            List<SPFeatureDefinition> k2Features = new List<SPFeatureDefinition>();
            XmlNode node = null;

            foreach (SPFeature currentFeature in this._spSite.Features)
            {
                SPFeatureDefinition featureDefinition = currentFeature.Definition;

                if (featureDefinition != null)
                {
                    try
                    {
                        node = XMLUtil.GetPropertyNode(featureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture), "K2Feature");
                    }
                    catch 
                    {
                    }

                    // Matches the Value attribute exactly, including case.
                    if (node != null && node.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        k2Features.Add(featureDefinition);
                    }
                }
            }

            return k2Features.ToArray();
        }

        /// <summary>
        /// Ids are collected first and removed afterwards, because removing features while
        /// enumerating _spSite.Features would change the collection being iterated. Unlike the
        /// method above, an error while reading the XML is not caught here.
        /// </summary>
        public void DeactivateAllWorkflowIntegrationFeatures()
        {
            XmlNode node = null;
            List<Guid> featureIds = new List<Guid>();

            foreach (SPFeature currentFeature in this._spSite.Features)
            {
                SPFeatureDefinition featureDefinition = currentFeature.Definition;

                if (featureDefinition != null)
                {
                    node = XMLUtil.GetPropertyNode(featureDefinition.GetXmlDefinition(System.Threading.Thread.CurrentThread.CurrentCulture), "K2Feature");

                    if (node != null && node.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        featureIds.Add(featureDefinition.Id);
                    }
                }
            }

            foreach (Guid featureId in featureIds)
            {
                this.DeactivateFeature(featureId);
            }
        }

        public void DeactivateFeature(Guid featureId)
        {
            try
            {
                // Removal is forced. Any exception is logged under this class and method name and
                // then swallowed, so a caller looping over ids carries on with the next one.
                this._spSite.Features.Remove(featureId, true);
            }
            catch (Exception sharePointException)
            {
                this._logger.LogError(LogSourceTypes.K2SharePoint, Assembly.GetExecutingAssembly().FullName, "SourceCode.SharePoint.Sites", "DeactivateFeature()", sharePointException);
            }
        }

        #endregion
    }
}
