/*
 * Registers the ActiveDirectory and Role classes as service objects of one SmartObject service,
 * names it from embedded resources, and declares the settings both classes read. GetConfigSection
 * adds each key with a flag and a default value, and turns on impersonation in the service
 * authentication settings.
 */
using System;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;

namespace SourceCode.SmartObjects.Services.TaskAllocation
{
    public class TaskAllocationService : ServiceAssemblyBase
    {
        public override string DescribeSchema()
        {
            // Instantiate the ServiceObjects
            Type t = typeof(ActiveDirectory);
            this.Service.ServiceObjects.Add(new ServiceObject(t));

            Type tr = typeof(Role);
            this.Service.ServiceObjects.Add(new ServiceObject(tr));
            
            // Set up the Service
            this.Service.Name = Resources.svcName;
            this.Service.MetaData.DisplayName = Resources.svcDisplayName;
            this.Service.MetaData.Description = Resources.svcDescription;

            // The base schema is built only after the objects and names are set, so it includes
            // them.
            return base.DescribeSchema();
        }

        public override string GetConfigSection()
        {
            // Add Config
            this.Service.ServiceConfiguration.Add("DefaultUser", false, @"SECURITYLABEL:DOMAIN\UserName");
            this.Service.ServiceConfiguration.Add("K2Server", true, @"LOCALHOST");
            this.Service.ServiceConfiguration.Add("K2ServerPort", true, @"5555");
            this.Service.ServiceConfiguration.Add("RoundRobinSO", true, @"RoundRobinSO");
            this.Service.ServiceConfiguration.Add("K2LogConnection", true, @"Data Source=LOCALHOST;Initial Catalog=K2ServerLog;Integrated Security=SSPI;Persist Security Info=False;",true);
            this.Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            
            return base.GetConfigSection();
        }

        public override void Extend()
        {
        }
    }
}
