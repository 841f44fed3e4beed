/*
 * Holds the connection settings that derived payloads share and turns them into a
 * ConfigurationClient through GetClient. Properties are bound by their InputParameter names, and
 * the Default values supply endpoint, environment and password when none is given. GetClient
 * chooses the credential by precedence: thumbprint first, then certificate file with password,
 * then no certificate at all.
 */
namespace SourceCode.Install.Package.Actions.K2
{
	using Configuration.Client;
	using Install.Logging;
	using Install.Security;
	using System;

	public abstract class ConfigurationEndpointPayload : TokenPayload
	{
		[InputParameter("Endpoint")]
		[Default("[CONFIGURATION_ENDPOINT]")]
		public string Endpoint { get; set; }

		[InputParameter("EnvironmentId")]
		[Default("[ENV_ID]")]
		public string EnvironmentId { get; set; }

		[InputParameter("CertificateThumbprint")]
		public string CertificateThumbprint { get; set; }

		[InputParameter("CertificateFile")]
		public string CertificateFile { get; set; }

		[InputParameter("CertificatePassword")]
		[Default("")]
		public string CertificatePassword { get; set; }

		/// <summary>
		/// In every branch Endpoint must parse as a Uri and EnvironmentId as a Guid; a null or
		/// malformed value throws from those constructors before any client is created.
		/// </summary>
		public ConfigurationClient GetClient()
		{
			Log.Write("Get client for given connection");
			Log.Write($"Endpoint: {Endpoint}");
			Log.Write($"EnvironmentId: {EnvironmentId}");

			if (!string.IsNullOrEmpty(CertificateThumbprint))
			{
				Log.Write($"Using thumbprint: {CertificateThumbprint}");
				return ConfigurationClient.Create(new Uri(Endpoint), new Guid(EnvironmentId), Certificates.FindCertificate(CertificateThumbprint));
			}

			if (!string.IsNullOrEmpty(CertificateFile))
			{
				Log.Write($"Using cert: {CertificateFile}");
				Log.WriteDebug($"Using password: {(string.IsNullOrEmpty(CertificatePassword) ? "<none>" : "********")}");
				return ConfigurationClient.Create(new Uri(Endpoint), new Guid(EnvironmentId), CertificateFile, CertificatePassword);
			}

			return ConfigurationClient.Create(new Uri(Endpoint), new Guid(EnvironmentId));
		}
	}
}
