namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Text;

    using SourceCode.SharePoint15.Client.Objects;

    /// <summary>
    /// Extension methods for an ienumerable of <see cref="SourceCode.SharePoint15.Client.Objects.QueryField"/>.
    /// </summary>
    public static class EnumerableOfQueryFieldExtensions
    {
        /// <summary>
        /// Gets the serialized form of an enumerable of <see cref="SourceCode.SharePoint15.Client.Objects.QueryField"/> as a string.
        /// </summary>
        /// <param name="queryFields">The query fields.</param>
        /// <returns>The string form of the query fields.</returns>
        public static string GetQueryFieldsPropertiesAsString(this IList<QueryField> queryFields)
        {
            // A null list is rejected up front; null entries inside the list are not checked and
            // would throw on member access.
            if (queryFields == null)
            {
                throw new ArgumentNullException("queryFields");
            }

            // Pairs are appended with no separator, so two fields A=1 and B=2 yield "A = 1B = 2";
            // an empty list yields an empty string.
            StringBuilder queryFieldProperty = new StringBuilder();
            foreach (var queryField in queryFields)
            {
                // string.Format without a culture uses the current culture for non-string property
                // values.
                queryFieldProperty.Append(string.Format("{0} = {1}", queryField.PropertyName, queryField.PropertyValue));
            }

            return queryFieldProperty.ToString();
        }
    }
}
