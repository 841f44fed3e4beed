using System;

namespace SourceCode.Forms.Management
{
    #region Interfaces

    #region IBaseNameObject

    /// <summary>
    /// Represents an interface used to denote a retrievable named object.
    /// </summary>
    public interface IBaseNamedObject
    {
        #region Properties

        /// <summary>
        /// Gets a globally unique identifier for this object.
        /// </summary>
        /// <value>The unique identifier for this object.</value>
        Guid Guid
        {
            // Expected to identify the object uniquely, independent of its Name.
            get;
        }

        /// <summary>
        /// Gets the name of this object.
        /// </summary>
        /// <value>The name of the object.</value>
        string Name
        {
            // Name is separate from DisplayName, which is the text shown to users.
            get;
        }

        /// <summary>
        /// Gets the display name of this object.
        /// </summary>
        /// <value>The display name of this object.</value>
        string DisplayName
        {
            get;
        }

        /// <summary>
        /// Gets the description of this object.
        /// </summary>
        /// <value>The description of this object.</value>
        string Description
        {
            get;
        }

        #endregion Properties
    }

    #endregion IBaseNameObject

    #endregion Interfaces
}
