// Stand-in: the parameters of an Oracle command.
namespace Oracle.DataAccess.Client
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Offers no indexer by parameter name, which the provider's collection has.
    /// </summary>
    public sealed class OracleParameterCollection : List<OracleParameter>
    {
        public OracleParameter Add(string parameterName, object value)
        {
            var parameter = new OracleParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }

        public bool Contains(string parameterName) => this.Any(p => p.ParameterName == parameterName);
    }
}
