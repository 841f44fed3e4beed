using SourceCode.SmartObjects.Client;

namespace SourceCode.Web.Api.Common.Interfaces
{
    using System;

    /// <summary>
    /// The base SmartObject facade.
    /// </summary>
    public interface ISmartObjectFacade
    {
        /// <summary>
        /// Gets or sets the SmartObject name.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the SmartObject GUID.
        /// </summary>
        Guid Guid { get; set; }
    }
}
