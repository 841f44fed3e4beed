using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// This class represents a action to invoke a REST method.
	/// </summary>
	public class InvokeRestMethod: SimpleAction
	{
		#region "Code section you need to modify to pass in your parameters and results
		/// <summary>
		/// All user defined tokens that the operation should read or write should exist in this class 
		///	using appropriate attributes to enable the reading of values from targets.
		/// </summary>
		public readonly Tokens InputTokens = new Tokens();

		/// <summary>
		/// This class defines the state information, or variables that the action uses. 
		/// All the information in this class should be marked with reflection attributes 
		/// to define whether the value is required (see <see cref="SourceCode.Install.Package.Actions.Required"/>).
		/// If a value should be returned back to the tool then it should be marked with an 
		/// output parameter (see <see cref="SourceCode.Install.Package.Actions.OutputParameter"/>).
		/// Values that should be passed into the ExecuteAction method must be marked as input parameters 
		/// (see  <see cref="SourceCode.Install.Package.Actions.InputParameter"/>).
		/// </summary>
		public class Tokens: TokenPayload
		{
			/// <summary>
			/// Gets or sets the URI the should be invoked.
			/// </summary>
			/// <value>
			/// The URI.
			/// </value>
			[InputParameter("Uri")]
			public string Uri { get; set; }

			/// <summary>
			/// Gets or sets the subject of the certificate to use for client certificate authentication. 
			/// </summary>
			/// <value>
			/// The subject of the certificate to use for client certificate authentication.
			/// </value>
			[InputParameter("CertificateSubject")]
			public string CertificateSubject { get; set; }

			/// <summary>
			/// Gets or sets the name of the certificate store to search for a certificate with the subject
			/// specified in the CertificateSubject input parameter.
			/// </summary>
			/// <value>
			/// The name of the certificate store to search for a certificate with the required subject
			/// using the CertificateSubject input parameter.
			/// </value>
			[InputParameter("CertificateStore")]
			public string CertificateStore { get; set; }

			/// <summary>
			/// Gets or sets the certificate store location to search for a certificate with the subject
			/// specified in the CertificateSubject input parameter.
			/// </summary>
			/// <value>
			/// The certificate store location to search for a certificate with the subject
			/// specified in the CertificateSubject input parameter.
			/// </value>
			[InputParameter("CertificateLocation")]
			public string CertificateLocation { get; set; }

			/// <summary>
			/// Gets or sets the certificate file to use for client certificate authentication.
			/// </summary>
			/// <value>
			/// The certificate file to use for client certificate authentication.
			/// </value>
			[InputParameter("CertificateFile")]
			public string CertificateFile { get; set; }

			/// <summary>
			/// Gets or sets the password to use for the certificate stored in the <see cref="CertificateFile"/> property.
			/// </summary>
			/// <value>
			/// The password to use for the certificate.
			/// </value>
			[InputParameter("CertificatePassword")]
			public string CertificatePassword { get; set; }

			/// <summary>
			/// Gets or sets the name of the variable token the submitted result should be stored in, without the brackets.
			/// </summary>
			/// <value>
			/// The name of the variable token the submitted result should be stored in without the brackets.
			/// </value>
			[InputParameter("OutputVariableToken")]
			public string OutputVariableToken { get; set; }

			/// <summary>
			/// Gets or sets the JPath to use to parse a JSON result for a specific JSON object.
			/// </summary>
			/// <value>
			/// The JPath to use to parse a JSON result for a specific JSON object.
			/// </value>
			[InputParameter("JPath")]
			public string JPath { get; set; }
		}
		#endregion

		#region "Functional code section
		/// <summary>
		/// Implement the TargetParameters property to return a list of all the target parameters that can be read using the <see cref="TargetParameterCollection">TargetParameterCollection</see>.
		/// </summary>
		/// <value>
		/// The <see cref="TargetParameterCollection">TargetParameterCollection</see> list of parameters that can be used.
		/// </value>
		public override TargetParameterCollection TargetParameters
		{
			// Parameters come from the attributes on Tokens.
			get
			{
				// The Tokens class defines all the required information that should be loaded from the target
				// All the information in that class should marked with parameter attributes for the information to get loaded.
				// This properties should just return the tokens since tokens are self contained.
				return this.InputTokens.TargetParameters;
			}
		}

		/// <summary>
		/// One method should contain the operation you want to execute.
		/// </summary>
		/// <returns><code>true</code> if successful; otherwise <code>false</code>.</returns>
		public override bool Execute()
		{
			try
			{
				// Sends a default request (a GET) to Uri and can store the response body in a user
				// variable.
				var restClient = new RestClient(InputTokens.Uri);

				X509Certificate2 certificate = null;
				// A certificate subject takes priority over a certificate file. With a subject,
				// CertificateStore and CertificateLocation must parse as StoreName and
				// StoreLocation enum names, otherwise Enum.Parse throws.
				if (!string.IsNullOrEmpty(InputTokens.CertificateSubject))
					certificate = Certificates.FindCertificateBySubject(InputTokens.CertificateSubject, (StoreName) Enum.Parse(typeof(StoreName), InputTokens.CertificateStore), (StoreLocation) Enum.Parse(typeof(StoreLocation), InputTokens.CertificateLocation));
				else if (!string.IsNullOrEmpty(InputTokens.CertificateFile))
					certificate = new X509Certificate2(InputTokens.CertificateFile, InputTokens.CertificatePassword, X509KeyStorageFlags.UserKeySet);

				if (certificate != null)
				{
					restClient.ClientCertificates = new X509CertificateCollection(new []{certificate});
				}

				// Only the response body is used. An HTTP error status is not checked here, so an
				// error page can still be stored.
				var result = restClient.Execute(new RestRequest()).Content;

				// An empty response, or no output token, leaves the variable untouched.
				if (!string.IsNullOrEmpty(result) && !string.IsNullOrEmpty(InputTokens.OutputVariableToken))
				{
					if (!string.IsNullOrEmpty(InputTokens.JPath))
					{
						// JObject.Parse needs the response to be a JSON object. A JPath that
						// matches nothing gives null and throws here.
						result = JObject.Parse(result).SelectToken(InputTokens.JPath).ToString();
					}

					// The token name is wrapped in square brackets, so the input must be given
					// without them. For example, "Result" is stored as "[Result]".
					Store.SetVariable($"[{InputTokens.OutputVariableToken}]", result, VariableType.User);
				}
				
			}
			catch (Exception ex)
			{
				// The error is logged and rethrown, so a failed request stops the run instead of
				// returning false.
				Log.WriteError($"Error while running REST request: {ex}");
				throw;
			}

			return true;
		}

		/// <summary>
		/// The populate method is used to set values into your class properties marked with attributes.
		///	including default values and required values. For these values to be loaded the <see cref="TargetParameterCollection">TargetParameterCollection</see> can be used.
		/// This method is called automatically by the console application.
		/// </summary>
		/// <param name="target">This is the target object that can be used to read values from the target.</param>
		/// <returns></returns>
		public override bool Populate(Target target)
		{
			// The Tokens class defines all the required information that should be loaded from the target
			// All the information in that class should marked with parameter attributes for the information to get loaded.
			// This method should just call the Load on the Token and does not require any other code to be inserted into it.
			return this.InputTokens.Load(target);
		}
		#endregion
	}
}
