using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Sync.Properties;
using SourceCode.Sync.Interfaces;

namespace SourceCode.SmartObjects.Services.Sync.ServiceObjects
{
	/// <summary>
	/// Definition of the ProviderInstance service object
	/// </summary>
	class ProviderInstance : BaseServiceObject
	{
		/// <summary>
		/// Stored on the registered service object as its version string, so changing it changes
		/// what the host records for this object.
		/// </summary>
		private const Int32 Version = 1;

		/// <summary>
		/// The host looks this object up by this exact name in InstanceServiceObject, so renaming
		/// it breaks that lookup for any object already registered.
		/// </summary>
		public const string Name = "com_K2_System_Sync_ProviderInstance";

		#region Service Object Setup

		/// <summary>
		/// Creates a new instance of ProviderInstance
		/// </summary>
		/// <param name="service">A reference to the parent Service this service object is associated with</param>
		public ProviderInstance(Service service) : base(service) { }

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
			/// <summary>
			/// These strings are the property names the host sees and the column names of the
			/// returned rows, so each must match the names used in DescribeSchema and
			/// ExecuteMethod.
			/// </summary>
			public const string ProviderInstanceId = "ProviderInstanceId";
			public const string ProviderInstanceName = "ProviderInstanceName";
			public const string ProviderId = "ProviderId";
			public const string ProviderName = "ProviderName";
			public const string SyncState = "SyncState";
			public const string Enabled = "Enabled";
			public const string ActiveServerId = "ActiveServerId";
			public const string SyncIntervalMinutes = "SyncIntervalMinutes";
			public const string LastSync = "LastSync";
		}
		
		/// <summary>
		/// The methods exposed by the ProviderInstance service object
		/// </summary>
		internal enum ProviderInstanceMethods
		{
			/// <summary>
			/// Execute parses the host's method name case-insensitively into these members, so each
			/// name must match the method name given to the builder.
			/// </summary>
			AddProviderInstance,
			UpdateProviderInstanceStatus,
			DeleteProviderInstance,
			GetProviderInstance,
			ListProviderInstances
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
			// serviceFolders is checked here but not used below; removing the check would let a
			// null through without an error.
			if (serviceFolders == null) {throw new ArgumentNullException("serviceFolders");}

			#region ServiceObject Definition

			// Create Service Object
			ServiceObjectBuilder<ProviderInstanceMethods> soBuilderProviderInstance =
				new ServiceObjectBuilder<ProviderInstanceMethods>(
					Name,
					Resources.ProviderInstanceDisplayName,
					Resources.ProviderInstanceDescription).WithServiceType("SyncService")
				// Add Properties
				.WithProperty(PropertyNames.ProviderId, SoType.Number)
				.WithProperty(PropertyNames.ProviderInstanceId, SoType.Number)
				.WithProperty(PropertyNames.ProviderInstanceName, SoType.Text)
				.WithProperty(PropertyNames.ProviderName, SoType.Text)
				.WithProperty(PropertyNames.SyncState, SoType.Text)
				.WithProperty(PropertyNames.Enabled, SoType.YesNo)
				.WithProperty(PropertyNames.ActiveServerId, SoType.Number)
				.WithProperty(PropertyNames.SyncIntervalMinutes, SoType.Number)
				.WithProperty(PropertyNames.LastSync, SoType.DateTime)

				// Add methods
				// DeleteProviderInstance
				.WithMethodBuilder(ProviderInstanceMethods.DeleteProviderInstance, MethodType.Delete)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.ProviderName)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.EndMethod()

