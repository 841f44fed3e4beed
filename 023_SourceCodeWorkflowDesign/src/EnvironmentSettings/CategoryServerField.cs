/*
 * Keeps a server connection string as the value of an environment field and derives the host name
 * and port from it. InitializeCustomProperties pushes the stored Value through the
 * ConnectionString setter, which strips spaces and parses the string with
 * SCConnectionStringBuilder to fill ServerName and ServerPort. CreateValueFromCustomProperties
 * hands the stripped string back as the field value. OnValidate rejects a string that contains one
 * of the listed characters or that the builder cannot parse.
 */
using System;
using System.Resources;
using System.Runtime.Serialization;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework.Serialization;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Workflow.Design.EnvironmentSettings.Resources;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
	[Serializable]
	public sealed class CategoryServerField : EnvironmentField
	{
		#region Invalid Character List

		/// <summary>
		/// Characters that make OnValidate reject the connection string.
		/// </summary>
		private const string _cInvalidChars = @"\/:*?""<>|";
		#endregion

		// Private Data

		private string _hostName;

		private string _hostPort;

		private string _connectionString;

		//Constructor

		public CategoryServerField()
		{
			// Host and port start empty rather than null, so ServerName and ServerPort return
			// empty text until a parsable connection string is set.
			_hostName = string.Empty;
			_hostPort = string.Empty;
		}

		private CategoryServerField(SerializationInfo si, StreamingContext context)
			: base(si, context)
		{
		}

		#region Properties

		public string ServerName
		{
			get { return _hostName; }
		}

		public string ServerPort
		{
			get { return _hostPort; }
		}
		
		[FieldDisplayable("ConnectionString", "SourceCode.Workflow.Design.EnvironmentSettings.Resources.Resource", "lblEFConnectionString", typeof(CategoryServerField), true)]
		public string ConnectionString
		{
			get {return _connectionString;}
			set
			{
				try
				{
					if(value != null)
					{
						// Trims, then removes every space, so " a b " is stored as "ab"; the
						// stored string never holds a space.
						_connectionString = value.Trim().Replace(" ", string.Empty);
						if (!string.IsNullOrEmpty(_connectionString))
						{
							// If parsing throws, the catch below swallows it, so the stripped
							// string stays stored while host and port keep their previous values.
							SCConnectionStringBuilder conn = new SCConnectionStringBuilder(_connectionString);
							_hostName = conn.Host;
							_hostPort = conn.Port.ToString();
						}
					}
				}
				catch (Exception)
				{
				}
			}
		}

		#endregion

		#region Conversion Methods

		public override string CreateValueFromCustomProperties()
		{
			return _connectionString;
		}

		protected override void InitializeCustomProperties()
		{
			base.InitializeCustomProperties();
			// Routing the stored Value through the setter derives host and port as soon as the
			// field is initialised.
			ConnectionString = Value;
		}
		#endregion

		public override FieldValidationResult OnValidate()
		{
			FieldValidationResult result = base.OnValidate();

			if (!string.IsNullOrEmpty(ConnectionString))
			{
				if (ConnectionString.IndexOfAny(_cInvalidChars.ToCharArray()) > 0)
				{
					result = new FieldValidationResult(Resource.errorValidConnectionString, @"ConnectionString");
					return result;
				}
				try
				{
					// The builder is created only to check that parsing succeeds; the instance is
					// discarded.
					new SCConnectionStringBuilder(_connectionString);
				}
				catch
				{
					result = new FieldValidationResult(Resource.errorValidConnectionString, @"ConnectionString");
					return result;
				}
			}

			return result;
		}


		#region Dispose

		protected override void Dispose(bool disposing)
		{
			_hostName = null;
			_hostPort = null;
			_connectionString = null;
			base.Dispose(disposing);
		}
		#endregion
	}
}
