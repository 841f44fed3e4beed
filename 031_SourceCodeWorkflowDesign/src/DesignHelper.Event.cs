/*
 * Design-time helpers for workflow authoring. Two methods scan K2Field parts for workflow-context
 * references to the activity destination user or the process originator, either directly or
 * through reflection over a PersistableObject's properties. Four methods read from environment
 * settings. Each of these builds an EnvironmentSettingsManager on the host server connection
 * string and initialises it. It contacts the server only when a connection string exists and no
 * environment templates were loaded, then reads a field from the current environment. Convert<T>
 * copies same-named public properties from one object into a new instance of T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	public class DesignHelper
	{
        /// <summary>
        /// Check a K2Field to see if there any part that references a workflow user or context.
        /// </summary>
        /// <param name="k2field">The field to check.</param>
        /// <param name="userOnly">To check only user information</param>
        public static bool ActivityInstanceDestUserWorkflowContextInK2Field(Authoring.K2Field k2field, bool userOnly)
        {
            // found is never reset once set, so the result is true if any part matches, even when
            // later parts do not.
            bool found = false;
            foreach (Authoring.K2FieldPart part in k2field.Parts)
            {
                // Only WorkflowContextFieldPart parts are examined; every other part type is
                // ignored.
                if (part is WorkflowContextFieldPart)
                {
                    switch ((part as WorkflowContextFieldPart).WorkflowContextProperty)
                    {
                        // Destination-user properties count regardless of userOnly.
                        case WorkflowContextProperty.ActivityInstanceDestUserName:
                        case WorkflowContextProperty.ActivityInstanceDestUserDisplayName:
                        case WorkflowContextProperty.ActivityInstanceDestUserEmail:
                        case WorkflowContextProperty.ActivityInstanceDestUserDescription:
                        case WorkflowContextProperty.ActivityInstanceDestUserFQN:
                        case WorkflowContextProperty.ActivityInstanceDestUserManagedUsers:
                        case WorkflowContextProperty.ActivityInstanceDestUserManager:
                        case WorkflowContextProperty.ActivityInstanceDestUserLabel:
                            found = true;
                            break;
                        // Originator properties count only when userOnly is false. For example, a
                        // field whose only context part is ProcessOriginatorEmail returns false
                        // with userOnly true and true with userOnly false. Context properties not
                        // listed in this switch never match.
                        case WorkflowContextProperty.ProcessOriginatorName:
                        case WorkflowContextProperty.ProcessOriginatorDisplayName:
                        case WorkflowContextProperty.ProcessOriginatorEmail:
                        case WorkflowContextProperty.ProcessOriginatorDescription:
                        case WorkflowContextProperty.ProcessOriginatorFQN:
                        case WorkflowContextProperty.ProcessOriginatorManagedUsers:
                        case WorkflowContextProperty.ProcessOriginatorManager:
                        case WorkflowContextProperty.ProcessOriginatorUserLabel:
                            if (!userOnly)
                            {
                                found = true;
                            }
                            break;
                    }
                }
            }

            return found;
        }


        /// <summary>
        /// Checks the persistable object containing a K2Field for any part that references a workflow user or context.
        /// </summary>
        /// <param name="persistableObj">The persistable object to check.</param>
        /// <param name="userOnly">To check only user information</param>
        public static bool ActivityInstanceDestUserWorkflowContextInK2Fields(SourceCode.Framework.PersistableObject persistableObj, bool userOnly)
        {
            // Reflects over the object's public properties whose declared type is exactly K2Field.
            // The comparison is by type equality, so properties declared as a derived type are not
            // matched, and indexers are skipped.
            bool found = false;
            //iterate the properties of the wizard.
            foreach (System.Reflection.PropertyInfo prop in persistableObj.GetType().GetProperties())
            {
                //Is the property a K2Field?
                if (prop.PropertyType == typeof(Authoring.K2Field))
                {
                    //and the property is not indexed.
                    if (prop.GetIndexParameters().Length == 0)
                    {
                        //If we have not already found the value, then find it.
                        if (!found)
                        {
                            // get the value of the property
                            try
                            {
                                // Once a field has matched, the remaining properties are still
                                // iterated but their getters are no longer called, so the first
                                // match decides. Null property values are skipped.
                                Authoring.K2Field k2field = (prop.GetValue(persistableObj, null) as Authoring.K2Field);
                                if (k2field != null)
                                {
                                    found = ActivityInstanceDestUserWorkflowContextInK2Field(k2field, userOnly);
                                }
                            }
                            catch(System.Reflection.TargetInvocationException ex)
                            {
                                // Reflection reports a throwing getter as a
                                // TargetInvocationException. It is rethrown as a plain Exception
                                // with the wrapper's message, and the getter's own exception
                                // becomes the inner exception.
                                throw new Exception(ex.Message, ex.InnerException);
                            }
                        }
                    }
                }

            }
            return found;
        }

        /// <summary>
        /// Get the Management server connection string.
        /// </summary>
        static string ConnectionString
        {
            get
            {
                // Read on every access, so each settings manager created below uses the current
                // host server setting.
                return SourceCode.Configuration.ConfigurationManager.HostServer;
            }
        }

        public static string GetSmartObjectServerConnectionString()
        {
            // Returns the default WorkflowManagementServerField value of the current environment,
            // or an empty string when it is missing, empty or cannot be read.
            return DesignHelper.GetServerConnectionString(typeof(EnvironmentSettings.WorkflowManagementServerField));
        }

		public static SourceCode.EnvironmentSettings.Client.EnvironmentField GetSmartObjectEnvironmentFieldServerConnectionString()
		{
			SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager settingsManager = null;
			SourceCode.EnvironmentSettings.Client.EnvironmentField configSetting = null;
			try
			{
				settingsManager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);
				settingsManager.ConnectionString = DesignHelper.ConnectionString;
				// The first initialisation always uses false. The connect, initialise(true) and
				// disconnect sequence below runs only when a host connection string is configured
				// and that first pass left EnvironmentTemplates empty.
				settingsManager.InitializeSettingsManager(false);
				//if the configuration connection has been defined in the app.config
				//we need to at this point connect to the server and get the configuration.
				if (!string.IsNullOrEmpty(DesignHelper.ConnectionString) && settingsManager.EnvironmentTemplates.Count <= 0)
				{
					// The manager is disconnected right after re-initialising, so
					// CurrentEnvironment is read afterwards with no open connection.
					settingsManager.ConnectToServer();
					//intialize the server settings
					settingsManager.InitializeSettingsManager(true);
					settingsManager.Disconnect();
				}
				// Looks up the default field of the WorkflowManagementServerField type in the
				// current environment.
				configSetting = settingsManager.CurrentEnvironment.GetDefaultField(typeof(EnvironmentSettings.WorkflowManagementServerField));
				// A field with an empty Value is treated as missing. The returned reference
				// survives the finally block, because the return value is captured before the
				// local is set to null.
				if (configSetting != null && configSetting.Value.Length > 0)
				{
					return configSetting;
				}
			}
			catch (SourceCode.Configuration.ConfigurationNotInitializedException)
			{
				// ConfigurationNotInitializedException reaches the caller; every other exception
				// is swallowed and control falls through to the final return.
				throw;
			}
			catch
			{
			}
			finally
			{
				if (settingsManager != null)
				{
					settingsManager = null;
				}
				if (configSetting != null)
				{
					configSetting = null;
				}
			}
			// On fall-through the finally block has already set configSetting to null, so this
			// line always returns null.
			return configSetting;

		}


		/// <summary>
		/// Get the server connection string from the current field settings
		/// </summary>
		public static string GetServerConnectionString(Type defaultFieldType)
		{

			SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager settingsManager = null;
			SourceCode.EnvironmentSettings.Client.EnvironmentField configSetting = null;

			try
			{
				settingsManager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);
				settingsManager.ConnectionString = DesignHelper.ConnectionString;
				settingsManager.InitializeSettingsManager(false);
				//if the configuration connection has been defined in the app.config
				//we need to at this point connect to the server and get the configuration.
				if (!string.IsNullOrEmpty(DesignHelper.ConnectionString) && settingsManager.EnvironmentTemplates.Count <= 0)
				{
					settingsManager.ConnectToServer();
					//intialize the server settings
					settingsManager.InitializeSettingsManager(true);
					settingsManager.Disconnect();
				}

				// The caller supplies the field type, so the same lookup serves any default
				// environment field.
				configSetting = settingsManager.CurrentEnvironment.GetDefaultField(defaultFieldType);
				if (configSetting != null && configSetting.Value.Length > 0)
				{

					// Only a non-empty value is returned; a missing field or an empty value falls
					// through to string.Empty.
					return configSetting.Value;
				}
			}
			catch 
			{
			}
			finally
			{
				if (settingsManager != null)
				{
					// Unlike the other environment helpers here, this one disposes the settings
					// manager before dropping the reference.
					settingsManager.Dispose();
					settingsManager = null;
				}
				if (configSetting != null)
				{
					configSetting = null;
				}
			}
			// Every failure ends here with an empty string instead of an exception, including a
			// configuration that is not initialised.
			return string.Empty;

		}

        /// <summary>
        /// Gets a K2Field from a default environment field
        /// </summary>
        /// <param name="fieldType">The request field type</param>
        public static Authoring.K2Field GetDefaultFieldFromEnvironment(Type fieldType)
        {
            SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager settingsManager = null;
            SourceCode.EnvironmentSettings.Client.EnvironmentField envField = null;

            try
            {
                settingsManager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);
                settingsManager.ConnectionString = DesignHelper.ConnectionString;
                settingsManager.InitializeSettingsManager(false);
                //if the configuration connection has been defined in the app.config
                //we need to at this point connect to the server and get the configuration.
                if (!string.IsNullOrEmpty(DesignHelper.ConnectionString) && settingsManager.EnvironmentTemplates.Count <= 0)
                {
                    settingsManager.ConnectToServer();
                    //intialize the server settings
                    settingsManager.InitializeSettingsManager(true);
                    settingsManager.Disconnect();
                }

                // Whatever GetDefaultField returns, including null, is wrapped in an
                // ArtifactLibraryFieldPart inside a new single-part K2Field.
                envField = settingsManager.CurrentEnvironment.GetDefaultField(fieldType);
                return new Authoring.K2Field(new Authoring.K2FieldPart[] { new ArtifactLibraryFieldPart(envField) });
            }
            catch
            {
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager = null;
                }
                if (envField != null)
                {
                    envField = null;
                }
            }
            // Reached only after an exception was swallowed, so callers must handle null.
            return null;
        }

        /// <summary>
        /// Gets a K2Field from a named environment field
        /// </summary>
        /// <param name="fieldType">The request field type</param>
        /// <param name="name">The name of the field</param>
        public static Authoring.K2Field GetFieldFromEnvironment(Type fieldType, string name)
        {
            SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager settingsManager = null;
            SourceCode.EnvironmentSettings.Client.EnvironmentField envField = null;
            try
            {
                settingsManager = new SourceCode.EnvironmentSettings.Client.EnvironmentSettingsManager(false);
                settingsManager.ConnectionString = DesignHelper.ConnectionString;
                settingsManager.InitializeSettingsManager(false);
                //if the configuration connection has been defined in the app.config
                //we need to at this point connect to the server and get the configuration.
                if (!string.IsNullOrEmpty(DesignHelper.ConnectionString) && settingsManager.EnvironmentTemplates.Count <= 0)
                {
                    settingsManager.ConnectToServer();
                    //intialize the server settings
                    settingsManager.InitializeSettingsManager(true);
                    settingsManager.Disconnect();
                }
                // Fields are compared by exact, case-sensitive DisplayName and the first match
                // wins. For example, with fields named "Dev" and "dev", the name "dev" selects the
                // second one.
                foreach (SourceCode.EnvironmentSettings.Client.EnvironmentField field in settingsManager.CurrentEnvironment.FindMatchingFields(fieldType))
                {
                    if (field.DisplayName == name)
                    {
                        envField = field;
                        break;
                    }
                }

                // When no field matches, envField is still null and is wrapped as it is.
                return new Authoring.K2Field(new Authoring.K2FieldPart[] { new ArtifactLibraryFieldPart(envField) });
            }
            catch 
            {
            }
            finally
            {
                if (settingsManager != null)
                {
                    settingsManager = null;
                }
                if (envField != null)
                {
                    envField = null;
                }
            }
            // Null is returned only after an exception was swallowed.
            return null;


        }

		public static T Convert<T>(object myobj)
		{
			// myobj must be non-null, since GetType is called on it before anything else.
			Type objectType = myobj.GetType();
			Type baseType = typeof(T);
			// T needs a public parameterless constructor, because Activator.CreateInstance<T>
			// builds the result.
			T retVal = Activator.CreateInstance<T>();

			// Only properties are compared, and only by name; types are not checked, so a
			// same-named property of an incompatible type makes SetValue throw.
			IEnumerable<System.Reflection.MemberInfo> objectTypeMemberList = objectType.GetMembers().ToList().Where(source => source.MemberType == System.Reflection.MemberTypes.Property);
			IEnumerable<System.Reflection.MemberInfo> baseTypeMethodList = baseType.GetMembers().ToList().Where(source => source.MemberType == System.Reflection.MemberTypes.Property);

			// Container, Guid and Parent are never copied, so the new instance keeps whatever
			// values its constructor gave them. For example, if both types expose Name, Guid and
			// Parent, only Name is copied.
			foreach (System.Reflection.MemberInfo propInfo in baseTypeMethodList.Where(memberInfo => objectTypeMemberList.Select(c => c.Name).ToList().Contains(memberInfo.Name) && memberInfo.Name != "Container" && memberInfo.Name != "Guid" && memberInfo.Name != "Parent").ToList())
			{
				System.Reflection.PropertyInfo prop = typeof(T).GetProperty(propInfo.Name);

				if (prop != null)
				{
					// Read-only target properties are skipped. The source getter is looked up
					// again by name on the object's runtime type.
					if (prop.CanWrite)
					{
                        object valueObj = myobj.GetType().GetProperty(propInfo.Name).GetValue(myobj, null);
                        // ICloneable values are replaced by their Clone() result so the copy does
                        // not share them with the source; other values are assigned as the same
                        // instance.
                        if (valueObj is ICloneable) valueObj = (valueObj as ICloneable).Clone();
                        prop.SetValue(retVal, valueObj, null);
					}
				}
			}

			return retVal;
		}

	}
}
