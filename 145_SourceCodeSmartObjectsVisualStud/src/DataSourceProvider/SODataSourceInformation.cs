/*
 * Describes the SmartObjects data source's capabilities to the designer as a fixed set of named
 * properties, all registered in the constructor. The indexer, Contains and RetrieveValue overrides
 * defer to the base class, so lookups read these registered values unchanged.
 */
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Data Source information object for the SmartObjects provider.
    /// </summary>
    /// <devremarks>
    /// The constructor populates the list that the provider can use to determine it's capabilities.
    /// </devremarks>
    internal class SODataSourceInformation : AdoDotNetDataSourceInformation
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataSourceInformation"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public SODataSourceInformation(DataConnection connection)
            : base(connection)
        {
            AddProperty("DataSourceName", "CALRELIO SmartObjects");
            AddProperty("DataSourceProduct", "CALRELIO SmartObjects");
            AddProperty("DataSourceVersion", string.Empty);
            AddProperty("BackendType", int.MinValue);
            AddProperty("InternalBackendType", int.MinValue);
            AddProperty("CommandPrepareSupport", "1,4");
            AddProperty("CommandDeriveParametersSupport", "1,4");
            AddProperty("CommandParameterSupport", DataParameterDirection.InOut);
            AddProperty("CommandExecuteSupport", "1,4");
            AddProperty("CommandDeriveSchemaSupport", "1,4");
            AddProperty("DateLiteralPrefix", "'");
            AddProperty("DateLiteralSuffix", "'");
            AddProperty("CatalogSupported", true);
            AddProperty("CatalogSupportedInDml", false);
            // "so" matches the catalog that the identifier converter and resolver write into
            // identifier part 0.
            AddProperty("DefaultCatalog", "so");
            AddProperty("CatalogSeparator", ".");
            AddProperty("CatalogIsSuffixed", false);
            // The schema is empty; the identifier classes also leave schema part 1 as null.
            AddProperty("DefaultSchema", string.Empty);
            AddProperty("SchemaSupported", true);
            AddProperty("SchemaSupportedInDml", false);
            AddProperty("SchemaSeparator", ".");
            AddProperty("TableAliasSupported", true);
            AddProperty("TableSupported", true);
            AddProperty("ColumnSupported", true);
            AddProperty("ProcedureSupported", true);
            // With ParameterPrefixInName true, the "@" prefix counts as part of a parameter's
            // name.
            AddProperty("ParameterPrefix", "@");
            AddProperty("ParameterPrefixInName", true);
            // This agrees with the enumerator, which returns an empty table for the View type.
            AddProperty("ViewSupported", false);
            // Square bracket quoting matches the identifier converter, which doubles each "]" to
            // "]]" before quoting.
            AddProperty("IdentifierOpenQuote", "[");
            AddProperty("IdentifierCloseQuote", "]");
            AddProperty("IdentifierPartsCaseSensitive", false);
            AddProperty("QuotedIdentifierPartsCaseSensitive", false);
            AddProperty("ServerSeparator", ".");
            AddProperty("SupportsAnsi92Sql", true);
            AddProperty("SupportsQuotedIdentifierParts", true);
            AddProperty("SupportsCommandTimeout", false);
        }

        /// <summary>
        /// These overrides only call the base implementation, so a change to a value belongs in the
        /// constructor's AddProperty list.
        /// </summary>
        public override bool Contains(string propertyName)
        {
            return base.Contains(propertyName);
        }

        protected override object RetrieveValue(string propertyName)
        {
            return base.RetrieveValue(propertyName);
        }

        public override object this[string propertyName]
        {
            get
            {
                return base[propertyName];
            }
        }
    }
}
