// Stand-in for the Azure AD Graph client library (see the project file).
namespace Microsoft.Azure.ActiveDirectory.GraphClient
{
    /// <summary>
    /// The directory object properties a filter can test, by their model names.
    /// </summary>
    public enum GraphProperty
    {
        ObjectId,
        UserPrincipalName,
        Mail,
        DisplayName,
        Description,
        GivenName,
        Surname,
        City,
        Country,
        Department,
        JobTitle,
        PostalCode,
        State,
        StreetAddress,
        FacsimileTelephoneNumber,
        TelephoneNumber
    }
}
