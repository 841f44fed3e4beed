// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The features activated on a site collection.
    /// </summary>
    public class SPFeatureCollection : IEnumerable
    {
        readonly object _parent;
        readonly List<SPFeature> _features = new List<SPFeature>();

        internal SPFeatureCollection(object parent)
        {
            _parent = parent;
        }

        public int Count
        {
            get { return _features.Count; }
        }

        public SPFeature this[Guid featureId]
        {
            get { return _features.Find(f => f.Definition.Id == featureId); }
        }

        /// <summary>
        /// Activates the installed feature on the parent and runs its receiver.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature != null && !force)
                throw new SPException("Feature with Id '" + featureId + "' is already activated at scope '" + feature.Definition.Scope + "'.");
            SPFeatureDefinition definition = SPFeatureDefinition.Find(featureId);
            if (definition == null)
                throw new SPException("Feature '" + featureId + "' is not installed in this farm, and cannot be added to this scope.");
            if (feature == null)
            {
                feature = new SPFeature(definition, _parent);
                _features.Add(feature);
            }
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
                receiver.FeatureActivated(new SPFeatureReceiverProperties(feature));
            return feature;
        }

        public SPFeature Add(Guid featureId)
        {
            return Add(featureId, false);
        }

        /// <summary>
        /// Runs the feature's receiver, then deactivates it.
        /// </summary>
        public void Remove(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
                throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
            SPFeatureReceiver receiver = feature.Definition.CreateReceiver();
            try
            {
                if (receiver != null)
                    receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
            }
            catch
            {
                if (!force)
                    throw;
            }
            _features.Remove(feature);
        }

        public void Remove(Guid featureId)
        {
            Remove(featureId, false);
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPFeature>(_features).GetEnumerator();
        }
    }
}
