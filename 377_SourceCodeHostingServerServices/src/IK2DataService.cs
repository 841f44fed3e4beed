#region Using Directives
using System;

using Microsoft.Win32;

using SourceCode.Data;
using SourceCode.Hosting.Server.Interfaces;
#endregion

namespace SourceCode.Hosting.Server.Services
{
    /// <summary>
    /// IK2DataService class
    /// </summary>
    public interface IK2DataService
    {
        #region AssemblyRegistration

        /// <summary>
        /// CreateAssemblyRecord method
        /// </summary>
        /// <param name="assemblyName">assemblyName</param>
        /// <param name="publicKeyToken">publicKeyToken</param>
        /// <param name="enabled">enabled</param>
        Guid AddAssemblyRegistration(string assemblyName, string publicKeyToken, bool enabled);


        /// <summary>
        /// Set Assembly Registration Item
        /// </summary>
        /// <param name="assemblyID">Assembly ID</param>
        /// <param name="itemName">Item Name</param>
        /// <param name="itemValue">Item Value</param>
        void SetAssemblyRegistrationItem(string assemblyID, string itemName, object itemValue);

        /// <summary>
        /// Remove Assembly Registration
        /// </summary>
        /// <param name="assemblyID">Assembly ID</param>
        void RemoveAssemblyRegistration(string assemblyID);
        #endregion

        /// <summary>
        /// Collect Connection Settings
        /// </summary>
        /// <param name="configurationManager">Configuration Manager</param>
        void CollectConnectionSettings(IConfigurationManager configurationManager);

    }
}
