using System;
using System.Xml.Serialization;

namespace SourceCode.Runtime.Services.Forms
{
    #region FormsCacheFlags

    /// <summary>
    /// Flags to control the cache.
    /// </summary>
    [Flags]
    public enum FindOptionFlags
    {
        /// <summary>
        /// None - Not used
        /// </summary>
        None = 0,

        /// <summary>
        /// Raise an exception if not found.
        /// </summary>
        RaiseException = 1,

        /// <summary>
        /// Construct a dummy object if not found in cache
        /// </summary>
        ConstructDummyIfNotFound = 1 << 2 | 1,

        /// <summary>
        /// Default
        /// </summary>
        Default = ConstructDummyIfNotFound,
    }

    /// <summary>
    /// Flags controlling the type of form/view being looked for in the cache.
    /// </summary>
    public enum FormsArtifactType
    {
        /// <summary>
        /// Form.
        /// </summary>
        Form = 0,

        /// <summary>
        /// View.
        /// </summary>
        View
    };

    #endregion

    #region FormsItemType

    /// <summary>
    /// Item type, when looking in static tree.
    /// </summary>
    public enum FormsItemType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        Unkown = 0,

        /// <summary>
        /// Control
        /// </summary>
        Control = 1,

        /// <summary>
        /// Parameter
        /// </summary>
        Parameter,
        // No artifact type: the lookups that find nothing.
        None = 3,
    }

    #endregion
}
