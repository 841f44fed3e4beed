using System;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    // Mapping object types to how they appear in Visual Studio as tables, stored procedures, columns, and parameters

    /// <summary>
    /// The various object types.
    /// </summary>
    internal static class SODataObjectTypes
    {
        /// <summary>
        /// the complete set of smartobjects
        /// Please note that SO Service will contain this 
        /// wrapper object in the SchemaProperty. To
        /// filter the result, please compare against this
        /// object type
        /// </summary>
        public const String Root = "";

        /// <summary>
        /// Foreign Key
        /// </summary>
        public const String SmartAssociations = "ForeignKey";

        /// <summary>
        /// Smart Category
        /// </summary>
        public const String SmartCategory = "Catalog";

        /// <summary>
        /// Smart Object
        /// </summary>
        public const String SmartObject = "Table";

        /// <summary>
        /// Smart Property
        /// </summary>
        public const String SmartProperty = "TableColumn";

        /// <summary>
        /// Smart Property Key
        /// </summary>
        public const String SmartPropertyKey = "TableUniqueKey";

        /// <summary>
        /// Smart Property Associations
        /// </summary>
        public const String SmartPropertyAssociations = "ForeignKeyColumn";

        /// <summary>
        /// Smart Method
        /// </summary>
        public const String SmartMethod = "StoredProcedure";

        /// <summary>
        /// Input Parameter
        /// </summary>
        public const String SmartInputParameter = "StoredProcedureParameter";

        /// <summary>
        /// Return Parameter
        /// </summary>
        public const String SmartReturnParameter = "StoredProcedureColumn";

        /// <summary>
        /// the view
        /// </summary>
        public const String View = "View";

        /// <summary>
        /// the view column
        /// </summary>
        public const String ViewColumn = "ViewColumn";
    }
}
