/*
 * Keeps a server connection string as an environment field and derives the host name and port from
 * it. The base class's Value reaches the ConnectionString setter through
 * InitializeCustomProperties, and the setter strips spaces and parses the result.
 * CreateValueFromCustomProperties returns the stored string. OnValidate rejects a string that has
 * any forbidden character or that the builder cannot parse.
 */
using System;
using System.Runtime.Serialization;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.Forms.Properties;

namespace SourceCode.Workflow.Plugins.Forms.Environment
{
	/// <summary>
	/// FormsServerField
	/// </summary>
	[Serializable()]
	public sealed class FormsServerField : EnvironmentField
	{
		/// <summary>
		/// Host and port are only filled in by the ConnectionString setter. They start empty and
		/// keep their earlier values when a new string fails to parse.
		/// </summary>
		private string _hostName;
		private string _hostPort;
		private string _connectionString;
		/// <summary>
		/// Any one of these characters in the connection string makes OnValidate fail.
		/// </summary>
		private const string _cInvalidChars = "\\/:*?\"<>|";

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FormsServerField()
		{
			_hostName = string.Empty;
			_hostPort = string.Empty;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="si">SerializationInfo</param>
		/// <param name="context">StreamingContext</param>
		private FormsServerField(SerializationInfo si, StreamingContext context) : base(si, context)
		{
		}

		/// <summary>
		/// Host name
		/// </summary>
		public string ServerName
		{
			get
			{
				return _hostName;
			}
		}

		/// <summary>
		/// Host port
		/// </summary>
		public string ServerPort
		{
			get
			{
				return _hostPort;
			}
		}

		/// <summary>
		/// ConnectionString
		/// </summary>
		[FieldDisplayable("ConnectionString", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "lblEFConnectionString", typeof(CategoryServerField), true)]
		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
			set
			{
				// A null value leaves the earlier connection string, host and port unchanged.
				if (value != null)
				{
					// Every space is removed, not only the outer ones, so "Host = srv" becomes
					// "Host=srv".
					_connectionString = value.Trim().Replace(" ", string.Empty);
					if (!String.IsNullOrEmpty(_connectionString))
					{
						try
						{
							// If parsing fails, the empty catch below swallows the error, so no
							// exception reaches the caller.
							SCConnectionStringBuilder builder = new SCConnectionStringBuilder(_connectionString);
							_hostName = builder.Host;
							_hostPort = builder.Port.ToString();

							builder = null;
						}
						catch {}
					}
				}
			}
		}

		/// <summary>
		/// CreateValueFromCustomProperties
		/// </summary>
		/// <returns>string value from the custom properties.  this will set get/setvalue.</returns>
		public override string CreateValueFromCustomProperties()
		{
			return _connectionString;
		}

		/// <summary>
		/// Called after the value property is set.  The derived class
		/// will initialize any custom properties.
		/// </summary>
		protected override void InitializeCustomProperties()
		{
			base.InitializeCustomProperties();
			// Setting the property, rather than the field, makes the host and port follow the new
			// value.
			ConnectionString = Value;
		}

		/// <summary>
		/// OnValidate
		/// </summary>
		/// <returns>FieldValidationResult.</returns>
		public override FieldValidationResult OnValidate()
		{
			FieldValidationResult fieldValidationResults = base.OnValidate();

			if (!string.IsNullOrEmpty(ConnectionString))
			{
				if (ConnectionString.IndexOfAny(_cInvalidChars.ToCharArray()) >= 0)
				{
					fieldValidationResults = new FieldValidationResult(Resources.errorInvalidConnectionString, "ConnectionString");
					return fieldValidationResults;
				}
                // After the character check, the string passes only if the builder accepts it.
                try
			    {
					SCConnectionStringBuilder builder = new SCConnectionStringBuilder(_connectionString);
			    }
                catch{ 
                   fieldValidationResults = new FieldValidationResult(Resources.errorInvalidConnectionString, "ConnectionString");
                   return fieldValidationResults;
                }
			}
			return fieldValidationResults;
		}

		/// <summary>
		/// Dispose
		/// </summary>
		/// <param name="disposing">bool</param>
		protected override void Dispose(bool disposing)
		{
			_hostName = null;
			_hostPort = null;
			_connectionString = null;
			base.Dispose(disposing);
		}
	}

}// end namespace
