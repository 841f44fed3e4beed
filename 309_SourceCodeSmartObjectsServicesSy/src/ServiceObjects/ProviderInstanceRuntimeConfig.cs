using System;
using System.Linq;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Sync.Properties;
using SourceCode.Sync.Interfaces;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
	/// <summary>
	/// Definition of the ProviderInstanceRuntimeConfig service object
	/// </summary>
	class ProviderInstanceRuntimeConfig : BaseServiceObject
	{
		/// <summary>
		/// Stored on the registered service object as its version string.
		/// </summary>
		private const Int32 Version = 1;

		/// <summary>
		/// InstanceServiceObject looks the object up by this exact name.
		/// </summary>
		public const string Name = "com_K2_System_Sync_ProviderInstanceRuntimeConfig";

		#region Service Object Setup

		/// <summary>
		/// Creates a new instance of ProviderInstanceRuntimeConfig
		/// </summary>
		/// <param name="service">A reference to the parent Service this service object is associated with</param>
		public ProviderInstanceRuntimeConfig(Service service) : base(service) { }

		/// <summary>
		/// A reference to the ServiceObject instance describing this ServiceObject
		/// </summary>
		internal override ServiceObject InstanceServiceObject
		{
			get { return _service.Service.ServiceObjects[Name]; }
		}

		/// <summary>
		/// Defines the property names of this service object
		/// </summary>
		internal static class PropertyNames
		{
			#region Public Constants

			/// <summary>
			/// These names are both the host property names and the returned column names, so they
			/// must stay in step with DescribeSchema and ExecuteMethod.
			/// </summary>
			public const string ProviderInstanceRuntimeConfigId = "ProviderInstanceRuntimeConfigId";
			public const string ProviderName = "ProviderName";
			public const string ProviderInstanceName = "ProviderInstanceName";
			public const string ProviderInstanceId = "ProviderInstanceId";
			public const string ConfigKey = "ConfigKey";
			public const string ConfigValue = "ConfigValue";

			#endregion
		}

		/// <summary>
		/// The methods exposed by the ProviderInstanceRuntimeConfig service object
		/// </summary>
		internal enum ProviderInstanceRuntimeConfigMethods
		{
			/// <summary>
			/// Execute parses these case-insensitively, but the entries, single-entry get and
			/// plural set methods are neither described to the host nor handled in the switch.
			/// </summary>
			SetProviderInstanceRuntimeConfigEntry,
			SetProviderInstanceRuntimeConfigEntries,
			GetProviderInstanceRuntimeConfigEntry,
			GetProviderInstanceRuntimeConfigEntries,
			DeleteProviderInstanceRuntimeConfigEntry,
			DeleteProviderInstanceRuntimeConfigEntries
		}

		/// <summary>
		/// Creates the service object description and registers it with the host
		/// </summary>
		/// <param name="service"></param>
		/// <param name="serviceFolders"></param>
		public static void DescribeSchema(ServiceInstance service, ServiceFolders serviceFolders)
		{
			// Verify parameters
			if (service == null) {throw new ArgumentNullException("service");}
			// serviceFolders is checked but not otherwise used.
			if (serviceFolders == null) {throw new ArgumentNullException("serviceFolders");}

			#region ServiceObject Definition

			// Create Service Object
			ServiceObjectBuilder<ProviderInstanceRuntimeConfigMethods> soBuilderProviderInstance =
				new ServiceObjectBuilder<ProviderInstanceRuntimeConfigMethods>(
					Name,
					Resources.ProviderInstanceRuntimeConfigDisplayName,
					Resources.ProviderInstanceRuntimeConfigDescription).WithServiceType("SyncService")
				// Add Properties
				.WithProperty(PropertyNames.ProviderInstanceName, SoType.Text)
				.WithProperty(PropertyNames.ProviderName, SoType.Text)
				.WithProperty(PropertyNames.ProviderInstanceId, SoType.Number)
				.WithProperty(PropertyNames.ProviderInstanceRuntimeConfigId, SoType.Number)
				.WithProperty(PropertyNames.ConfigKey, SoType.Text)
				.WithProperty(PropertyNames.ConfigValue, SoType.Text)

				// Add methods
				// SetProviderInstanceRuntimeConfigEntry
				.WithMethodBuilder(ProviderInstanceRuntimeConfigMethods.SetProviderInstanceRuntimeConfigEntry, MethodType.Execute)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithInput(true, PropertyNames.ConfigKey)
				.WithInput(true, PropertyNames.ConfigValue)
				.WithReturn(PropertyNames.ProviderInstanceId)
				.WithReturn(PropertyNames.ProviderInstanceRuntimeConfigId)
				.WithReturn(PropertyNames.ConfigKey)
				.WithReturn(PropertyNames.ConfigValue)
				.EndMethod()

				// GetProviderInstanceRuntimeConfigEntries
				.WithMethodBuilder(ProviderInstanceRuntimeConfigMethods.GetProviderInstanceRuntimeConfigEntries, MethodType.List)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.ProviderInstanceId)
				.WithReturn(PropertyNames.ProviderInstanceRuntimeConfigId)
				.WithReturn(PropertyNames.ConfigKey)
				.WithReturn(PropertyNames.ConfigValue)
				.EndMethod()

				// DeleteProviderInstanceRuntimeConfigEntry
				.WithMethodBuilder(ProviderInstanceRuntimeConfigMethods.DeleteProviderInstanceRuntimeConfigEntry, MethodType.Delete)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithInput(true, PropertyNames.ConfigKey)
				.WithReturn(PropertyNames.ProviderName)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.ConfigKey)
				.EndMethod()

				// DeleteProviderInstanceRuntimeConfigEntries
				.WithMethodBuilder(ProviderInstanceRuntimeConfigMethods.DeleteProviderInstanceRuntimeConfigEntries, MethodType.Delete)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.ProviderName)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.EndMethod();

			// Set version
			soBuilderProviderInstance.Service.Version = Version.ToString();

			// Create the ServiceObject
			service.ServiceObjects.Create(soBuilderProviderInstance.Service);

			#endregion
		}

		#endregion


		#region Overrides of BaseServiceObject

		/// <summary>
		/// Main execution method from service object. This will be called 
		/// when the host wants to execute for your soType
		/// </summary>
		public override void Execute(string method)
		{
			// Cast method string to known methods
			if (String.IsNullOrEmpty(method)) { throw new ArgumentNullException("method"); }

			// Determine method to call
			ProviderInstanceRuntimeConfigMethods serviceObjectMethod;
			// A method name that is not a member fails here with the formatted message.
			if (!Enum.TryParse(method, true, out serviceObjectMethod))
				throw new NotImplementedException(string.Format(Resources.ServiceObjectMethodNotImplemented, method, Name));

			// Execute the method
			switch (serviceObjectMethod)
			{
				// Each case handled here is also described in DescribeSchema, so the host can call
				// it.
				case ProviderInstanceRuntimeConfigMethods.SetProviderInstanceRuntimeConfigEntry:
					SetProviderInstanceRuntimeConfigEntry();
					break;
				case ProviderInstanceRuntimeConfigMethods.GetProviderInstanceRuntimeConfigEntries:
					GetProviderInstanceRuntimeConfigEntries();
					break;
				case ProviderInstanceRuntimeConfigMethods.DeleteProviderInstanceRuntimeConfigEntry:
					DeleteProviderInstanceRuntimeConfigEntry();
					break;
				case ProviderInstanceRuntimeConfigMethods.DeleteProviderInstanceRuntimeConfigEntries:
					DeleteProviderInstanceRuntimeConfigEntries();
					break;
				default:
					// Reached by parsed members that have no case above, for example
					// GetProviderInstanceRuntimeConfigEntry.
					throw new NotImplementedException(method);
			}
		}
		#endregion


		#region Methods


		/// <summary>
		/// Creates or updates a <see cref="IProviderInstanceRuntimeConfigEntry"/>
		/// </summary>
		internal void SetProviderInstanceRuntimeConfigEntry()
		{
			// The returned row echoes the key and value as sent, not as stored, beside the ids
			// returned by the sync service.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// The provider name is checked before the other inputs are read, so a missing name
				// fails first.
				if (String.IsNullOrWhiteSpace(providerName))
				{
					throw new ArgumentNullException("providerName");
				}
				// May be empty; no further check is made here.
				string providerInstanceName = GetProviderInstanceName();
				// The key and value are declared as required inputs, but neither is checked for
				// null or blank here.
				string configKey = GetConfigKey();
				string configValue = GetConfigValue();

				// Set the entry
				IProviderInstanceRuntimeConfigEntry providerInstanceRuntimeConfigEntry = _service.SyncService.SetProviderInstanceRuntimeConfigEntry(providerName, providerInstanceName, configKey, configValue);

				// Add the resulting entry into the datatable to be returned
				returnValues.Rows.Add(providerInstanceRuntimeConfigEntry.ProviderInstanceId, providerInstanceRuntimeConfigEntry.Id, configKey, configValue);

			},
			PropertyNames.ProviderInstanceId,
			PropertyNames.ProviderInstanceRuntimeConfigId,
			PropertyNames.ConfigKey,
			PropertyNames.ConfigValue);
		}

		/// <summary>
		/// Gets the runtime configuration for a specific provider instance.
		/// <see cref="IProviderInstanceRuntimeConfigEntry"/>
		/// </summary>
		internal void GetProviderInstanceRuntimeConfigEntries()
		{
			// Returns one row for each non-null entry; a null result gives an empty list.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// A null or whitespace provider name fails here before the sync service is called.
				if (String.IsNullOrWhiteSpace(providerName))
				{
					throw new ArgumentNullException("providerName");
				}
				// An empty string is passed on when no instance name was given.
				string providerInstanceName = GetProviderInstanceName();

				// Get the entries
				var providerInstanceRuntimeConfigEntries = _service.SyncService.GetProviderInstanceRuntimeConfigEntries(providerName, providerInstanceName);

				// Add the result entries into the dataset to return them to the caller
				if (providerInstanceRuntimeConfigEntries != null)
				{
					// Entries are written in the order the sync service yields them.
					foreach (var providerInstanceRuntimeConfigEntry in providerInstanceRuntimeConfigEntries)
					{
						// Null entries are skipped instead of producing an empty row.
						if (providerInstanceRuntimeConfigEntry != null)
						{
							returnValues.Rows.Add(
								providerInstanceRuntimeConfigEntry.ProviderInstanceId,
								providerInstanceRuntimeConfigEntry.Id,
								providerInstanceRuntimeConfigEntry.ConfigKey,
								providerInstanceRuntimeConfigEntry.ConfigValue);
						}
					}
				}
			},
			PropertyNames.ProviderInstanceId,
			PropertyNames.ProviderInstanceRuntimeConfigId,
			PropertyNames.ConfigKey,
			PropertyNames.ConfigValue);
		}

		/// <summary>
		/// Deletes a <see cref="IProviderInstanceRuntimeConfigEntry"/> for a specific provider instance
		/// <see cref="IProviderInstanceRuntimeConfigEntry"/>
		/// </summary>
		internal void DeleteProviderInstanceRuntimeConfigEntry()
		{
			// Echoes the inputs as sent, since the sync service returns nothing here.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// A null or whitespace provider name fails here before the sync service is called.
				if (String.IsNullOrWhiteSpace(providerName))
				{
					throw new ArgumentNullException("providerName");
				}
				// Only the provider name is checked; the instance name and key pass through as
				// read.
				string providerInstanceName = GetProviderInstanceName();
				// The key may be null or blank here; it is not checked before the delete.
				string configKey = GetConfigKey();
				
				// Delete the entry
				_service.SyncService.DeleteProviderInstanceRuntimeConfigEntry(providerName, providerInstanceName, configKey);

				// Add the deleted values into the dataset to return them to the caller
				returnValues.Rows.Add(providerName, providerInstanceName, configKey);

			},
			PropertyNames.ProviderName,
			PropertyNames.ProviderInstanceName,
			PropertyNames.ConfigKey);
		}

		/// <summary>
		/// Deletes the provider instance runtime configuration for the specific provider instance
		/// <see cref="IProviderInstanceRuntimeConfigEntry"/>
		/// </summary>
		internal void DeleteProviderInstanceRuntimeConfigEntries()
		{
			// Three columns are declared but only two values are added, so ConfigKey is left empty
			// in the row.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// A null or whitespace provider name fails here before the sync service is called.
				if (String.IsNullOrWhiteSpace(providerName))
				{
					throw new ArgumentNullException("providerName");
				}
				// May be empty; the sync service receives an empty string rather than null.
				string providerInstanceName = GetProviderInstanceName();

				// Delete the entries
				_service.SyncService.DeleteProviderInstanceRuntimeConfigSet(providerName, providerInstanceName);

				// Add the deleted values into the dataset to return them to the caller
				returnValues.Rows.Add(providerName, providerInstanceName);
			}, 
			PropertyNames.ProviderName, 
			PropertyNames.ProviderInstanceName, 
			PropertyNames.ConfigKey);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns an empty string, never null, for null or whitespace input.
		/// </summary>
		internal String GetProviderInstanceName()
		{
			const String fieldName = PropertyNames.ProviderInstanceName;
			String value = GetPropertyValue<String>(fieldName);

			return String.IsNullOrWhiteSpace(value) ? String.Empty : value;
		}

		/// <summary>
		/// May return null; each caller checks the result before use.
		/// </summary>
		internal String GetProviderName()
		{
			const string fieldName = PropertyNames.ProviderName;
			return GetPropertyValue<string>(fieldName);
		}

		/// <summary>
		/// No normalisation here, so the key is passed on exactly as read, or as null.
		/// </summary>
		internal String GetConfigKey()
		{
			const string fieldName = PropertyNames.ConfigKey;
			return GetPropertyValue<string>(fieldName);
		}

		internal String GetConfigValue()
		{
			const string fieldName = PropertyNames.ConfigValue;
			return GetPropertyValue<string>(fieldName);
		}

		#endregion
	}
}
