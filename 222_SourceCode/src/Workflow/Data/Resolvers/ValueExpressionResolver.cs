using System.Collections.Generic;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Represents a resolver which can resolve a value expression
    /// </summary>
    public class ValueExpressionResolver : RuntimeDataResolverBase, IResolvedSimpleProperties
    {
        private static string _valueExpressionResolverId = "D87ECDFB-8A1C-4482-B292-8C19C8CAFF29";
        private Dictionary<string, IResolvedValue> _properties;

        /// <summary>
        /// The identifer for this resolver
        /// </summary>
        public override string Id
        {
            get { return _valueExpressionResolverId; }
        }

        /// <summary>
        /// Resolves the value
        /// </summary>
        /// <param name="data">The Resolver Xml</param>
        /// <returns>The resolved value</returns>
        public override object OnGetValue(string data)
        {
            // Returns the stored value unchanged; the data xml is ignored.
            return Properties["Value"].Value;
        }

        /// <summary>
        /// Returns a dictionary of SimpleProperty objects
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, IResolvedValue> Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new Dictionary<string, IResolvedValue>();
                }
                return _properties;
            }
        }
    }
}
