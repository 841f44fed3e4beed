using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SourceCode.SharePoint.Utilities;
using System.Xml;
using System.Threading;
using System.Data;

namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// User for programming the workflow integration features installed in SharePoint.
    /// </summary>
    public class WorkflowIntegration : IDisposable
    {
        /// <summary>
        /// Default constructor used since the SourceCode.SharePoint.K2SPContext object is required.
        /// </summary>
        /// <param name="context"><see cref="SourceCode.SharePoint.K2SPContext"/></param>
        public WorkflowIntegration(K2SPContext context)
        {
            // The context is owned by this instance: Dispose disposes it.
            _context = context;
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~WorkflowIntegration()
        {
        }

        /// <summary>
        /// Internal context object of the SourceCode.SharePoint.K2SPContext
        /// </summary>
        internal K2SPContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Gets or sets the site URL.
        /// </summary>
        /// <value>The site URL.</value>
        public string SiteURL
        {
            get
            {
                // The site URL comes from the context only while no URL has been set; an
                // explicitly set value wins.
                if(string.IsNullOrEmpty(_siteURL) && _context != null)
                {
                    _siteURL = _context.Site.Url;
                }

                return _siteURL;
            }
            set 
            { 
                _siteURL = value; 
            }
        }
		
        /// <summary>
        /// Gets or sets the k2 feature definitions.
        /// </summary>
        /// <value>The k2 feature definitions.</value>
        public SPFeatureDefinition[] K2FeatureDefinitions
        {
            get { return _k2FeatureDefinitions; }
            set { _k2FeatureDefinitions = value; }
        }

        /// <summary>
        /// Gets all the k2 workflow integration features.
        /// </summary>
        /// <returns>An array of <see cref="Microsoft.SharePoint.Administration.SPFeatureDefinition"/> objected which have the K2Feature.Value node or root element defined for each field.</returns>
        public SPFeatureDefinition[] GetAllK2Features()
        {
            List<SPFeatureDefinition> featureDefs = new List<SPFeatureDefinition>();
            // Farm context checks every installed definition. Otherwise only features activated on
            // the site are checked, and orphaned features with no definition are skipped.
            if(this._context.IsFarmContext == true)
            {
                // This is for the farm features
                foreach(SPFeatureDefinition featureDef in _context.Farm.FeatureDefinitions)
                {
                    if(XMLUtil.GetPropertyNode(featureDef.GetXmlDefinition(Thread.CurrentThread.CurrentCulture), "K2Feature") != null)
                    {
                        featureDefs.Add(featureDef);
                    }
                }
            }
            else
            {
                foreach (SPFeature feature in _context.Site.Features)
                {
                    SPFeatureDefinition featureDef = feature.Definition;
                    if (featureDef != null && XMLUtil.GetPropertyNode(featureDef.GetXmlDefinition(Thread.CurrentThread.CurrentCulture), "K2Feature") != null)
                    {
                        featureDefs.Add(featureDef);
                    }
                }
            }

            return featureDefs.ToArray();
        }

        /// <summary>
        /// Gets all the k2 workflow integration features at the farm context.
        /// </summary>
        /// <returns>An array of <see cref="Microsoft.SharePoint.Administration.SPFeatureDefinition"/> objected which have the K2Feature.Value="WorkflowIntegration" node or root element defined for each field.</returns>
        public SPFeatureDefinition[] GetK2WorkflowIntegrationFarmFeatures()
        {
            List<SPFeatureDefinition> featureDefs = new List<SPFeatureDefinition>();
            XmlNode propertyNode = null;
            // This is for the farm features
            foreach (SPFeatureDefinition featureDef in _context.Farm.FeatureDefinitions)
            {
                propertyNode = null;
                // A definition whose XML cannot be read is skipped instead of stopping the scan.
                try
                {
                    propertyNode = XMLUtil.GetPropertyNode(featureDef.GetXmlDefinition(Thread.CurrentThread.CurrentCulture), "K2Feature");
                }
                catch
                {
                }

                // The K2Feature node must carry a Value attribute; without one, indexing it gives
                // null and this line throws.
                if (propertyNode != null && propertyNode.Attributes["Value"].InnerText == "WorkflowIntegration")
                {
                    featureDefs.Add(featureDef);
                }
            }

            return featureDefs.ToArray();
        }
		
        /// <summary>
        /// Gets all the k2 workflow integration site features.
        /// </summary>
        /// <returns>An array of <see cref="Microsoft.SharePoint.Administration.SPFeatureDefinition"/> objected which have the K2Feature.Value="WorkflowIntegration" node or root element defined for each field.</returns>
        public SPFeatureDefinition[] GetK2WorkflowIntegrationSiteFeatures()
        {
            List<SPFeatureDefinition> featureDefs = new List<SPFeatureDefinition>();
            XmlNode propertyNode = null;
            foreach (SPFeature feature in _context.Site.Features)
            {
                SPFeatureDefinition featureDef = feature.Definition;
                if(featureDef != null)
                {
                    propertyNode = XMLUtil.GetPropertyNode(featureDef.GetXmlDefinition(Thread.CurrentThread.CurrentCulture), "K2Feature");
                    if (propertyNode != null && propertyNode.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        featureDefs.Add(featureDef);
                    }
                }
            }

            return featureDefs.ToArray();
        }

        /// <summary>
        /// Deactivates all the k2 workflow integration features in the specified site.
        /// </summary>
        /// <param name="siteURL">The URL of the site.</param>
        public void DeactivateWorkflowIntegrationFeatures(string siteURL)
        {
            string[] tempArr = siteURL.Replace("http://", "").Replace("https://", "").Split('/');
            using (SPSite tempSite = new SPSite(siteURL))
            using (SPWeb tempWeb = tempSite.OpenWeb(siteURL.Replace("http://", "").Replace("https://", "").Replace(tempArr.GetValue(0).ToString(), "")))
            {
            XmlNode propertyNode = null;
            List<Guid> featureIds = new List<Guid>();
            // Features are collected first and removed after the loop, as removing them while the
            // collection is enumerated would throw.
            foreach (SPFeature feature in tempWeb.Site.Features)
            {
                SPFeatureDefinition featureDef = feature.Definition;
                if (featureDef != null)
                {
                    propertyNode = XMLUtil.GetPropertyNode(featureDef.GetXmlDefinition(Thread.CurrentThread.CurrentCulture), "K2Feature");
                    if (propertyNode != null && propertyNode.Attributes["Value"].InnerText == "WorkflowIntegration")
                    {
                        featureIds.Add(featureDef.Id);
                    }
                }
            }

            foreach (Guid featureId in featureIds)
            {
                tempWeb.Site.Features.Remove(featureId);
            }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance of the WorkflowIntegration class.
        /// </summary>
        public void Dispose()
        {
            // Disposes the shared context, so the caller must not use it afterwards.
            _context.Dispose();
        }

        #endregion

        private SPFeatureDefinitionCollection _spFeatureDefintions;
        private K2SPContext _context;
        private string _siteURL;
        private SPFeatureDefinition[] _k2FeatureDefinitions;
    }
}
