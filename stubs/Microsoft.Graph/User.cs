// Stand-in for the Microsoft Graph client library (see Microsoft.Graph.csproj).
using System.Collections.Generic;

namespace Microsoft.Graph
{
    public class User : DirectoryObject
    {
        public string UserPrincipalName { get; set; }

        public string Mail { get; set; }

        public string DisplayName { get; set; }

        public string GivenName { get; set; }

        public string Surname { get; set; }

        public string City { get; set; }

        public string Country { get; set; }

        public string Department { get; set; }

        public string JobTitle { get; set; }

        public string PostalCode { get; set; }

        public string State { get; set; }

        public string StreetAddress { get; set; }

        public string FaxNumber { get; set; }

        public IEnumerable<string> BusinessPhones { get; set; }

        public string MobilePhone { get; set; }

        public string OfficeLocation { get; set; }

        public string PreferredLanguage { get; set; }

        public bool? AccountEnabled { get; set; }

        public PasswordProfile PasswordProfile { get; set; }

        public string PasswordPolicies { get; set; }

        public string MailNickname { get; set; }

        public IEnumerable<string> OtherMails { get; set; }

        public string CompanyName { get; set; }

        public string UsageLocation { get; set; }

        public IEnumerable<AssignedLicense> AssignedLicenses { get; set; }

        /// <summary>
        /// Not sent by the service with the user: set by whoever reads the user's direct reports.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ICollectionPage<DirectoryObject> DirectReports { get; set; }

        /// <summary>
        /// Not sent by the service with the user: set by whoever reads the user's groups.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ICollectionPage<DirectoryObject> MemberOf { get; set; }

        /// <summary>
        /// Not sent by the service with the user: set by whoever reads the user's manager.
        /// </summary>
        public DirectoryObject Manager { get; set; }
    }
}
