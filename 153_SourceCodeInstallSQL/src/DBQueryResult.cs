/// <summary>
///  Contains the result field
/// </summary>
namespace SourceCode.Install.SQL
{
    using System;
    using System.Data.SqlClient;

    /// <summary>
    /// One column of a result row; database NULL arrives as an empty string via ToString.
    /// </summary>
    public class DBQueryResult
    {
        /// <summary>
        /// The name
        /// </summary>
        public readonly String Name;

        /// <summary>
        /// The value
        /// </summary>
        public readonly String Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="DBQueryResult" /> class.
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <param name="fieldValue">The field value.</param>
        public DBQueryResult(string fieldName, string fieldValue)
        {
            Name = fieldName;
            Value = fieldValue;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return Name + " : " + Value;
        }
    }
}
