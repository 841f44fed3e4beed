using System;
using System.Collections.Generic;
using System.Security.Principal;
using SourceCode.Security.OAuth;
using SourceCode.Security.Web;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Management;

namespace SourceCode.Web.Api.Common.DataContexts
{
	/// <summary>
	/// IDataContext
	/// </summary>
	public interface IDataContext
	{
		/// <summary>
		/// List of labels
		/// </summary>
		IList<string> SecurityLabels { get; }
		/// <summary>
		/// Default label.
		/// </summary>
		string DefaultSecurityLabel { get; }
		/// <summary>
		/// Retrieving a SmartObject
		/// </summary>
		/// <param name="smartObjectName">The SmartObject's Name</param>
		/// <returns></returns>
		SmartObject GetSmartObject(string smartObjectName);
		/// <summary>
		/// Is the specified principal an Admin?
		/// </summary>
		/// <param name="authenticatedUser"></param>
		/// <returns></returns>
		bool IsAdminUser(IPrincipal authenticatedUser);
		/// <summary>
		/// Authenticate the user at the database level
		/// </summary>
		/// <param name="k2Identity"></param>
		/// <returns></returns>
		bool Authenticate(K2AuthenticationIdentity k2Identity);
		/// <summary>
		/// Returns the current environment ID
		/// </summary>
		Guid GetEnvironmentID();
		/// <summary>
		/// Gets the OAuth Validation resources
		/// </summary>
		/// <returns></returns>
		List<OAuthResource> GetOAuthValidationResources();
		/// <summary>
		/// Run certain actions with elevated ApplicationPool privileges.
		/// </summary>
		/// <param name="action">An Action delegate that returns no value.</param>
		void RunAsAppPool(Action action);
		/// <summary>
		/// Tries to read the API settings. Sets out variables to the values retrieved.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="corsSettings"></param>
		/// <returns></returns>
		bool TryGetApiSettings(out Dictionary<string, string> settings, out ApiCorsSettings corsSettings);
		/// <summary>
		/// This just adds the label to the username in a specific format for the host server.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="label"></param>
		/// <returns></returns>
		string FormatUsername(string name, string label);
		/// <summary>
		/// Tries to read the general settings.
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		bool TryGetGeneralSettings(out Dictionary<string, string> settings);
		/// <summary>
		/// Tries to read the CORS settings.
		/// </summary>
		/// <param name="settings"></param>
		/// <returns></returns>
		bool TryGetCorsSettings(out ApiCorsSettings settings);
		/// <summary>
		/// Is the specified API token valid?
		/// </summary>
		/// <param name="token"></param>
		/// <returns></returns>
		bool ValidateApiToken(string token);
	}
}
