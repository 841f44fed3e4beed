using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    /// <summary>
    /// Wrapper for K2Data utilities.
    /// </summary>
    public interface IK2Data
    {
        #region Methods

        /// <summary>
        /// Get element id using OAuth resource id.
        /// </summary>
        /// <param name="oAuthResourceId">o auth resource id</param>
        /// <returns>The element id.</returns>
        string GetElementIdFromOAuthResource(string oAuthResourceId);

        #endregion
    }
}
