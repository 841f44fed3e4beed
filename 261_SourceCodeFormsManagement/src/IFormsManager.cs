using System;

namespace SourceCode.Forms.Management
{
    #region Interfaces

    #region IFormsManager

    /// <summary>
    /// Specifies an interface by which to communicate with the Forms, Views, and StyleProfiles of the DefaultNavigation web client.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public interface IFormsManager : IDisposable
    {
        #region Control Types

        /// <summary>
        /// Gets the enabled <see cref="Forms.ControlType"/> instances.
        /// </summary>
        /// <returns>A <see cref="ControlTypeExplorer"/>.</returns>
        ControlTypeExplorer GetControlTypes();

        #endregion Control Types
    }

#endregion IFormsManager

#endregion Interfaces
}
