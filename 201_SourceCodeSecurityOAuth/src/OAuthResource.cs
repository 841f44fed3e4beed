using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SourceCode.Security.OAuth
{
	/// <summary>
	/// OAuth2 Resource Object used by databases and clients.
	/// </summary>
	[Serializable]
	public class OAuthResource
	{
		/// <summary>
		/// Initializes a new instance of the OAuthResource class.
		/// </summary>
		public OAuthResource()
		{
			// The dictionaries start empty rather than null so callers can add or look up values
			// without a null check.
			ResourceID = Guid.Empty;
			AuthorizationValues = new Dictionary<string, OAuthResourceValue>();
			TokenValues = new Dictionary<string, OAuthResourceValue>();
			RefreshValues = new Dictionary<string, OAuthResourceValue>();
		}

		/// <summary>
		/// Gets or sets the Resource ID for the resource.
		/// </summary>
		public Guid ResourceID { get; set; }

		/// <summary>
		/// Gets or sets the Name for the Resource.
		/// </summary>
		public string ResourceName { get; set; }

		/// <summary>
		/// Gets or sets the Resource Type of the resource.
		/// </summary>
		public string ResourceType { get; set; }

		/// <summary>
		/// Gets or sets the Authorization Endpoint used by this token for authorization.
		/// </summary>
		public string AuthorizationEndpoint { get; set; }

		/// <summary>
		/// Gets or sets the Token Endpoint used by this token for retrieving tokens.
		/// </summary>
		public string TokenEndpoint { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Endpoint used by this token for retrieving new tokens.
		/// </summary>
		public string RefreshTokenEndpoint { get; set; }

		/// <summary>
		/// Gets or sets the Metadata Endpoint used by this token for quering metadata.
		/// </summary>
		public string MetadataEndpoint { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the Authorization End-Point is a URL or a reference to the Host Server
		/// authorization end point.
		/// </summary>
		public bool UseHostServerAuthorizationEndpoint { get; set; }

		/// <summary>
		/// Gets or sets the Host Server Authorization End-Point Reference, this is mainly used for things that have not cloud
		/// back links (SAP) but need to use the host servers authorize access URL to make the provider loopback the response.
		/// </summary>
		public string HostServerAuthorizationEndpoint { get; set; }

		/// <summary>
		/// Gets or sets the Host server application only authorization end-point reference.
		/// </summary>
		public string HostServerAppOnlyAuthorizationEndpoint { get; set; }

		/// <summary>
		/// Gets or sets any Xml Extension data that was added to the resource.
		/// </summary>
		public string Extension { get; set; }

		/// <summary>
		/// Gets or sets the Authorization Values dictionary.
		/// </summary>
		public Dictionary<string, OAuthResourceValue> AuthorizationValues { get; set; }

		/// <summary>
		/// Gets or sets the Token Values dictionary.
		/// </summary>
		public Dictionary<string, OAuthResourceValue> TokenValues { get; set; }

		/// <summary>
		/// Gets or sets the Refresh Token Values dictionary.
		/// </summary>
		public Dictionary<string, OAuthResourceValue> RefreshValues { get; set; }

		#region Methods

		/// <summary>
		/// This is a special case for getting application only client secret from the HostServer for use with SAP
		/// </summary>
		/// <param name="clientID">Client ID required to get the correct secret</param>
		/// <returns>AppOnly Client Secret</returns>
		public string GetClientSecret(string clientID)
		{
			// Null is returned when the host server refuses the call, since WebException is
			// swallowed below.
			string clientSecret = null;
			// The client ID is sent as the raw form body, with no field name and no URL encoding.
			byte[] byteArray = Encoding.UTF8.GetBytes(clientID);
			HttpWebResponse response = null;
			Stream dataStream = null;
			StreamReader reader = null;
			try
			{
				// Create HTTP Request.
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(HostServerAppOnlyAuthorizationEndpoint+ "/appOnly");
				request.UserAgent = "K2 Code";
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = byteArray.Length;
				// The call authenticates as the current process or impersonated Windows identity.
				request.UseDefaultCredentials = true;

				// Write Data
				Stream dataStream1 = request.GetRequestStream();
				dataStream1.Write(byteArray, 0, byteArray.Length);
				dataStream1.Close();

				// Get Response
				response = (HttpWebResponse)request.GetResponse();
				dataStream = response.GetResponseStream();
				reader = new StreamReader(dataStream);
				clientSecret = reader.ReadToEnd();
				// A JSON string reply arrives wrapped in quotes; this strips every quote
				// character, not just the outer pair.
				if (clientSecret.StartsWith("\""))
				{
					clientSecret = clientSecret.Replace("\"", "");
				}
			}
			// This can happen for auth errors.
			catch (WebException)
			{}
			finally
			{
				// Closing in reverse order of opening; each is guarded because an early failure
				// leaves later ones null.
				if (reader != null)
				{
					reader.Close();
				}
				if (dataStream != null)
				{
					dataStream.Close();
				}
				if (response != null)
				{
					response.Close();
				}
			}
			return clientSecret;
		}

		/// <summary>
		/// Handles the web exception.
		/// </summary>
		/// <param name="e">The WebException e.</param>
		/// <returns>OAuth Error object.</returns>
		public static OAuthError HandleWebException(WebException e)
		{
			// e.Response is null for failures with no HTTP reply, such as DNS or connection
			// errors, and the cast below assumes an HTTP response.
			if (e.Response == null)
			{
				return new OAuthError { Message = e.Message };
			}
			using (WebResponse resp = e.Response)
			{
				Console.WriteLine(@"HTTP RESPONSE: " + ((HttpWebResponse) resp).StatusDescription);
				Console.WriteLine("HEADERS:");
				foreach (string k in resp.Headers)
				{
					Console.WriteLine($"\t{k}: {resp.Headers[k]}");
				}

				HttpWebResponse x = (HttpWebResponse) resp;
				Console.WriteLine(@"Error code: {0}", x.StatusCode);
				using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
				{
					// Read Json to Object.
					OAuthError oAuthError = OAuthError.ReadJsonToObject(reader.ReadToEnd());
					reader.Close();
					resp.Close();
					return oAuthError;
				}
			}
		}

		/// <summary>
		/// Gets the resource value.
		/// </summary>
		/// <typeparam name="T">The type for the value.</typeparam>
		/// <param name="resourceValues">The resource values dictionary.</param>
		/// <param name="key">The key.</param>
		/// <returns>Typed result.</returns>
		public static T GetResourceValue<T>(Dictionary<string, OAuthResourceValue> resourceValues, string key)
		{
			// This overload treats the key as required, so a missing key throws instead of
			// returning default(T).
			return GetResourceValue<T>(resourceValues, key, true, default(T));
		}

		/// <summary>
		/// Gets the resource value.
		/// </summary>
		/// <typeparam name="T">The type for the value.</typeparam>
		/// <param name="resourceValues">The resource values dictionary.</param>
		/// <param name="key">The key.</param>
		/// <param name="required">Value required or not.</param>
		/// <param name="defaultValue">The default value.</param>
		/// <returns>Typed result.</returns>
		public static T GetResourceValue<T>(Dictionary<string, OAuthResourceValue> resourceValues, string key, bool required, object defaultValue)
		{
			// defaultValue must be null or already of type T; the cast throws InvalidCastException
			// otherwise, even when the key exists.
			T result = (T) defaultValue;
			OAuthResourceValue resourceValue = null;

			// Check for The Parameter
			if (resourceValues == null)
				throw new Exception("Resource Values not found");
			// Key lookup follows the comparer the dictionary was built with, which is
			// case-sensitive for the ones created in the constructor.
			if (resourceValues.TryGetValue(key, out resourceValue))
			{
				try
				{
					// ChangeType uses the current culture, so numbers and dates are parsed with
					// the server locale; a null Value gives null for reference types and throws
					// for value types.
					result = (T) Convert.ChangeType(resourceValue.Value, typeof(T));
				}
				catch (Exception e)
				{
					throw new Exception($@"Error converting Resource Value {key}.", e);
				}
			}
			else if (required)
			{
				throw new Exception($@"The given Resource Value, {key}, was not found.");
			}
			return result;
		}

		/// <summary>
		/// Render object name.
		/// </summary>
		/// <returns>The name.</returns>
		public override string ToString()
		{
			return ResourceName;
		}

		#endregion
	}
}
