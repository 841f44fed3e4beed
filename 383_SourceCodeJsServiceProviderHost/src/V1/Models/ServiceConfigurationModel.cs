/*
 * Builds a service configuration entry either from a domain model, checking its fields on the way,
 * or from plain values without any checks.
 */
using System;
using SourceCode.JsServiceProvider.Domain.Models;
using SourceCode.JsServiceProvider.Host.Extensions;
using SourceCode.JsServiceProvider.Host.Properties;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	public class ServiceConfigurationModel
	{
		public string SystemName { get; set; }

		public string DisplayName { get; set; }
		
		public ServiceValueTypeModel Type { get; set; }
		
		public string ExtendedType { get; set; }
		
		public bool Required { get; set; }

		public string Value { get; set; }

		public ServiceConfigurationModel() {}

		/// <summary>
		/// Checks run in order: display name, then type, then extended type. Each failure throws
		/// with the field name and SystemName, which is why SystemName is assigned first.
		/// </summary>
		public ServiceConfigurationModel(IConfigurationModel configuration)
		{
			SystemName = configuration.SystemName;

			if (string.IsNullOrEmpty(configuration.DisplayName))
			{
				throw new Exception(
					string.Format(
						Resources.ServiceKeyFieldRequiredException,
						"displayName",
						SystemName
					)
				);
			}

			DisplayName = configuration.DisplayName;
			Value = configuration.Value;
			// A missing Required flag counts as false.
			Required = configuration.Required ?? false;

			if (!Enum.IsDefined(typeof(ServiceKeyType), configuration.Type))
			{
				throw new Exception(
					string.Format(
						Resources.ServiceKeyFieldRequiredException,
						"type",
						SystemName
					)
				);
			}
			
			// The enum member's name, not its number, is passed to ToServiceValueTypeModel
			// together with SystemName.
			Type = configuration.Type
				.ToString()
				.ToServiceValueTypeModel(SystemName);

			// Only the Extended type demands an extended type name. For other types ExtendedType
			// is copied as given, possibly null.
			if (string.IsNullOrEmpty(configuration.ExtendedType) && Type == ServiceValueTypeModel.Extended)
			{
				throw new Exception(
					string.Format(
						Resources.ServiceKeyWithoutBasicTypeFieldRequiredException,
						"extendedType",
						SystemName
					)
				);
			}

			ExtendedType = configuration.ExtendedType;
		}

		/// <summary>
		/// Nothing is checked here: displayName and extendedType are stored as passed, and Value
		/// stays null.
		/// </summary>
		public ServiceConfigurationModel(string systemName, string displayName, bool required, string type, string extendedType = null)
		{
			SystemName = systemName;
			DisplayName = displayName;
			Required = required;
			Type = type.ToServiceValueTypeModel(systemName);
			ExtendedType = extendedType;
		}
	}
}
