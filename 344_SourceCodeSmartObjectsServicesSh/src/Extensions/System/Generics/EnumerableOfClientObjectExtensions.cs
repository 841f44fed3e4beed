/*
 * Casts CSOM client-object sequences to concrete types and builds an empty two-column result table
 * for lookup results.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics
{
    public static class EnumerableOfClientObjectExtensions
    {
        public static IEnumerable<List> ConvertToSPListCollection(this IEnumerable<ClientObject> clientObjects)
        {
            // ToList forces the cast at once, so a wrong element type throws InvalidCastException
            // here rather than later during enumeration. The same holds for the three casts below.
            return clientObjects.Cast<List>().ToList();
        }

        public static IEnumerable<ContentType> ConvertToSPContentTypeCollection(this IEnumerable<ClientObject> clientObjects)
        {
            return clientObjects.Cast<ContentType>().ToList();
        }

        public static IEnumerable<Field> ConvertToSPFieldCollection(this IEnumerable<ClientObject> clientObjects)
        {
            return clientObjects.Cast<Field>().ToList();
        }

        public static IEnumerable<Web> ConvertToSPWebCollection(this IEnumerable<ClientObject> clientObjects)
        {
            return clientObjects.Cast<Web>().ToList();
        }

        /// <summary>
        /// Initializes a new data table to be used for returns from the methods.
        /// </summary>
        /// <param name="listItems">The list items.</param>
        /// <param name="lookupDisplayColumnName">Display name of the lookup column.</param>
        /// <returns>An empty data with the correct columns</returns>
        public static DataTable InstantiateNewResultTableForReturnProperties(this IList<ListItem> listItems, string lookupDisplayColumnName)
        {
            DataTable dataReturnTable = new DataTable("ResultTable");
            {
                // The invariant locale keeps the table's string comparison, sorting and filtering
                // independent of the server culture.
                dataReturnTable.Locale = CultureInfo.InvariantCulture;

                dataReturnTable.Columns.Add("ID");
                // Both columns are string-typed. If lookupDisplayColumnName is "ID", Add throws
                // DuplicateNameException.
                dataReturnTable.Columns.Add(lookupDisplayColumnName);
                return dataReturnTable;
            }
        }
    }
}
