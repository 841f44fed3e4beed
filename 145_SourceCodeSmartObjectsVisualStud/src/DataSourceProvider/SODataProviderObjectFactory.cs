using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace SourceCode.SmartObjects.VisualStudio.DataSourceProvider
{
    /// <summary>
    /// Factory for provider objects. The factory methods are registered in the .pkgdef file for the provider.
    /// </summary>
    /// <devremarks>
    /// Derives from AdoDotNetProviderObjectFactory. This class allows you to to override the constructors of
    /// the provider objects for the factory as you wish.
    /// </devremarks>
    [Guid("96FED0D9-40A1-4948-8DE5-47B6B97D1527")]
    public sealed class SODataProviderObjectFactory : AdoDotNetProviderObjectFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SODataProviderObjectFactory" /> class.
        /// </summary>
        public SODataProviderObjectFactory()
            : base()
        {
        }

        /// <summary>
        /// This method creates an instance of the specified object type.
        /// </summary>
        /// <param name="objType">The object type.</param>
        /// <returns>An object of the specified type.</returns>
        public override object CreateObject(Type objType)
        {
            // Objects are matched by the short type name only, and both the class and interface
            // names map to the same implementation.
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
                case "DataSourceSpecializer":
                    return new SODataSourceSpecializer();
                default:
                    // Any type not listed here falls through to the ADO.NET defaults.
                    return base.CreateObject(objType);
            }
        }
    }
}
