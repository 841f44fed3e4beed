/*
 * Decides whether an environment field may be used, allowing every type when a config switch is on
 * and otherwise blocking a fixed set of type ids.
 */
using System;
using System.Configuration;
using System.Xml;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Forms.Utilities
{
	public class EnvironmentFieldHelper
	{
		private static bool? _allowSensitiveEnvironmentFields;

		internal static bool AllowSensitiveEnvironmentFields
		{
			get
			{
				if (!_allowSensitiveEnvironmentFields.HasValue)
				{
					// A missing setting counts as false. The value is lower-cased because
					// XmlConvert.ToBoolean accepts only lower-case "true" or "false" (or "1" or
					// "0"). The result is cached until the setter replaces it.
					_allowSensitiveEnvironmentFields = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.AllowSensitiveEnvironmentFields"] ?? false.ToString()).ToLowerInvariant());
				}
				return _allowSensitiveEnvironmentFields.Value;
			}
			set { _allowSensitiveEnvironmentFields = value; }
		}

		public static bool EnvironmentFieldTypeAllowed(EnvironmentField field)
		{
			if (AllowSensitiveEnvironmentFields)
			{
				return true;
			}

			// Ids are upper-cased first, so case does not matter. A null id skips every case and
			// is allowed.
			switch (field.FieldTypeId?.ToUpperInvariant())
			{
				case "19DD6103-95A9-4F3A-88CF-7895642FE10B":
				case "92DA5683-F208-4731-99ED-CF90F6FFC9C8":
				case "6ACEC7B7-C52D-43BA-B08E-C886B8828AFB":
				case "96D7DCE5-C397-4E81-8B6E-8607AD12E13D":
				case "6B03DB1F-F477-41A7-A101-942DD81E2326":
				case "6D20200E-547D-491F-8122-7E4D34274421":

					return false;
			}
			return true;
		}
	}
}
