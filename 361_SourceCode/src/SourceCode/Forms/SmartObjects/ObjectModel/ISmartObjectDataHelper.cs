namespace SourceCode.Forms.SmartObjects.ObjectModel
{
    using System;

    /// <summary>
    /// Contract for a data helper designer template.
    /// </summary>
    internal interface ISmartObjectDataHelper : IDisposable
    {
        /// <summary>
        /// Loads the soap or xml output for the data request.
        /// </summary>
        /// <param name="GetGuid">A func delegate to retrieve the smartobject guid being requested.</param>
        /// <param name="GetCatId">A func delegate to retrieve the category Id of the smartobject being requested.</param>
        /// <param name="MapPath">A func delegate to retrieve the appropriate web context certificate path.</param>
        /// <param name="SetContentType">An action delegate to set the content type of the output.</param>
        /// <param name="GetGlobalResourceObject">A func delegate to retrieve a global asp.net resource value.</param>
        /// <returns>The xml or soap template for the smartobject.</returns>
        string LoadData(Func<string> GetGuid, Func<string> GetCatId, Func<string, string> MapPath, Action<string> SetContentType, Func<string, string, string> GetGlobalResourceObject);
    }
}
