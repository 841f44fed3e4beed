/*
 * Describes the group SmartObject that AccountManagementService registers in DescribeSchema: an
 * active service object with five methods and thirteen properties. GetMethods and GetProperties
 * build new collections on every read, so no instances are shared between descriptions.
 */
using System;
using SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement.SmartObjectProperties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.ActiveDirectoryAccountManagement
{
    public static class Group
    {
        internal static ServiceObject DescribeGroupObject()
        {
            var groupObject = new ServiceObject(Resources.GroupSO);
            new ServiceFolder(Resources.GroupDisplayName).Add(groupObject);
            groupObject.Type = Resources.GroupDisplayName;
            groupObject.Active = true;
            groupObject.MetaData.DisplayName = Resources.GroupDisplayName;
            groupObject.MetaData.Description = Resources.GroupDesc;
            groupObject.Methods = GetMethods;
            groupObject.Properties = GetProperties;

            return groupObject;
        }

        /// <summary>
        /// Combined with the service object name, each method's lowercased name must match an
        /// "adgroups:" key in MethodExecuters for Execute to find a handler.
        /// </summary>
        public static Methods GetMethods
        {
            get
            {
                var methods = new Methods
                                  {
                                      new CreateGroupMethod(),
                                      new UpdateGroupMethod(),
                                      new RemoveGroupMethod(),
                                      new AddMembersToGroupMethod(),
                                      new RemoveMembersFromGroupMethod()
                                  };

                return methods;
            }
        }

        /// <summary>
        /// These names are the keys the handlers read: Domain, Name and OrganizationalUnit drive
        /// domain and container resolution, and Members feeds the add-member and remove-member
        /// calls.
        /// </summary>
        public static Properties GetProperties
        {
            get
            {
                return new Properties
                           {
                               PropertyFactory.TextProperty("Name"),
                               PropertyFactory.TextProperty("NewName"),
                               PropertyFactory.TextProperty("LegacyName"),
                               PropertyFactory.TextProperty("Domain"),
                               PropertyFactory.TextProperty("OrganizationalUnit"),
                               PropertyFactory.TextProperty("Description"),
                               PropertyFactory.TextProperty("ManagedBy"),
                               PropertyFactory.YesNoProperty("ManagerCanUpdateMembershipList"),
                               PropertyFactory.TextProperty("Scope"),
                               PropertyFactory.TextProperty("Type"),
                               PropertyFactory.TextProperty("Email"),
                               PropertyFactory.MultipleValueProperty("Members"),
                               PropertyFactory.TextProperty("DistinguishedName")
                           };
            }
        }
    }
}
