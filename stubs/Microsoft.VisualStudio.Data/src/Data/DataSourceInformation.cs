// Stand-in for the data tools' DataSourceInformation: named facts about the data source, as the
// provider adds them.
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Data
{
    public class DataSourceInformation
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        protected void AddProperty(string propertyName, object value)
        {
            _properties[propertyName] = value;
        }

        public virtual bool Contains(string propertyName)
        {
            return _properties.ContainsKey(propertyName);
        }

        public virtual object this[string propertyName]
        {
            get { return Contains(propertyName) ? RetrieveValue(propertyName) : null; }
        }

        protected virtual object RetrieveValue(string propertyName)
        {
            object value;
            _properties.TryGetValue(propertyName, out value);
            return value;
        }
    }
}
