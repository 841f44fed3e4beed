namespace SourceCode.SmartObjects.CRM5Functions
{
    /// <summary>
    /// The texts and the user query of the CRM functions. FetchSytemUserId finds a system user by
    /// domain name; [FullDomainName] stands for the escaped DOMAIN\user.
    /// </summary>
    internal static class Resources
    {
        internal const string InvalidOrg = "The organization was not found on the CRM server.";

        internal const string InvalidFriendlyOrg = "No organization with this name was found on the CRM server.";

        internal const string InvalidImpersonateUser = "The user to impersonate was not found in CRM.";

        internal const string FetchSytemUserId =
            "<fetch mapping=\"logical\" count=\"1\"><entity name=\"systemuser\"><attribute name=\"systemuserid\" />" +
            "<filter><condition attribute=\"domainname\" operator=\"eq\" value=\"[FullDomainName]\" /></filter></entity></fetch>";
    }
}
