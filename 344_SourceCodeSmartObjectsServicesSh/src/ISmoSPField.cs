using System;
using System.Xml;

using Microsoft.SharePoint.Client;

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common
{
    /// <summary>
    /// Represents a SharePoint List or Document library field
    /// </summary>
    public interface ISmoSPField
    {
        /// <summary>
        /// Source Field
        /// </summary>
        Microsoft.SharePoint.Client.Field SourceField { get; }

        /// <summary>
        /// Gets or sets the Id for the site column.
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the display name for the field.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets the internal name of SPField.
        /// </summary>
        string InternalName { get; set; }

        /// <summary>
        /// Gets or sets the description for the site column.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the site column is a base type.
        /// </summary>
        bool Sealed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the site column is hidden.
        /// </summary>
        bool Hidden { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is required.
        /// </summary>
        bool Required { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the field is ReadOnly.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the field type
        /// </summary>
        string TypeAsString { get; set; }

        /// <summary>
        /// Gets or sets the property is pre-defined and should be ignored. This value determines if the Schema should be updated
        /// </summary>
        bool ServiceDefined { get; set; }

        /// <summary>
        /// Gets the Smartobject type.
        /// </summary>
        string SmoType { get; }

        /// <summary>
        /// Gets or sets custome entity type.
        /// </summary>
        string EntityPropertyName { get; set; }

        /// <summary>
        /// Gets or sets sorceId.
        /// </summary>
        string SourceId { get; set; }

        /// <summary>
        /// Gets or sets DefaultValue.
        /// </summary>
        string DefaultValue { get; set; }

        /// <summary>
        /// Gets or sets ValidationFormula.
        /// </summary>
        string ValidationFormula { get; set; }

        /// <summary>
        /// Gets or sets ValidationMessage.
        /// </summary>
        string ValidationMessage { get; set; }

        /// <summary>
        /// Discover Schema for field
        /// </summary>
        /// <param name="schema"></param>
        /// <param name="xFields"></param>
        void DiscoverSchema(XmlDocument schema, XmlElement xFields);

        /// <summary>
        /// Retrieves Service Object Property Metadata
        /// </summary>
        /// <returns></returns>
        Property GetProperty();

        /// <summary>
        /// Retrieves Service Object Property Metadata
        /// </summary>
        /// <returns></returns>
        string GetPropertyMetaData();
    }
}
