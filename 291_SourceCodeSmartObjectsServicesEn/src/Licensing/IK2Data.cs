namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Licensing
{
    /// <summary>
    /// Data access layer that will be used to abstract reading data from the relevant storage.
    /// </summary>
    public interface IK2Data
    {
        /// <summary>
        /// Gets the element ID related to the OAuth resource.
        /// </summary>
        string GetElementIdFromOAuthResource(string oAuthResourceId);
    }
}
