using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.Data;

namespace SourceCode.Designer.Runtime
{
    /// <summary>
    /// Creates an token representing a favorites configuration
    /// </summary>
    public class FavoritesConfiguration : DbArrayValue
    {
        /// <summary>
        /// The actual underlying value of the array
        /// </summary>
        private readonly IEnumerable<Tuple<int, string>> _values;

        /// <summary>
        /// Override the Subtype
        /// </summary>
        protected override string SubType
        {
            // The name must match the table type defined in the database, since the table-valued
            // parameter is bound to it by this name.
            get { return "[Designer].[FavoriteConfigurationType]"; }
        }

        /// <summary>
        /// Creates a new instance of a <see cref="FavoritesConfiguration"/> 
        /// </summary>
        /// <param name="values">Step identifier and configuration pairs to be used to represent the TVP</param>
        /// <exception cref="ArgumentNullException"><paramref name="values"/> is <c>null</c></exception>
        public FavoritesConfiguration(IEnumerable<Tuple<int, string>> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            // The sequence is kept, not copied, so it is enumerated when the parameter is sent and
            // any later change to it shows up then.
            _values = values;
        }

        /// <summary>
        /// Gets an <see cref="IEnumerator{T}"/> used to iterate through the values in the array
        /// </summary>
        public override IEnumerator<object[]> GetEnumerator()
        {
            foreach (var tuple in _values)
            {
                // Each row must match the column order of the representative table: step
                // identifier first, then configuration.
                yield return new object[] {tuple.Item1, tuple.Item2};
            }
        }

        /// <summary>
        /// Supplies only the schema for the parameter; rows come from the enumerator, so the
        /// columns here must stay in step with it.
        /// </summary>
        protected override DataTable GetRepresentativeTable()
        {
            var data = new DataTable(SubType)
            {
                Columns =
                {
                    { "StepId", typeof (int) },
                    { "Config", typeof (string) }
                }
            };

            return data;
        }
    }
}
