/*
 * Defines and runs the shared-setting SmartObject. It is built like PersonalSetting, with the same
 * five methods and the same GenericSettingHelper calls, but it has no GenericID property.
 * DescribeObject builds the schema the service publishes. Execute serves one call on a fresh
 * instance, reading values by property name and passing them to the helper along with the
 * configured connection string. Every helper call receives a null generic ID, so these settings
 * are addressed only by SectionName, SettingKey and the optional Name. Outcomes go into the
 * service package as IsSuccessful plus messages, or as a result table.
 */
using System;
using SourceCode.SmartObjects.Services.K2GenericSettings.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.K2GenericSettings
{
    public class SharedSetting : IServiceObjectCompatible
    {
        /// <summary>
        /// K2GenericSettingsService.Execute compares the incoming service object's name with this
        /// value to route the call here, and DescribeObject uses it as the schema name.
        /// </summary>
        public static readonly String InternalName = "K2GenericSettings_SharedSetting";

        // Input Properties
        private const string _propID = "ID";
        /// <summary>
        /// Execute looks values up by these same strings; unlike PersonalSetting, there is no
        /// GenericID entry.
        /// </summary>
        private const string _propSectionName = "SectionName";
        private const string _propName = "Name";
        private const string _propSettingKey = "SettingKey";
        private const string _propSettingValue = "SettingValue";

        #region IServiceObjectCompatible Members

        public K2GenericSettingsServiceObject DescribeObject()
        {
            var serviceObject = new K2GenericSettingsServiceObject(
                InternalName,
                Resources.K2GenericSettings_SharedSetting_DisplayName);

            // ID is the only numeric property; Execute never reads it, and the loop below keeps it
            // out of Create's inputs.
            Property propID = serviceObject.AddProperty(_propID, Resources.ID, SoType.Number);
            Property propSectionName = serviceObject.AddProperty(_propSectionName, Resources.SectionName);
            Property propName = serviceObject.AddProperty(_propName, Resources.Name);
            Property propSettingKey = serviceObject.AddProperty(_propSettingKey, Resources.SettingKey);
            Property propSettingValue = serviceObject.AddProperty(_propSettingValue, Resources.SettingValue);

            // These method names must equal the case labels in Execute, which switches on
            // Method.Name.
            var methodCreate =
                serviceObject.AddMethod("Create", Resources.Create, MethodType.Create).ServiceMethod;
            var methodLoad =
                serviceObject.AddMethod("Load", Resources.Load, MethodType.Read).ServiceMethod;
            var methodSave =
                serviceObject.AddMethod("Save", Resources.Save, MethodType.Update).ServiceMethod;
            var methodDelete =
                serviceObject.AddMethod("Delete", Resources.Delete, MethodType.Delete).ServiceMethod;
            var methodGetList =
                serviceObject.AddMethod("GetList", Resources.GetList, MethodType.List).ServiceMethod;

            // Add Inputs
            foreach (Property property in serviceObject.ServiceObject.Properties)
            {
                // Save takes every property and Create all but ID; both require all but ID and
                // Name. With these five properties, that means SectionName, SettingKey and
                // SettingValue are required.
                methodSave.InputProperties.Add(property);
                if (property.Name != _propID)
                {
                    methodCreate.InputProperties.Add(property);
                    if (property.Name != _propName)
                    {
                        methodCreate.Validation.RequiredProperties.Add(property);
                        methodSave.Validation.RequiredProperties.Add(property);
                    }
                }

                // Load and GetList return every property, including ID and SettingValue.
                methodGetList.ReturnProperties.Add(property);
                methodLoad.ReturnProperties.Add(property);
            }
            // Load and Delete take Name, SettingKey and SectionName; GetList takes Name and
            // SectionName.
            methodLoad.InputProperties.Add(propName);
            methodLoad.InputProperties.Add(propSettingKey);
            methodLoad.InputProperties.Add(propSectionName);

            methodDelete.InputProperties.Add(propName);
            methodDelete.InputProperties.Add(propSettingKey);
            methodDelete.InputProperties.Add(propSectionName);

            methodGetList.InputProperties.Add(propName);
            methodGetList.InputProperties.Add(propSectionName);

            // Name is never required: Load and Delete require SettingKey and SectionName, and
            // GetList requires only SectionName.
            methodLoad.Validation.RequiredProperties.Add(propSettingKey);
            methodLoad.Validation.RequiredProperties.Add(propSectionName);

            methodDelete.Validation.RequiredProperties.Add(propSettingKey);
            methodDelete.Validation.RequiredProperties.Add(propSectionName);

            methodGetList.Validation.RequiredProperties.Add(propSectionName);

            return serviceObject;
        }

        /// <summary>
        /// Reports its outcome only through service.ServicePackage, via IsSuccessful,
        /// ServiceMessages or ResultTable.
        /// </summary>
        public void Execute(K2GenericSettingsService service, ServiceObject serviceObject)
        {
            // Success is assumed first; every later failure only clears the flag and may add a
            // message.
            service.ServicePackage.IsSuccessful = true;
            try
            {
                // Reading the authenticated user name is the only precondition checked. If the
                // read throws, IsSuccessful becomes false with no message, and no method runs.
                var userName = service.Service.ServiceConfiguration.ServiceAuthentication.UserName;
            }
            catch
            {
                service.ServicePackage.IsSuccessful = false;
            }

            // Live Logic goes here
            if (service.ServicePackage.IsSuccessful)
            {
                // name stays null unless the caller supplied a non-null Name value.
                String name = null;
                // genericID is never assigned after this, so every helper call below receives null
                // where PersonalSetting passes the caller's GenericID.
                String genericID = null;
                // Only the first method is handled; a name matching no case leaves IsSuccessful
                // true with no result.
                Method method = serviceObject.Methods[0];
                // Reads the entry registered in K2GenericSettingsService.GetConfigSection; a new
                // helper is built with it for every call.
                String connectionString = (string)service.Service.ServiceConfiguration["ConnectionString"];

                var helper = new GenericSettingHelper();
                helper.ConnectionString = connectionString;

                switch (method.Name)
                {
                    case "Create":
                        {
                            // Prep the inputs
                            if (serviceObject.Properties.Contains(_propName) && serviceObject.Properties[_propName].Value != null)
                            {
                                name = serviceObject.Properties[_propName].Value.ToString();
                            }

                            // These three values are required for Create in DescribeObject. The
                            // ToString reads sit outside the try block, so a null Value would
                            // throw out of Execute rather than being reported as a service
                            // message.
                            var sectionName = serviceObject.Properties[_propSectionName].Value.ToString();
                            var settingKey = serviceObject.Properties[_propSettingKey].Value.ToString();
                            var settingValue = serviceObject.Properties[_propSettingValue].Value.ToString();

                            try
                            {
                                // A false return adds the create-failed resource text, while an
                                // exception adds its own message.
                                if (!helper.CreateSetting(name, genericID, settingKey, settingValue, sectionName))
                                {
                                    service.ServicePackage.IsSuccessful = false;
                                    service.ServicePackage.ServiceMessages.Add(Resources.ServiceErrorCreateFailed);
                                }
                            }
                            catch (Exception ex)
                            {
                                service.ServicePackage.IsSuccessful = false;
                                service.ServicePackage.ServiceMessages.Add(ex.Message);
                            }

                            break;
                        }
                    case "Load":
                        {
                            if (serviceObject.Properties.Contains(_propName) && serviceObject.Properties[_propName].Value != null)
                            {
                                name = serviceObject.Properties[_propName].Value.ToString();
                            }

                            var sectionName = serviceObject.Properties[_propSectionName].Value.ToString();
                            var settingKey = serviceObject.Properties[_propSettingKey].Value.ToString();

                            try
                            {
                                // The helper's table becomes the result rows; only an exception
                                // marks Load unsuccessful.
                                service.ServicePackage.ResultTable = helper.LoadSetting(name, genericID, settingKey, sectionName);
                            }
                            catch (Exception ex)
                            {
                                service.ServicePackage.IsSuccessful = false;
                                service.ServicePackage.ServiceMessages.Add(ex.Message);
                            }
                            break;
                        }
                    case "Save":
                        {
                            // Prep the inputs
                            if (serviceObject.Properties.Contains(_propName) && serviceObject.Properties[_propName].Value != null)
                            {
                                name = serviceObject.Properties[_propName].Value.ToString();
                            }

                            var sectionName = serviceObject.Properties[_propSectionName].Value.ToString();
                            var settingKey = serviceObject.Properties[_propSettingKey].Value.ToString();
                            var settingValue = serviceObject.Properties[_propSettingValue].Value.ToString();

                            try
                            {
                                // Same inputs and reporting as Create, but it calls SaveSetting
                                // and reports the save-failed text on a false return.
                                if (!helper.SaveSetting(name, genericID, settingKey, settingValue, sectionName))
                                {
                                    service.ServicePackage.IsSuccessful = false;
                                    service.ServicePackage.ServiceMessages.Add(Resources.ServiceErrorSaveFailed);
                                }
                            }
                            catch (Exception ex)
                            {
                                service.ServicePackage.IsSuccessful = false;
                                service.ServicePackage.ServiceMessages.Add(ex.Message);
                            }

                            break;
                        }
                    case "Delete":
                        {
                            if (serviceObject.Properties.Contains(_propName) && serviceObject.Properties[_propName].Value != null)
                            {
                                name = serviceObject.Properties[_propName].Value.ToString();
                            }

                            // Delete reads no SettingValue, matching its schema inputs.
                            var sectionName = serviceObject.Properties[_propSectionName].Value.ToString();
                            var settingKey = serviceObject.Properties[_propSettingKey].Value.ToString();

                            try
                            {
                                // A false return adds the delete-failed text; an exception adds
                                // its own message.
                                if (!helper.DeleteSetting(name, genericID, settingKey, sectionName))
                                {
                                    service.ServicePackage.IsSuccessful = false;
                                    service.ServicePackage.ServiceMessages.Add(Resources.ServiceErrorDeleteFailed);
                                }
                            }
                            catch (Exception ex)
                            {
                                service.ServicePackage.IsSuccessful = false;
                                service.ServicePackage.ServiceMessages.Add(ex.Message);
                            }

                            break;
                        }
                    case "GetList":
                        {
                            if (serviceObject.Properties.Contains(_propName) && serviceObject.Properties[_propName].Value != null)
                            {
                                name = serviceObject.Properties[_propName].Value.ToString();
                            }

                            // Only SectionName and the optional Name are read, so the helper gets
                            // null for both the generic ID and the setting key filter.
                            var sectionName = serviceObject.Properties[_propSectionName].Value.ToString();

                            try
                            {
                                // As with Load, only an exception marks the call unsuccessful.
                                service.ServicePackage.ResultTable = helper.GetListSetting(name, genericID, sectionName);
                            }
                            catch (Exception ex)
                            {
                                service.ServicePackage.IsSuccessful = false;
                                service.ServicePackage.ServiceMessages.Add(ex.Message);
                            }
                            break;
                        }
                }
            }
        }
        #endregion
    }
}
