using System;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
	[Serializable]
	public enum AuthenticationMode
	{
		/// <summary>
		/// Uses the credentials specified on the service instance when executing methods on the service
		/// </summary>
		ServiceAccount,

		/// <summary>
		/// Uses the identity of the caller when executing methods on the service
		/// </summary>
		Impersonate,

		/// <summary>
		/// The SSO property bag is user to exchange username, password and domain to be executed on the service
		/// </summary>
		SSO,

		/// <summary>
		/// A static set of credentials are uses to execute the methods on the service
		/// </summary>
		Static,
        
        /// <summary>
        /// Added last, so the values of the existing members are unchanged. Serialized data stores
        /// these numbers.
        /// </summary>
        OAuth,

        /// <summary>
        /// Windows credentials given on the service instance, with their domain; added after
        /// OAuth so the stored numbers of the others stay.
        /// </summary>
        Windows
	}
}
