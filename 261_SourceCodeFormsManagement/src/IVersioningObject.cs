using System;

namespace SourceCode.Forms.Management
{
    #region Interfaces

    #region IVersioningObject

    /// <summary>
    /// Represents an interface used to describe an versioning object descendant.
    /// </summary>
    public interface IVersioningObject
    {
        #region Properties

        /// <summary>
        /// Gets the version number of this object.
        /// </summary>
        /// <value>The version number.</value>
        int Version
        {
            // Numbered per object; other data may be kept per version.
            get;
        }

        /// <summary>
        /// Gets the identity name of the user who created the object. This property is read-only.
        /// </summary>
        /// <value>The identity name of the user who created the object.</value>
        string CreatedBy
        {
            // Read-only identity name of the creator.
            get;
        }

        /// <summary>
        /// Gets the date and time at which the object was created. This property is read-only.
        /// </summary>
        /// <value>One of the <see cref="T:System.DateTime"></see> values.</value>
        DateTime CreatedDate
        {
            // Read-only creation timestamp.
            get;
        }

        /// <summary>
        /// Gets the identity name of the user who modified the object.
        /// </summary>
        /// <value>The identity name of the user who modified the object.</value>
        string ModifiedBy
        {
            get;
        }

        /// <summary>
        /// Gets the date and time at which the object was last modified.
        /// </summary>
        /// <value>One of the <see cref="T:System.DateTime"></see> values.</value>
        DateTime ModifiedDate
        {
            // Date and time of the last modification.
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the object has been checked out.
        /// </summary>
        /// <value><c>true</c> if the object is checked out; otherwise, <c>false</c>.</value>
        bool IsCheckedOut
        {
            // While this is true, CheckedOutBy names the identity holding the checkout.
            get;
        }

        /// <summary>
        /// Gets the identity name of the user who has checked out the object.
        /// </summary>
        /// <value>The identity name of the user who has checked out the object.</value>
        string CheckedOutBy
        {
            get;
        }

        #endregion Properties
    }

    #endregion IVersioningObject

    #endregion Interfaces
}
