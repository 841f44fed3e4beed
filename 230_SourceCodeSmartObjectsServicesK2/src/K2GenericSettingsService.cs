/*
 * Entry point of the service: it publishes the personal and shared setting objects and routes each
 * execution to the matching class. DescribeSchema asks PersonalSetting and SharedSetting for their
 * described objects and adds them to the service. GetConfigSection registers the ConnectionString
 * entry that both classes read at run time. Execute creates a new PersonalSetting or SharedSetting
 * for each call, chosen by comparing names with InternalName.
 */
using SourceCode.SmartObjects.Services.K2GenericSettings.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.K2GenericSettings
{
    /// <summary>
    /// Simple K2GenericSettings Service
    /// </summary>
    public class K2GenericSettingsService : ServiceAssemblyBase
    {
        public override string DescribeSchema()
        {
            // Set Service Instance Properties
            Service.Name = "K2GenericSettings";
            Service.MetaData.DisplayName = Resources.K2GenericSettingsService_DisplayName;
            Service.MetaData.Description = Resources.K2GenericSettingsService_Description;

            PersonalSetting personalSetting = new PersonalSetting();
            SharedSetting sharedSetting = new SharedSetting();

            // Each DescribeObject call builds a fresh schema object, so the two setting instances
            // here are needed only for describing.
            K2GenericSettingsServiceObject soPersonalSetting = personalSetting.DescribeObject();
            K2GenericSettingsServiceObject soSharedSetting = sharedSetting.DescribeObject();

            Service.ServiceObjects.Add(soPersonalSetting.ServiceObject);
            Service.ServiceObjects.Add(soSharedSetting.ServiceObject);

            // The base call comes last, after both objects are in Service.ServiceObjects.
            return base.DescribeSchema();
        }

        public override void Execute()
        {
            // Only the first service object is examined; if its name matches neither InternalName,
            // Execute returns without touching the service package.
            ServiceObject so = Service.ServiceObjects[0];

            if ( so.Name == PersonalSetting.InternalName )
            {
                var instance = new PersonalSetting();
                instance.Execute(this, so);
                return;
            }
            else if ( so.Name == SharedSetting.InternalName )
            {
                var instance = new SharedSetting();
                instance.Execute(this, so);
                return;
            }
        }

        public override string GetConfigSection()
        {
            // Both setting classes read this entry back by the same key string, so the names must
            // match.
            Service.ServiceConfiguration.Add("ConnectionString", true, "", true);
            return base.GetConfigSection();
        }

        public override void Extend()
        {
        }
    }
}
