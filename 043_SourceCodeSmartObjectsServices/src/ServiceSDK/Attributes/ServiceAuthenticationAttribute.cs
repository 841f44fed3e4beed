/*
 * Attaches one authentication key and value to an assembly. Without AllowMultiple, only one
 * instance may be applied per assembly.
 */
using System;
namespace SourceCode.SmartObjects.Services.ServiceSDK.Attributes
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class ServiceAuthenticationAttribute : Attribute
	{
		private string _key;
		private string _value;

		public ServiceAuthenticationAttribute(string key, string value)
		{
			_key = key;
			_value = value;
		}

		public string Key
		{
			get
			{
				return _key;
			}
		}

		public string Value
		{
			get
			{
				return _value;
			}
		}
	}
}
