/*
 * Holds the credentials and authentication settings of a service, filled either from XML by
 * ReadXml or from a database row by Parse. ReadXml takes the flags, security provider and OAuth
 * resource values from attributes. It takes the user name, password, extra data and OAuth token
 * from child elements. Parse reads the same settings from columns prefixed with
 * ServiceAuthentication_. Equals and GetCheckSum compare and hash the filled values, and Clone
 * copies the settings into a new instance.
 */
using System;
using System.Data;
using System.Xml;

using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	public class ServiceAuthentication
		: IBaseXmlSerializable, IEquatable<ServiceAuthentication>, ICheckSum
	{
		#region Properties

		public bool EnforceImpersonation { get; internal set; }

		public bool CacheOAuthTokenForServiceAccount { get; internal set; }

		public string Extra { get; internal set; }

		public bool Impersonate { get; internal set; }

		public bool IsRequired { get; internal set; }

		public string OAuthResourceAudience { get; internal set; }

		public string OAuthResourceId { get; internal set; }

		public string OAuthToken { get; private set; }

		public string Password { get; internal set; }

		public string SecurityProvider { get; internal set; }

		public bool UseOAuth { get; internal set; }

		public string UserName { get; internal set; }

		/// <summary>
		/// Nullable so that a missing haspassword attribute stays distinct from an explicit false;
		/// among the methods here only ReadXml sets it.
		/// </summary>
		public bool? HasPassword { get; internal set; }

		public bool RetainPassword { get; private set; }

		#endregion

		#region Public Methods

		public void ReadXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					// Attribute names are matched exactly and case-sensitively, so
					// cacheOAuthTokenForServiceAccount must keep its mixed case while the others
					// are lower case; unknown attributes are ignored.
					switch (reader.Name)
					{
						case "securityprovider":
							SecurityProvider = reader.Value;
							break;
						case "oauthresourceid":
							OAuthResourceId = reader.Value;
							break;
						case "oauthresourceaudience":
							OAuthResourceAudience = reader.Value;
							break;
						case "impersonate":
							// XmlConvert.ToBoolean accepts true, false, 1 and 0 and throws a
							// FormatException for anything else, such as "yes", which ends the
							// read with the earlier attributes already set.
							Impersonate = XmlConvert.ToBoolean(reader.Value);
							break;
						case "isrequired":
							IsRequired = XmlConvert.ToBoolean(reader.Value);
							break;
						case "haspassword":
							HasPassword = XmlConvert.ToBoolean(reader.Value);
							break;
						case "enforceimpersonation":
							EnforceImpersonation = XmlConvert.ToBoolean(reader.Value);
							break;
						case "cacheOAuthTokenForServiceAccount":
							CacheOAuthTokenForServiceAccount = XmlConvert.ToBoolean(reader.Value);
							break;
						case "useoauth":
							UseOAuth = XmlConvert.ToBoolean(reader.Value);
							break;
						case "retainpassword":
							RetainPassword = XmlConvert.ToBoolean(reader.Value);
							break;
					}
				}
				while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			// Captured before ReadStartElement moves past the start tag. The loop below stops only
			// at the end tag with this same name, and an empty element has no end tag at all.
			var name = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmptyElement)
			{
				return;
			}

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
			{
				switch (reader.Name)
				{
					case "username":
						// ReadElementString reads the text content and moves past the end tag, so
						// the loop is already on the next sibling.
						UserName = reader.ReadElementString();
						break;
					case "extra":
						Extra = reader.ReadElementString();
						break;
					case "password":
						Password = reader.ReadElementString();
						break;
					case "oauthtoken":
						OAuthToken = reader.ReadElementString();
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		public bool Equals(ServiceAuthentication other)
		{
			if (other is null)
			{
				return false;
			}

			return Impersonate == other.Impersonate &&
					EnforceImpersonation == other.EnforceImpersonation &&
					IsRequired == other.IsRequired &&
					CacheOAuthTokenForServiceAccount == other.CacheOAuthTokenForServiceAccount &&
					SecurityProvider == other.SecurityProvider &&
					UserName == other.UserName &&
					Password == other.Password &&
					Extra == other.Extra &&
					UseOAuth == other.UseOAuth &&
					OAuthResourceAudience == other.OAuthResourceAudience &&
					OAuthResourceId == other.OAuthResourceId;
		}

		public override bool Equals(object other) => Equals(other as ServiceAuthentication);

		/// <summary>
		/// Folds the settings in one after another from seed 17; GetHashCode below uses a much
		/// shorter chain.
		/// </summary>
		public int GetCheckSum() => 17.Hash(Impersonate)
			.Hash(EnforceImpersonation).Hash(CacheOAuthTokenForServiceAccount)
			.Hash(SecurityProvider)
			.Hash(UserName)
			.Hash(Password)
			.Hash(Extra)
			.Hash(UseOAuth)
			.Hash(OAuthResourceAudience)
			.Hash(OAuthResourceId)
			.Hash(IsRequired)
			.Hash(HasPassword);

		/// <summary>
		/// Hashes fields that Equals compares; the checksum also counts HasPassword, which Equals
		/// leaves out.
		/// </summary>
		public override int GetHashCode() => 17.Hash(SecurityProvider).Hash(UserName);

		#endregion

		#region Internal Methods

		/// <summary>
		/// Reads the row the data reader is currently on. Boolean columns that yield null fall back
		/// to false, while string columns keep whatever the reader returns, null included.
		/// </summary>
		internal void Parse(IDataReader dataReader)
		{
			Impersonate = dataReader.GetBoolean("ServiceAuthentication_Impersonate") ?? false;
			EnforceImpersonation = dataReader.GetBoolean("ServiceAuthentication_EnforceImpersonation") ?? false;
			CacheOAuthTokenForServiceAccount = dataReader.GetBoolean("ServiceAuthentication_CacheOAuthTokenForServiceAccount") ?? false;
			SecurityProvider = dataReader.GetString("ServiceAuthentication_SecurityProvider");
			UserName = dataReader.GetString("ServiceAuthentication_UserName");

			Password = dataReader.GetString("ServiceAuthentication_Password");

			// A row with a user name but no password gets an empty password instead of null. For
			// example, UserName "svc" with a null password column ends with Password ""; with no
			// user name the password stays null.
			if (Password == null && UserName != null)
			{
				Password = string.Empty;
			}

			Extra = dataReader.GetString("ServiceAuthentication_Extra");
			UseOAuth = dataReader.GetBoolean("ServiceAuthentication_UseOAuth") ?? false;
			OAuthResourceAudience = dataReader.GetString("ServiceAuthentication_OAuthResourceAudience");
			OAuthResourceId = dataReader.GetString("ServiceAuthentication_OAuthResourceId");
			IsRequired = dataReader.GetBoolean("ServiceAuthentication_IsRequired") ?? false;
		}

		/// <summary>
		/// Builds a fresh instance from the flags, provider, user name, extra data and OAuth
		/// resource values listed here.
		/// </summary>
		internal ServiceAuthentication Clone() => new ServiceAuthentication
		{
			Impersonate = Impersonate,
			EnforceImpersonation = EnforceImpersonation,
			CacheOAuthTokenForServiceAccount = CacheOAuthTokenForServiceAccount,
			SecurityProvider = SecurityProvider,
			UserName = UserName,
			Extra = Extra,
			OAuthResourceAudience = OAuthResourceAudience,
			OAuthResourceId = OAuthResourceId,
			IsRequired = IsRequired,
			UseOAuth = UseOAuth
		};

		#endregion
	}
}
