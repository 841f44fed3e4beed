using System;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Properties;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.ServiceObjects;
using SourceCode.SmartObjects.Services.ServiceSDK;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory
{
    /// <summary>
    /// The Azure Active Directory service broker: its instance settings name the tenant and the
    /// application that signs in to it, its objects are the users, groups and group memberships,
    /// and each method runs through an AzureAadConnector made from those settings.
    /// </summary>
    public class AadServiceBroker : ServiceAssemblyBase
    {
        public override string GetConfigSection()
        {
            Service.ServiceConfiguration.Add(Resources.ConfigSetting_Realm, true, string.Empty);
            Service.ServiceConfiguration.Add(Resources.ConfigSetting_ClientId, true, string.Empty);
            Service.ServiceConfiguration.Add(Resources.ConfigSetting_ClientSecret, false, string.Empty);
            Service.ServiceConfiguration.Add(Resources.ConfigSetting_FilterInAAD, false, bool.FalseString);
            Service.ServiceConfiguration.Add(Resources.ConfigSetting_ResultPageSize, false, "100");
            Service.ServiceConfiguration.Add(Resources.ConfigSetting_ResultPageLimit, false, "1");
            return base.GetConfigSection();
        }

        public override string DescribeSchema()
        {
            Service.Name = Resources.AadServiceBrokerName;
            Service.MetaData.DisplayName = Resources.AadServiceBrokerDisplayName;
            Service.MetaData.Description = Resources.AadServiceBrokerDescription;

            Service.ServiceObjects.Create(UserServiceObject.DescribeSchema());
            Service.ServiceObjects.Create(GroupServiceObject.DescribeSchema());
            Service.ServiceObjects.Create(UserGroupServiceObject.DescribeSchema());

            return base.DescribeSchema();
        }

        /// <summary>
        /// Runs the method of the executing object and hands its table to the service package; an
        /// object the broker does not describe throws.
        /// </summary>
        public override void Execute()
        {
            var connector = new AzureAadConnector(this);
            ServiceObjectBase serviceObject;
            switch (Service.GetExecuteServiceObject().Name)
            {
                case Constants.UserServiceObjectName:
                    serviceObject = new UserServiceObject(connector);
                    break;
                case Constants.GroupServiceObjectName:
                    serviceObject = new GroupServiceObject(connector);
                    break;
                case Constants.UserGroupSvcObjName:
                    serviceObject = new UserGroupServiceObject(connector);
                    break;
                default:
                    throw new NotSupportedException(Service.GetExecuteServiceObject().Name);
            }

            Service.SetResults(serviceObject.Execute());
        }

        public override void Extend()
        {
            throw new NotSupportedException();
        }
    }
}
