using System;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
	/// <remarks>
	/// MethodType is a string instead of enum to preserve information from methods with types that no longer exist to smart object service helper.
	/// Entity is not used in the broker, so it's also a string. <seealso cref="SourceCode.SmartObjects.Services.ServiceSDK.Objects.MethodMetaData.ServiceProperties"/>
	/// </remarks>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public sealed class RestMethodAttribute : Attribute
	{
		/// <summary>
		/// Kept as a string; the broker itself does not read it.
		/// </summary>
		public string Entity { get; set; }

		public string MethodName { get; set; }

		/// <summary>
		/// Not validated against MethodType, so values with no matching enum member survive.
		/// </summary>
		public string MethodType { get; set; }
	}
}
