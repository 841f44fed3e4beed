/*
 * Serves metadata collections for schema requests from an XML document embedded in the assembly.
 * GetSchema loads that whole document into a new DataSet on every call and finds the single
 * MetaDataCollections row whose CollectionName matches. It then checks that the caller passed no
 * more restrictions than that row allows, and returns a copy of the table the row names. An
 * unknown name, too many restrictions, or any population mechanism other than "DataTable" ends in
 * a NotSupportedException.
 */
namespace SourceCode.Data.Schema {
    using System;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    
    
    internal sealed class SOSchemaFactory {
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private const string _resourceName = "SourceCode.Data.Schema.MetaDataCollections.xml";
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private SOSchemaFactory() {
        }
        
        public static DataTable GetSchema(String collectionName, String[] restrictions) {
            // First find the collection to retrieve
            String filter = String.Format(CultureInfo.CurrentCulture, "CollectionName = '{0}'", collectionName);
            // The resource is read again on every call; nothing is cached between calls.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(_resourceName);
            DataSet metaData = new DataSet("MetaData");
            // An invariant locale keeps parsing and the Select filter below from depending on the
            // machine's culture.
            metaData.Locale = CultureInfo.InvariantCulture;
            metaData.ReadXml(stream);
            DataRow[] rows = metaData.Tables[DbMetaDataCollectionNames.MetaDataCollections].Select(filter);
            // Zero matches (an unknown collection name) and several matches are both refused the
            // same way.
            if (rows.Length != 1) {
                throw new NotSupportedException();
            }

            // Make sure the number of restrictions is the same or less than expected
            if ((restrictions != null) && (restrictions.Length > ((int)(rows[0]["NumberOfRestrictions"])))) {
                // Only the count is checked; the restriction values themselves are not applied to
                // the returned table, and null passes.
                throw new NotSupportedException();
            }

            // Ok, we know what to look for, now populate what we know...
            DataTable dataTable = null;
            switch (rows[0]["PopulationMechanism"].ToString()) {
                case "PrepareCollection":
                    throw new NotSupportedException();
                case "DataTable" :
                    // Copy gives the caller a table that is not owned by the metaData DataSet.
                    dataTable = metaData.Tables[rows[0]["PopulationString"].ToString()].Copy();
                    break;
                case "SQLCommand" :
                    // SQL commands are no longer supported
                    throw new NotSupportedException();
                default :
                    throw new NotSupportedException();
            }
            return dataTable;
        }
    }
}
