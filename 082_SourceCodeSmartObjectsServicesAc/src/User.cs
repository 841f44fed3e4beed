using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    /// <summary>
    /// User service object: like Group, it describes its methods and properties, and the work goes
    /// through the "aduser:" executors in AccountManagementService. The custom properties of the
    /// service configuration join the create and update inputs.
    /// </summary>
    public class User
    {
        private readonly IEnumerable<Property> _customProperties;

        public User(IEnumerable<Property> customProperties)
        {
            _customProperties = customProperties;
        }

        internal ServiceObject DescribeUserObject()
        {
            var userObject = new ServiceObject(Resources.UserSO);
            new ServiceFolder(Resources.UserDisplayName).Add(userObject);
            userObject.Type = Resources.UserDisplayName;
            userObject.Active = true;
            userObject.MetaData.DisplayName = Resources.UserDisplayName;
            userObject.MetaData.Description = Resources.UserDesc;
            userObject.Methods = GetMethods();
            userObject.Properties = GetProperties();

            return userObject;
        }

        public Methods GetMethods()
        {
            return new Methods
                       {
                           new CreateUserMethod(_customProperties),
                           new UpdateUserMethod(_customProperties),
                           new DisableUserMethod(),
                           new AddUserToGroupsMethod(),
                           new RemoveUserFromGroupsMethod(),
                           new RemoveUserFromAllGroupsMethod()
                       };
        }

        /// <summary>
        /// The properties the user methods take and return, then the custom properties. The
        /// password flags and AccountDisabled are yes/no, AccountExpirationDate a date, the group
        /// list and the Other* lists hold several values; the rest is text.
        /// </summary>
        private Properties GetProperties()
        {
            var properties = new Properties();
            foreach (var name in new[] { "Name", "Password", "DisplayName", "Email", "Description", "Domain", "OrganizationalUnit", "TelephoneNumber",
                                         "StreetAddress", "City", "Country", "State", "Office", "FirstName", "LastName", "ZipCode", "Company", "Department",
                                         "FaxNumber", "HomePhone", "IPPhone", "Title", "Manager", "Mobile", "HomePage", "Assistant", "Comment", "Division",
                                         "EmployeeId", "GenerationalSuffix", "HomeAddress", "HomeDrive", "HomeDirectory", "Initials", "InternationalISDNNumber",
                                         "UserPrincipalName", "MiddleName", "Notes", "PagerNumber", "PostOfficeBox", "ProfilePath", "ScriptPath", "TelexNumber",
                                         "DistinguishedName" })
                properties.Add(PropertyFactory.TextProperty(name));
            foreach (var name in new[] { "ChangePasswordAtLogon", "CannotChangePassword", "PasswordNeverExpires", "AccountDisabled" })
                properties.Add(PropertyFactory.YesNoProperty(name));
            properties.Add(PropertyFactory.DateTimeProperty("AccountExpirationDate"));
            foreach (var name in new[] { "Groups", "LogonWorkstations", "OtherEmailAddresses", "OtherFaxNumbers", "OtherHomePhoneNumbers", "OtherIPPhoneNumbers",
                                         "OtherMobileNumbers", "OtherPagerNumbers", "OtherPhoneNumbers", "OtherWebPageAddresses" })
                properties.Add(PropertyFactory.MultipleValueProperty(name));
            foreach (var property in _customProperties)
                properties.Add(property);

            return properties;
        }
    }
}
