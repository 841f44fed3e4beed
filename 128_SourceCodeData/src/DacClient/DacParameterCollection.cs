namespace SourceCode.Data.DacClient
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;

    /// <summary>
    /// The parameters of a <see cref="DacCommand"/>, also filled on their own and then added to a
    /// command.
    /// </summary>
    public sealed class DacParameterCollection : List<DacParameter>, IDisposable
    {
        public DacParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new DacParameter(parameterName, value);
            this.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// The name/value pairs a <see cref="Dac"/> takes. Its data access provider puts the '@'
        /// before each name itself, so a given one is dropped here.
        /// </summary>
        internal IEnumerable<object> ToValues()
        {
            var values = new List<object>(this.Count * 2);
            foreach (var parameter in this)
            {
                values.Add(parameter.ParameterName.TrimStart('@'));
                values.Add(parameter.Value);
            }
            return values;
        }

        public SqlParameter[] ToSqlParameterCollection()
        {
            return this.Select(p => new SqlParameter(p.ParameterName, p.Value ?? DBNull.Value)).ToArray();
        }

        public void Dispose()
        {
            this.Clear();
        }
    }
}
