// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The feature definitions installed in the farm.
    /// </summary>
    public class SPFeatureDefinitionCollection : IEnumerable
    {
        readonly List<SPFeatureDefinition> _definitions = new List<SPFeatureDefinition>();

        internal SPFeatureDefinitionCollection()
        {
        }

        public SPFeatureDefinition this[Guid featureId]
        {
            get { return _definitions.Find(d => d.Id == featureId); }
        }

        public SPFeatureDefinition this[string name]
        {
            get { return _definitions.Find(d => string.Equals(d.DisplayName, name, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Uninstalls the definition; force removes it even where its receivers would object.
        /// </summary>
        public void Remove(Guid featureId, bool force)
        {
            _definitions.RemoveAll(d => d.Id == featureId);
        }

        public IEnumerator GetEnumerator()
        {
            return _definitions.GetEnumerator();
        }
    }
}
