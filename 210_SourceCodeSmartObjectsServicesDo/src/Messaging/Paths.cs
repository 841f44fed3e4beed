/*
 * Relative resource paths with composite-format placeholders, e.g.
 * string.Format(Paths.EnvelopeDocument, "e1", "2") gives "/envelopes/e1/documents/2". Every path
 * starts with "/", so when RestRequest resolves it against its host URI, it replaces any path the
 * host already has.
 */
namespace SourceCode.SmartObjects.Services.DocuSign.Messaging
{
	public static class Paths
	{
		public static string EnvelopeAuditEvents = "/envelopes/{0}/audit_events";
		public static string Envelopes = "/envelopes";
		public static string Envelope = "/envelopes/{0}";
		public static string Folder = "/folders/{0}";
		public static string Folders = "/folders";
		public static string Brands = "/brands";
		public static string Login = "/login_information";
		public static string EnvelopeDocuments = "/envelopes/{0}/documents";
		public static string EnvelopeDocument = "/envelopes/{0}/documents/{1}";
		public static string EnvelopeDocumentsCombined = "/envelopes/{0}/documents/combined";
		public static string Recipients = "/envelopes/{0}/recipients";
		/// <summary>
		/// {0} is the envelope id and {1} the recipient id.
		/// </summary>
		public static string RecipientTabs = "/envelopes/{0}/recipients/{1}/tabs";
		public static string Templates = "/templates";
		public static string Template = "/templates/{0}";
		public static string ViewSender = "/envelopes/{0}/views/sender";
		public static string ViewEditor = "/envelopes/{0}/views/edit";
		public static string ViewRecipient = "/envelopes/{0}/views/recipient";

	}
}
