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
	/// Definition of the ProviderType service object
	/// </summary>
	class ProviderType : BaseServiceObject
	{
		/// <summary>
		/// Stored on the registered service object as its version string.
		/// </summary>
		private const Int32 Version = 1;

		/// <summary>
		/// InstanceServiceObject looks the object up by this exact name.
		/// </summary>
		public const string Name = "com_K2_System_Sync_ProviderType";

		#region Service Object Setup

		/// <summary>
		/// Creates a new instance of ProviderType
		/// </summary>
		/// <param name="service">A reference to the parent Service this service object is associated with</param>
		public ProviderType(Service service) : base(service) { }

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
			/// These names are the host property names and the typed column names used in
			/// ListProviderTypes.
			/// </summary>
			public const string ProviderTypeId = "ProviderTypeId";
			public const string ProviderTypeType = "ProviderTypeType";
			public const string ProviderTypeExecutingType = "ProviderTypeExecutingType";
		}

		/// <summary>
		/// The methods exposed by the ProviderType service object
		/// </summary>
		internal enum ProviderTypeMethods
		{
			/// <summary>
			/// The only method this object exposes; Execute rejects every other name.
			/// </summary>
			ListProviderTypes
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
			ServiceObjectBuilder<ProviderTypeMethods> soBuilderProviderType =
				new ServiceObjectBuilder<ProviderTypeMethods>(
					Name,
					Resources.ProviderTypeDisplayName,
					Resources.ProviderTypeDescription).WithServiceType("SyncService")
				// Add Properties
				.WithProperty(PropertyNames.ProviderTypeId, SoType.Number, Resources.ProviderType_PropertyDisplayName_Id)
				.WithProperty(PropertyNames.ProviderTypeType, SoType.Text, Resources.ProviderType_PropertyDisplayName_Type)
				.WithProperty(PropertyNames.ProviderTypeExecutingType, SoType.Text, Resources.ProviderType_PropertyDisplayName_ExecutingType)

				// Add methods
				// ListProviderTypes
				.WithMethodBuilder(ProviderTypeMethods.ListProviderTypes, MethodType.List)
				.WithReturn(PropertyNames.ProviderTypeId)
				.WithReturn(PropertyNames.ProviderTypeType)
				.WithReturn(PropertyNames.ProviderTypeExecutingType)
				.EndMethod();

			// Set version
			soBuilderProviderType.Service.Version = Version.ToString();

			// Create the ServiceObject
			service.ServiceObjects.Create(soBuilderProviderType.Service);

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
			ProviderTypeMethods serviceObjectMethod;
			// A method name that is not a member fails here with the formatted message.
			if (!Enum.TryParse(method, true, out serviceObjectMethod))
				throw new NotImplementedException(string.Format(Resources.ServiceObjectMethodNotImplemented, method, Name));

			// Execute the method
			switch (serviceObjectMethod)
			{
				case ProviderTypeMethods.ListProviderTypes:
					ListProviderTypes();
					break;
				default:
					// Reached by a numeric method string that parses to a value with no member.
					throw new NotImplementedException(method);
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Gets the list of registered provider types
		/// </summary>
		internal void ListProviderTypes()
		{
			// Typed columns make the table coerce each cell, so Id must convert to int and Type
			// and ExecutingType to string.
			ExecuteMethod(returnValues =>
			{
				// No inputs are read, so every call returns the full list.
				IEnumerable<IProviderType> providerTypes = _service.SyncService.ListProviderTypes();

				// Add the result instances into the dataset to return it to the caller
				if (providerTypes != null)
				{
					foreach (IProviderType providerType in providerTypes)
					{
						// Null entries are skipped, so a null sequence or all-null entries gives
						// an empty result.
						if (providerType != null)
						{
							returnValues.Rows.Add(providerType.Id, providerType.Type, providerType.ExecutingType);
						}
					}
				}
			},
			new DataColumn(PropertyNames.ProviderTypeId, typeof(int)),
			new DataColumn(PropertyNames.ProviderTypeType, typeof(string)),
			new DataColumn(PropertyNames.ProviderTypeExecutingType, typeof(string)));
		}

		#endregion

		/// <summary>
		/// Reads ProviderTypeId as an int input; no method declares that input.
		/// </summary>
		internal int GetProviderTypeId()
		{
			const string fieldName = PropertyNames.ProviderTypeId;
			return GetPropertyValue<int>(fieldName);
		}
	}
}
