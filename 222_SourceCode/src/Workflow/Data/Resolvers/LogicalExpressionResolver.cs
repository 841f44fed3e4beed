using System;
using System.Collections.Generic;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Represents a resolver which can resolve a logical expression
    /// </summary>
    public class LogicalExpressionResolver : RuntimeDataResolverBase, IResolvedSimpleProperties
    {
        /// <summary>
        /// Identifier for this resolver
        /// </summary>
        public static string OperatorExpressionResolverId = "5CF1BB77-E290-4a93-AE2F-301288EA96B5";
        Dictionary<string, IResolvedValue> _properties;

        /// <summary>
        /// The identifer for this resolver
        /// </summary>
        public override string Id
        {
            get { return OperatorExpressionResolverId; }
        }

        /// <summary>
        /// Resolves the value
        /// </summary>
        /// <param name="data">The Resolver Xml</param>
        /// <returns>The resolved value</returns>
        public override object OnGetValue(string data)
        {
            bool result = false;
            // Convert.ToBoolean turns null into false and parses strings such as "True"; any other
            // string throws FormatException.
            bool left = Convert.ToBoolean(Properties["Left"].Value);
            bool right = Convert.ToBoolean(Properties["Right"].Value);
            // The operator name is matched without regard to case; an unknown one gives false.
            switch (Properties["Operator"].Value.ToString().ToLowerInvariant())
            {
                case "and":
                    // Both operands are already evaluated above, so && does not short-circuit any
                    // work here.
                    result = left && right;
                    break;
                case "or":
                    result = left || right;
                    break;
                case "xor":
                    result = left ^ right;
                    break;
            }
            return result;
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
