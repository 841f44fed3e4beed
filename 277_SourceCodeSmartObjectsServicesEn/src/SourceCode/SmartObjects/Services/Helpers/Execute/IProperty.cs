namespace SourceCode.SmartObjects.Services.Helpers.Execute
{
    using System;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    /// <summary>
    /// Defines the attributes of ServiceObject Properties.
    /// </summary>
    public interface IProperty
    {
        /// <summary>
        /// Gets a value indicating the name of the property.
        /// </summary>
        string Name
        {
            // Must match the property name used in service object definitions.
            get;
        }

        /// <summary>
        /// Gets a value indicating the SmartObject type of the property.
        /// </summary>
        SoType SoType
        {
            // Platform type. The filter uses it to pick the value format and validation.
            get;
        }

        /// <summary>
        /// Gets a value indicating the system type of the property.
        /// </summary>
        Type DataType
        {
            // CLR type that the property's values convert to.
            get;
        }
    }
}
