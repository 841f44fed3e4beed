using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Common
{
    /// <summary>
    /// Base Class for Sharepoint List Field.
    /// </summary>
    public interface ISmoSPField
    {
        #region Properties

        /// <summary>
        /// The actual SPField.
        /// </summary>
        Field SourceField { get; }

        /// <summary>
        /// Field Id. Guid
        /// </summary>
        Guid Id { get; set; }

        /// <summary>
        /// The Title
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// The name appended with it's look-up location.
        /// </summary>
        string InternalName { get; set; }

        /// <summary>
        /// The description of the field.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// A Sealed flag (if true, Field is a part of the Content Type and cannot be modified outside of the Content Type)
        /// </summary>
        bool Sealed { get; set; }

        /// <summary>
        /// Show this field in New / Edit items or not.
        /// </summary>
        bool Hidden { get; set; }

        /// <summary>
        /// The required flag.
        /// </summary>
        bool Required { get; set; }

        /// <summary>
        /// The Read Only flag.
        /// </summary>
        bool ReadOnly { get; set; }

        /// <summary>
        /// The Field Type, eg. System.DateTime
        /// </summary>
        string TypeAsString { get; set; }

        /// <summary>
        /// Has no comment of its own; in the helper it pairs with the "servicedefined"
        /// service-property key.
        /// </summary>
        bool ServiceDefined { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Discovers the Type information and assigns it to the schema via the xFields Element.
        /// </summary>        
        void DiscoverSchema(XmlDocument schema, XmlElement xFields);

        /// <summary>
        /// Used when assigning an SO Property uaing the List Field / Column information.
        /// 
        /// </summary>
        Property GetProperty();

        #endregion
    }
}
