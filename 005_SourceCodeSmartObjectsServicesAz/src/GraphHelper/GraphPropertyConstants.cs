/*
 * Maps schema property names to Microsoft Graph's camel-case field names, for places where a Graph
 * field must be named as a string.
 */
namespace SourceCode.SmartObjects.Services.AzureActiveDirectory.GraphHelper
{
    public class GraphPropertyConstants
    {
        public const string City = "city";
        public const string Country = "country";
        public const string Department = "department";
        public const string Description = "description";
        public const string DisplayName = "displayName";
        public const string Mail = "mail";
        /// <summary>
        /// Several schema names differ from Graph's: FacsimileTelephoneNumber maps to faxNumber,
        /// and TelephoneNumber to the businessPhones collection.
        /// </summary>
        public const string FacsimileTelephoneNumber = "faxNumber";
        public const string GivenName = "givenName";
        public const string JobTitle = "jobTitle";
        public const string Manager = "manager";
        /// <summary>
        /// ObjectId and ObjectSID both resolve to the same Graph id field.
        /// </summary>
        public const string ObjectId = "id";
        public const string ObjectSID = "id";
        public const string PostalCode = "postalCode";
        public const string State = "state";
        public const string StreetAddress = "streetAddress";
        public const string Surname = "surname";
        public const string TelephoneNumber = "businessPhones";
        public const string UserPrincipalName = "userPrincipalName";
        public const string DeviceOSVersion = "deviceOSVersion";
    }
}
