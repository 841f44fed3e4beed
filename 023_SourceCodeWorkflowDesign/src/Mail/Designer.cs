namespace SourceCode.Workflow.Design.Mail
{
	/// <summary>
	/// Interface defining the basic data for email
	/// </summary>
	public interface IMailItem
	{
		/// <summary>
		/// Gets and sets the SMTP Server value
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field SMTPServer { get; set; }

		/// <summary>
		/// The To field
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field To{ get; set; }

		/// <summary>
		/// Specify a user or role to send email to
		/// </summary>
		bool ToSpecify { get; set; }

		/// <summary>
		/// Set to true to send email to destination user
		/// </summary>
		bool ToDestinationUser { get; set; }

		/// <summary>
		/// Set to true to send email to originator
		/// </summary>
		bool ToOriginator { get; set; }

		/// <summary>
		/// Gets and sets the CC field
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field Cc { get; set; }
	
		/// <summary>
		/// Gets and sets the BCC field
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field Bcc { get; set; }

		/// <summary>
		/// Gets and sets the from email address
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field From { get; set; }

		/// <summary>
		/// Gets and sets the email's subject
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field Subject { get; set; }
		
		/// <summary>
		/// Gets and sets the emailitems importance
		/// </summary>
		int Importance { get; set; }

		/// <summary>
		/// Gets and sets the email body
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field Body { get; set; }

		/// <summary>
		/// Gets and sets the flag of html emails
		/// </summary>
		bool HTMLEmail { get; set; }

		/// <summary>
		/// Readonly, indicates whether to use the external vocabulary (advanced) mode
		/// </summary>
		bool RunAdvanceMode { get; }

		/// <summary>
		/// Gets or sets value indicating if the email is an HTML template
		/// </summary>
		bool IsHTMLTemplate { get; set; }
	}

	/// <summary>
	/// Interface for objects that have SMTP email attachments
	/// </summary>
	public interface IMailItemWithAttachments :IMailItem
	{
		/// <summary>
		/// Gets and sets the collection of email attachments
		/// </summary>
		MailAttachmentCollection Attachments { get; set; }
	}
}
