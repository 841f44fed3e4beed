using SourceCode.Workflow.Authoring;
using SourceCode.Configuration;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design.EnvironmentSettings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SourceCode.Framework;
namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Class for design helper methods
	/// </summary>
	/// <remarks></remarks>
	public class DesignHelper
	{
		/// <summary>
		/// Determines if a K2Field contains any dest workflow context parts that are users
		/// </summary>
		/// <param name="k2field"></param>
		/// <param name="userOnly">Only specify true if destination users are only available in the activity`s scope</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static bool ActivityInstanceDestUserWorkflowContextInK2Field(K2Field k2field, bool userOnly)
		{
			// The result is sticky: once a matching part sets it true, later parts never reset it.
			// Destination user parts count only when userOnly is false.
			var containsActivityInstance = false;
			foreach (K2FieldPart part in k2field.Parts)
			{
				var contextPart = part as WorkflowContextFieldPart;
				// Parts of any other type are skipped, so a field with no parts, or with no
				// workflow context parts, returns false.
				if (part is WorkflowContextFieldPart)
				{
					switch (contextPart.WorkflowContextProperty)
					{
						case WorkflowContextProperty.ActivityInstanceDestUserName:
						case WorkflowContextProperty.ActivityInstanceDestUserDisplayName:
						case WorkflowContextProperty.ActivityInstanceDestUserEmail:
						case WorkflowContextProperty.ActivityInstanceDestUserDescription:
						case WorkflowContextProperty.ActivityInstanceDestUserFQN:
						case WorkflowContextProperty.ActivityInstanceDestUserManagedUsers:
						case WorkflowContextProperty.ActivityInstanceDestUserManager:
						case WorkflowContextProperty.ActivityInstanceDestUserLabel:
							// With userOnly true a destination user part is ignored here, so a
							// field holding only user parts returns false.
							if (!userOnly)
							{
								containsActivityInstance = true;
								break;
							}
							break;
					}
				}
			}

			return containsActivityInstance;
		}

		/// <summary>
		/// Determines if any K2Fields in a persistable object contains any dest workflow context parts that are users
		/// </summary>
		/// <param name="persistableObj"></param>
		/// <param name="userOnly">Only specify true if destination users are only available in the activity`s scope</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static bool ActivityInstanceDestUserWorkflowContextInK2Fields(PersistableObject persistableObj, bool userOnly)
		{
			var containsActivityInstance = false;
			foreach (PropertyInfo propInfo in persistableObj.GetType().GetProperties ())
			{
				// Indexers are skipped because GetValue with a null index list would fail on them;
				// once a match is found the remaining properties are skipped, so the first true
				// result is what gets returned.
				if (propInfo.PropertyType == typeof(K2Field) && !(propInfo.GetIndexParameters().Length > 0) && !containsActivityInstance)
				{
					try
					{
						//Perform check for K2Fields
						var k2Field = propInfo.GetValue(persistableObj, null) as K2Field;
						if (k2Field != null)
						{

							// Assigning directly is safe only because the flag check above stops
							// further calls once it is true; without that check a later field
							// could overwrite a true result with false.
							containsActivityInstance = ActivityInstanceDestUserWorkflowContextInK2Field(k2Field, userOnly);
						}
					}
					catch (TargetInvocationException ex)
					{
						// Reflection wraps getter exceptions in TargetInvocationException; this
						// rethrows with the getter's own exception as the inner one, at the cost
						// of losing the specific exception type.
						throw new Exception(ex.Message, ex.InnerException);
					}
				}
			}

			return containsActivityInstance;
		}

		/// <summary>
		/// Retrieves the connection string to use, if it has not been initialized it does so
		/// </summary>
		/// <value></value>
		/// <returns></returns>
		/// <remarks></remarks>
		private static string ConnectionString
		{
			// Read on every access rather than cached, so a change to the configured host server
			// is seen by the next call.
			get { return SourceCode.Configuration.ConfigurationManager.HostServer; }
		}

		/// <summary>
		/// Retrieves the default server from the environment
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string GetSmartObjectServerConnectionString()
		{
			// Returns string.Empty rather than null when no server is configured or the
			// environment cannot be read.
			return GetServerConnectionString(typeof(WorkflowManagementServerField));
		}
		/// <summary>
		/// Retrieves the default server from the environment
		/// </summary>
		/// <returns></returns>
		/// <remarks></remarks>
		public static SourceCode.EnvironmentSettings.Client.EnvironmentField GetSmartObjectEnvironmentFieldServerConnectionString() {

			EnvironmentSettingsManager env = null;
			EnvironmentField env_field = null;

			try
			{
				// The settings are first initialised from local state; only when a host server is
				// configured and no templates were found is the server contacted and the settings
				// reloaded.
				env = new EnvironmentSettingsManager(false);
				env.ConnectionString = ConnectionString;
				env.InitializeSettingsManager(false);
				//reconnect if configuration initialization has changed
				if ((!(string.IsNullOrEmpty(ConnectionString))) && env.EnvironmentTemplates.Count <= 0)
				{
					env.ConnectToServer();
					env.InitializeSettingsManager(true);
					env.Disconnect();
				}

				env_field = env.CurrentEnvironment.GetDefaultField(typeof(WorkflowManagementServerField));
				// A field with an empty value counts as not found; null is returned in that case
				// too.
				if (env_field != null && !string.IsNullOrEmpty(env_field.Value))
				{
					return env_field;
				}
			}catch(SourceCode.Configuration.ConfigurationNotInitializedException)
			{
				// A configuration that has not been initialised is passed up to the caller; every
				// other failure falls through and returns null.
				throw;
			}
			catch (Exception ex)
			{
				
			}
			finally
			{
				if (env != null)
				{
					env = null;
				}
				if (env_field != null) {
					env_field = null;
				}
			}
			return env_field;
		}


		/// <summary>
		/// Retrieves the default server from the environment
		/// </summary>
		/// <param name="defaultFieldType">The type of field to find</param>
		/// <returns></returns>
		/// <remarks></remarks>
		public static string GetServerConnectionString(Type defaultFieldType)
		{
			
			EnvironmentSettingsManager env = null;
			EnvironmentField env_field = null;

			try
			{
				// Same load order as above; any failure, including a missing environment, ends in
				// string.Empty so design can continue.
				env = new EnvironmentSettingsManager(false);
				env.ConnectionString = ConnectionString;
				env.InitializeSettingsManager (false);
				//reconnect if configuration initialization has changed
				if ((!(string.IsNullOrEmpty(ConnectionString))) && env.EnvironmentTemplates.Count <= 0) {
					env.ConnectToServer ();
					env.InitializeSettingsManager (true);
					env.Disconnect ();
				}

				env_field = env.CurrentEnvironment.GetDefaultField (defaultFieldType);
				if (env_field != null && !string.IsNullOrEmpty (env_field.Value)) {
					return env_field.Value;
				}
			}
			catch (Exception ex)
			{
				//If this exception is caught it's fine we just return string.empty, allow design to carry on et al.
			}
			finally
			{
				if (env != null)
				{
					// The manager is disposed only in this method; the sibling methods just drop
					// their reference.
					env.Dispose();
					env = null;
				}
				if(env_field != null){
					env_field = null;
				}
			}

			return string.Empty;
		}
		public static K2Field GetDefaultFieldFromEnvironment(Type fieldType)
		{
			
			EnvironmentSettingsManager env = null;
			EnvironmentField env_field = null;

			try
			{
				env = new EnvironmentSettingsManager(false);
				env.ConnectionString = ConnectionString;

				env.InitializeSettingsManager(false);
				//reconnect if configuration initialization has changed
				if ((!(string.IsNullOrEmpty(ConnectionString))) && env.EnvironmentTemplates.Count <= 0)
				{
					env.ConnectToServer();
					env.InitializeSettingsManager(true);
					env.Disconnect();
				}

				env_field = env.CurrentEnvironment.GetDefaultField(fieldType);
				// The default field is wrapped even when it is null, so the returned K2Field may
				// hold a part with no environment field.
				return new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(env_field) });
			}
			catch (Exception ex)
			{

			}
			finally
			{
				if (env != null)
				{
					env = null;
				}
				if (env_field != null)
				{
					env_field = null;
				}
			}

			return null;
		}
		public static K2Field GetFieldFromEnvironment(Type fieldType , string name)
		{
			
			EnvironmentSettingsManager env = null;
			EnvironmentField env_field = null;

			try
			{
				env = new EnvironmentSettingsManager(false);
				env.ConnectionString = ConnectionString;

				env.InitializeSettingsManager(false);
				//reconnect if configuration initialization has changed
				if ((!(string.IsNullOrEmpty(ConnectionString))) && env.EnvironmentTemplates.Count <= 0)
				{
					env.ConnectToServer();
					env.InitializeSettingsManager(true);
					env.Disconnect();
				}

				// Matches DisplayName exactly and case-sensitively, taking the first match; with
				// no match env_field stays null and is still wrapped below.
				foreach (EnvironmentField item in env.CurrentEnvironment.FindMatchingFields(fieldType)) {
					if (item.DisplayName == name) {
						env_field = item;
						break;
					}
				
				}
				
				// Every exception, of any type, is swallowed and null is returned.
				return new K2Field(new K2FieldPart[] {new ArtifactLibraryFieldPart(env_field)});
			}
			catch  
			{
				
			}
			finally
			{
				if (env != null)
				{
					env = null;
				}
				if (env_field != null){
					env_field = null;
				}
			}
			return null;
		}

		/// <summary>
		/// Performs a pseudo-cloning operation from the source object to the target type.  It only copies properties, not methods or fields.
		/// </summary>
		/// <typeparam name="T">The target type whose properties should be cloned (not case-sensitive).</typeparam>
		/// <param name="myobj">The source object to copy from.</param>
		/// <returns>A new object of type T.</returns>
		/// <remarks>If T does not contain the source property or the target property is not writable, it will not be cloned.</remarks>
		public static T Convert<T>(Object myobj)
		{
			//Target type
			Type target = typeof(T);

			//Result object
			T result = Activator.CreateInstance<T>();

			//Source type
			Type source = myobj.GetType();

			//Source properties
			IEnumerable<MemberInfo> sourceProperties = from source_local in source.GetMembers().ToList() where source_local.MemberType == MemberTypes.Property select source_local;

			//Target properties
			IEnumerable<MemberInfo> targetProperties = from target_local in target.GetMembers().ToList() where target_local.MemberType == MemberTypes.Property select target_local;
			//Copy over each property, all properties must have a get and set accessor or the statement will be false
			//only copy properties of the target.
			foreach (MemberInfo property in from memberInfo in targetProperties where sourceProperties.Select(c => c.Name).ToList().Contains(memberInfo.Name) && (memberInfo.Name != "Container" && memberInfo.Name != "Guid" && memberInfo.Name != "Parent") select memberInfo)
			{
				//See if the source object contains the target property
				PropertyInfo targetProperty = typeof(T).GetProperty(property.Name);
				// Read-only target properties are skipped; a source property with no getter, or a
				// name lookup matching more than one property, throws here.
				if (targetProperty != null && targetProperty.CanWrite)
				{
					//Get the value from the source object's property
					Object value_local = myobj.GetType().GetProperty(property.Name).GetValue(myobj, null);
					// Values that implement ICloneable are cloned so the result does not share
					// them with the source; other reference values are shared.
					if (value_local is ICloneable)
					{
						value_local = (value_local as ICloneable).Clone();
					}

					//Set the value into the target object's property
					targetProperty.SetValue(result, value_local, null);
				}
			}

			//Return the completely constructed object
			return result;
		}
	}
}
