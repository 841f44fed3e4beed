using System.Xml.Schema;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Core
{
    /// <summary>
    /// A data connection that fetches data from an external source.
    /// </summary>
    public interface IDataObject : IDataAdapter
    {
        /// <summary>
        /// Gets the <see cref="DataAdapter"/> containing the data for this object.
        /// </summary>
        DataAdapter Adapter { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to initialize the data object by using the Submit Adapter on Form open. Provides the ability to execute the Submit Adapter on Form load.
        /// </summary>
        bool InitOnLoad { get; set; }

        /// <summary>
        /// Gets the parent solution object (if any).
        /// </summary>
        new Solution Parent { get; }

        /// <summary>
        /// Sets the main schema for the data collection <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="importSchema">Any schema used by the main schema as import. Use <b>null</b> or empty string "" as to use default or blank non-existing schema.</param>
        /// <param name="inputOutputParams">Any schema holding SmartFunction input-output parameters. Use <b>null</b> or empty string "" as to use default or blank non-existing schema.</param>
        void SetSchemaFiles(string rootElementLocalName, XmlSchema mainSchema, XmlSchema importSchema, XmlSchema inputOutputParams);

        /// <summary>
        /// Sets the main schema for the data collection <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        /// <param name="importSchema">Any schema used by the main schema as import, that can't be added to the main schema being a different target namespace. Use <b>null</b> or empty string "" as importSchema to use default or blank non-existing schema.</param>
        void SetSchemaFiles(string rootElementLocalName, XmlSchema mainSchema, XmlSchema importSchema);

        /// <summary>
        /// Sets the main schema for the data collection <see cref="DataAdapter"/>.
        /// </summary>
        /// <param name="rootElementLocalName">The local name of the root element.</param>
        /// <param name="mainSchema">The main schema.</param>
        void SetSchemaFiles(string rootElementLocalName, XmlSchema mainSchema);
    }
}
