using Microsoft.VisualStudio.Data;
using System;
using System.Reflection;
using SourceCode.SmartObjects.VisualStudio.DataSourceProvider.Properties;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Provides factory methods for a specific data source.
    /// </summary>
    /// <remarks>
    /// Allows the addin to create an instance of a provider object based on the specialization key provided by the data support class.  Used by the data infrastructure if supplied
    /// in the static mapping method to help locate the IVsDataObjectSupport class.
    /// 
    /// Key Elements:
    ///  - SortOrder: During registration you can specify that multiple factories are available for a data provider object with different sort order. SortOrder determines which specialized factory to use first
    ///               when looking up the actual class object. A higher value has a higher "sort" ordering, so consider sort order a reverse priority list for overriding. The sort order defaults to zero. 
    ///               The factory with the least sort order is used as a fallback. A good value for the fallback is the integer value of the <strong>Int32.MinValue</strong>.
    ///  - FactoryType: "FactoryType" specifies the assembly-qualified name of the factory. When the Data Explorer creates objects of a specific type (some examples are <strong>DataConnectionProperties</strong>,
    ///                 <strong>DataConnectionUIControl</strong>, <strong>DataConnectionSupport</strong>, etc.), it searches from higher to lower values of the "SortOrder" for a registered value which has a richer
    ///                 implementation of a factory offered by an IVsDataSourceSpecializer.<br/>
    /// </remarks>
    internal class SODataSourceSpecializer : DataSourceSpecializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataSourceSpecializer"/> class.
        /// </summary>
        public SODataSourceSpecializer()
        {
        }

        /// <summary>
        /// Creates the object.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="objType">Type of the object.</param>
        /// <returns>A custom object of type objType.</returns>
        public override object CreateObject(Guid dataSource, Type objType)
        {
            // Only this provider's data source GUID gets the custom objects; any other GUID goes
            // to the base class.
            if (dataSource == Guid.Parse(Resources.GUID_DataSource))
            {
                switch (objType.Name)
                {
                    case "DataConnectionSupport":
                        return new SODataConnectionSupport();
                    case "DataConnectionUIControl":
                    case "IDataConnectionUIControl":
                        return new SODataConnectionUIControl();
                    case "DataConnectionProperties":
                    case "IDataConnectionProperties":
                        return new SOConnectionProperties();
                }
            }

            return base.CreateObject(dataSource, objType);
        }

        /// <summary>
        /// Derives the data source.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>A globally unique identifier that describes the data source.</returns>
        public override Guid DeriveDataSource(string connectionString)
        {
            // Every connection string maps to this one data source, whatever it contains.
            return Guid.Parse(Resources.GUID_DataSource);
        }

        /// <summary>
        /// Gets the assembly.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="assemblyString">The fully qualified assembly name.</param>
        /// <returns>An <strong>Assembly</strong> instance that represents the referenced assembly.</returns>
        public override Assembly GetAssembly(Guid dataSource, string assemblyString)
        {
            // Returning null means no assembly is resolved through this specializer.
            return null;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="typeName">The typeName.</param>
        /// <returns>A <strong>Type</strong> instance that represents the referenced type.</returns>
        public override Type GetType(Guid dataSource, string typeName)
        {
            // Returning null means no type is resolved through this specializer.
            return null;
        }
    }
}
