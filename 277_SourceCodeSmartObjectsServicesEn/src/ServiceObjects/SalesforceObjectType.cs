namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects
{
    /// <summary>
    /// Salesforce ServiceObject Types.
    /// </summary>
    public enum SalesforceObjectType
    {
        /// <summary>SObject</summary>
        SObject,

        /// <summary>Salesforce Picklist</summary>
        Picklist,
    }
}