				// ListProviderInstances
				.WithMethodBuilder(ProviderInstanceMethods.ListProviderInstances, MethodType.List)
				.WithReturn(PropertyNames.ProviderInstanceId)
				.WithReturn(PropertyNames.ProviderId)
				.WithReturn(PropertyNames.SyncState)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.ActiveServerId)
				.WithReturn(PropertyNames.Enabled)
				.WithReturn(PropertyNames.SyncIntervalMinutes)
				.WithReturn(PropertyNames.LastSync)
				.EndMethod()

				// AddProviderInstance
				.WithMethodBuilder(ProviderInstanceMethods.AddProviderInstance, MethodType.Execute)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithInput(true, PropertyNames.Enabled)
				.WithReturn(PropertyNames.ProviderInstanceId)
				.WithReturn(PropertyNames.ProviderId)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.SyncState)
				.WithReturn(PropertyNames.ActiveServerId)
				.WithReturn(PropertyNames.Enabled)
				.EndMethod()

				// GetProviderInstance
				.WithMethodBuilder(ProviderInstanceMethods.GetProviderInstance, MethodType.Read)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.ProviderInstanceId)
				.WithReturn(PropertyNames.ProviderId)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.SyncState)
				.WithReturn(PropertyNames.ActiveServerId)
				.WithReturn(PropertyNames.Enabled)
				.WithReturn(PropertyNames.SyncIntervalMinutes)
				.WithReturn(PropertyNames.LastSync)
				.EndMethod()

				// UpdateProviderInstanceStatus
				.WithMethodBuilder(ProviderInstanceMethods.UpdateProviderInstanceStatus, MethodType.Update)
				.WithInput(true, PropertyNames.ProviderName)
				.WithInput(false, PropertyNames.ProviderInstanceName)
				.WithInput(true, PropertyNames.Enabled)
				.WithReturn(PropertyNames.ProviderInstanceId)
				.WithReturn(PropertyNames.ProviderId)
				.WithReturn(PropertyNames.ProviderInstanceName)
				.WithReturn(PropertyNames.SyncState)
				.WithReturn(PropertyNames.ActiveServerId)
				.WithReturn(PropertyNames.Enabled)
				.WithReturn(PropertyNames.SyncIntervalMinutes)
				.WithReturn(PropertyNames.LastSync)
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
			ProviderInstanceMethods serviceObjectMethod;
			// Any name that is not a member, in any letter case, fails here with the formatted
			// message, before the switch is reached.
			if (!Enum.TryParse(method, true, out serviceObjectMethod))
				throw new NotImplementedException(string.Format(Resources.ServiceObjectMethodNotImplemented, method, ProviderInstance.Name));

			// Execute the method
			switch (serviceObjectMethod)
			{
				case ProviderInstanceMethods.AddProviderInstance:
					AddProviderInstance();
					break;
				case ProviderInstanceMethods.UpdateProviderInstanceStatus:
					UpdateProviderInstanceStatus();
					break;
				case ProviderInstanceMethods.DeleteProviderInstance:
					DeleteProviderInstance();
					break;
				case ProviderInstanceMethods.GetProviderInstance:
					GetProviderInstance();
					break;
				case ProviderInstanceMethods.ListProviderInstances:
					ListProviderInstances();
					break;
				default:
					// Reached only by a member added to the enum without a case above;
					// Enum.TryParse also accepts numeric strings such as "7" that name no member.
					throw new NotImplementedException(method);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Creates a <see cref="IProviderInstance"/>
		/// </summary>
		internal void AddProviderInstance()
		{
			// The column names after the lambda set the order of the returned row, so the values
			// passed to Rows.Add must keep that same order of six.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// This getter turns a blank name into an empty string, so the check below rejects
				// a missing instance name as well as a whitespace one.
				string providerInstanceName = GetProviderInstanceName();
				// Reading a bool treats a missing Enabled value according to GetPropertyValue,
				// which is not shown here.
				bool enabled = GetEnabled();

				// Validate parameters
				if (string.IsNullOrWhiteSpace(providerName))
				{
					// Unlike the update, delete and get methods, adding also needs an instance
					// name, so both names are checked.
					throw new ArgumentNullException("providerName");
				}
				if (string.IsNullOrWhiteSpace(providerInstanceName))
				{
					throw new ArgumentNullException("providerInstanceName");
				}

				// Add the provider instance
				IProviderInstance providerInstance = _service.SyncService.AddProviderInstance(providerName, providerInstanceName, enabled);

				// Add the resulting instance into the dataset to return it to the caller
				returnValues.Rows.Add(
					providerInstance.Id, 
					providerInstance.ProviderId, 
					providerInstance.Name, 
					providerInstance.SyncState, 
					providerInstance.ActiveServerId, 
					providerInstance.Enabled);

			}, 
			PropertyNames.ProviderInstanceId,
			PropertyNames.ProviderId,
			PropertyNames.ProviderInstanceName,
			PropertyNames.SyncState,
			PropertyNames.ActiveServerId,
			PropertyNames.Enabled);
		}

		/// <summary>
		/// Updates the status of an existing <see cref="IProviderInstance"/>
		/// </summary>
		internal void UpdateProviderInstanceStatus()
		{
			// Eight columns are declared, so the row below must supply all eight values in this
			// order.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// No check follows for the instance name, so an empty string is passed on to the
				// sync service when none was given.
				string providerInstanceName = GetProviderInstanceName();
				bool enabled = GetEnabled();

				// Validate parameters
				if (string.IsNullOrWhiteSpace(providerName))
				{
					// A null or whitespace provider name fails here before the sync service is
					// called.
					throw new ArgumentNullException("providerName");
				}

				// Update the status
				IProviderInstance providerInstance = _service.SyncService.UpdateProviderInstanceStatus(providerName, providerInstanceName, enabled);

				// Add the resulting instance into the dataset to return it to the caller
				returnValues.Rows.Add(
					providerInstance.Id, 
					providerInstance.ProviderId, 
					providerInstance.Name, 
					providerInstance.SyncState, 
					providerInstance.ActiveServerId, 
					providerInstance.Enabled, 
					providerInstance.SyncIntervalMinutes, 
					providerInstance.LastSyncDateOffset.HasValue ? providerInstance.LastSyncDateOffset.Value.DateTime.ToString() : String.Empty);

			}, 
			PropertyNames.ProviderInstanceId,
			PropertyNames.ProviderId,
			PropertyNames.ProviderInstanceName,
			PropertyNames.SyncState,
			PropertyNames.ActiveServerId,
			PropertyNames.Enabled,
			PropertyNames.SyncIntervalMinutes,
			PropertyNames.LastSync);
		}

		/// <summary>
		/// Deletes an existing <see cref="IProviderInstance"/>
		/// </summary>
		internal void DeleteProviderInstance()
		{
			// Returns the names as given, not as stored, since the sync service returns nothing
			// here.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// May be empty; the sync service receives an empty string rather than null.
				string providerInstanceName = GetProviderInstanceName();

				// Validate parameters
				if (String.IsNullOrWhiteSpace(providerName))
				{
					// Only the provider name is required, matching the inputs declared for this
					// method in DescribeSchema.
					throw new ArgumentNullException("providerName");
				}

				// Delete the provider instance
				_service.SyncService.DeleteProviderInstance(providerName, providerInstanceName);

				// Add the deleted names into the dataset to return them to the caller
				returnValues.Rows.Add(providerName, providerInstanceName);

			}, 
			PropertyNames.ProviderName,
			PropertyNames.ProviderInstanceName);
		}

		/// <summary>
		/// Gets an existing <see cref="IProviderInstance"/>
		/// </summary>
		internal void GetProviderInstance()
		{
			// Returns no row when the sync service returns null, so the caller gets an empty
			// result instead of an error.
			ExecuteMethod(returnValues =>
			{
				// Read in parameters
				string providerName = GetProviderName();
				// An empty string is passed on when no instance name was given.
				string instanceName = GetProviderInstanceName();

				// Validate parameters
				if (string.IsNullOrWhiteSpace(providerName))
				{
					// Checked after both reads, so a missing provider name fails before the
					// lookup.
					throw new ArgumentNullException("providerName");
				}

				// Get the instance
				IProviderInstance providerInstance = _service.SyncService.GetProviderInstance(providerName, instanceName);

				// Add the resulting instance into the dataset to return it to the caller
				if (providerInstance != null)
				{
					// Passes the raw LastSyncDateOffset here, whereas the list method converts it
					// to a UTC DateTime and the update method to a string.
					returnValues.Rows.Add(
						providerInstance.Id,
						providerInstance.ProviderId,
						providerInstance.Name,
						providerInstance.SyncState,
						providerInstance.ActiveServerId,
						providerInstance.Enabled,
						providerInstance.SyncIntervalMinutes,
						providerInstance.LastSyncDateOffset);
				}

			},
			PropertyNames.ProviderInstanceId,
			PropertyNames.ProviderId,
			PropertyNames.ProviderInstanceName,
			PropertyNames.SyncState,
			PropertyNames.ActiveServerId,
			PropertyNames.Enabled,
			PropertyNames.SyncIntervalMinutes,
			PropertyNames.LastSync);
		}
		
		/// <summary>
		/// Lists the provider instances
		/// </summary>
		internal void ListProviderInstances()
		{
			// The typed columns make the table coerce each value, so LastSync must be a DateTime
			// or null, not a DateTimeOffset.
			ExecuteMethod(returnValues =>
			{
				// Get the instances
				IEnumerable<IProviderInstance> providerInstances = _service.SyncService.ListProviderInstances();

				// Add the result instances into the dataset to return it to the caller
				if (providerInstances != null)
				{
					// A null sequence from the sync service yields an empty result instead of an
					// exception.
					foreach (IProviderInstance providerInstance in providerInstances)
					{
						// Null entries are skipped, so the row count can be less than the sequence
						// count.
						if (providerInstance != null)
						{
							// A missing last sync time becomes a null cell through the ?.
							// operator, and the table stores it as DBNull.
							returnValues.Rows.Add(
								providerInstance.Id,
								providerInstance.ProviderId,
								providerInstance.Name,
								providerInstance.SyncState,
								providerInstance.ActiveServerId,
								providerInstance.Enabled,
								providerInstance.SyncIntervalMinutes,
								providerInstance.LastSyncDateOffset?.UtcDateTime);
						}
					}
				}

			},
			new DataColumn(PropertyNames.ProviderInstanceId, typeof(int)),
			new DataColumn(PropertyNames.ProviderId, typeof(int)),
			new DataColumn(PropertyNames.ProviderInstanceName, typeof(string)),
			new DataColumn(PropertyNames.SyncState, typeof(string)),
			new DataColumn(PropertyNames.ActiveServerId, typeof(int)),
			new DataColumn(PropertyNames.Enabled, typeof(bool)),
			new DataColumn(PropertyNames.SyncIntervalMinutes, typeof(int)),
			new DataColumn(PropertyNames.LastSync, typeof(DateTime)));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Normalises null and whitespace input to an empty string, so callers never receive null
		/// from this getter.
		/// </summary>
		internal String GetProviderInstanceName()
		{
			// Must equal the input name declared in DescribeSchema, or the value is never found.
			const String fieldName = PropertyNames.ProviderInstanceName;
			String value = GetPropertyValue<String>(fieldName);

			// For example "  " and null both become "", while " a " is returned with its spaces.
			return String.IsNullOrWhiteSpace(value) ? String.Empty : value;
		}

		/// <summary>
		/// May return null; each caller checks the result itself before use.
		/// </summary>
		internal String GetProviderName()
		{
			const string fieldName = PropertyNames.ProviderName;
			return GetPropertyValue<string>(fieldName);
		}

		/// <summary>
		/// Both add and update declare Enabled as a required input, so it is normally present.
		/// </summary>
		internal bool GetEnabled()
		{
			const string fieldName = PropertyNames.Enabled;
			return GetPropertyValue<bool>(fieldName);
		}

		/// <summary>
		/// Nullable so that a missing server id comes back as null, not zero.
		/// </summary>
		internal int? GetActiveServerId()
		{
			const string fieldName = PropertyNames.ActiveServerId;
			return GetPropertyValue<int?>(fieldName);
		}

		#endregion
	}
}
