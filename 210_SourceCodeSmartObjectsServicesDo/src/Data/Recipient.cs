/*
 * Models the recipient kinds of an envelope as a class tree. RecipientIdentifer carries the id and
 * a kind tag, Recipient adds the shared settings, Signatory adds signing options, and the leaf
 * classes add name and email fields. Nullable bool and int properties keep an absent value apart
 * from false or zero. Json.NET maps properties by name, except where JsonProperty or JsonIgnore
 * says otherwise.
 */
using Newtonsoft.Json;

namespace SourceCode.SmartObjects.Services.DocuSign.Data
{
	public abstract class RecipientIdentifer
	{
		public string RecipientId { get; set; }
		/// <summary>
		/// Kept out of JSON because the kind is not a field of each item; RecipientTypeConverter
		/// sets it from the array the item was read from.
		/// </summary>
		[JsonIgnore]
		public RecipientType Type { get; set; }
	}

	public abstract class Recipient : RecipientIdentifer
	{
		public string AccessCode { get; set; }
		public bool? AddAccessCodeToEmail { get; set; }
		public string ClientUserId { get; set; }
		public EmailNotification EmailNotification { get; set; }
		public bool? InheritEmailNotificationChange { get; set; }
		public string Note { get; set; }
        public string Attachment { get; set; }
		public bool? RequireIdLookup { get; set; }
		public string RoleName { get; set; }
		public int? RoutingOrder { get; set; }
		public string IdCheckConfigurationName { get; set; }
		public SmsAuthentication SmsAuthentication { get; set; }
		public string SmsNumber { get; set; }
		public string Status { get; set; }
		public bool? TemplateAccessCodeRequired { get; set; }
		public bool? TemplateLocked { get; set; }
		public bool? TemplateRequired { get; set; }
	}

	public abstract class Signatory:Recipient
	{
		public bool? RequiresSignOnPaper { get; set; }
		public bool? AutoNavigation { get; set; }
		public bool? DefaultRecipient { get; set; }
		public bool? SignInEachLocation { get; set; }
	}

	public class InPersonSigner : Signatory
	{
		public string HostEmail { get; set; }
		public string HostName { get; set; }
		public string SignerEmail { get; set; }
		public string SignerName { get; set; }
	}

	public class Signer : Signatory
	{
		/// <summary>
		/// Bound to the JSON name "email", so the C# name can differ from the wire name; the other
		/// leaf classes do the same.
		/// </summary>
		[JsonProperty("email")]
		public string EmailAddress { get; set; }
		public string Name { get; set; }
	}

	public class Intermediary : Recipient
	{
		[JsonProperty("email")]
		public string EmailAddress { get; set; }
		public string Name { get; set; }
	}

	public class Editor : Recipient
	{
		[JsonProperty("email")]
		public string EmailAddress { get; set; }
		public string Name { get; set; }
	}

	public class CertifiedDelivery : Recipient
	{
		[JsonProperty("email")]
		public string EmailAddress { get; set; }
		public string Name { get; set; }
	}

	public class CarbonCopy : Recipient
	{
		[JsonProperty("email")]
		public string EmailAddress { get; set; }
		public string Name { get; set; }
	}
}
