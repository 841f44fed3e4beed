using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocuSign.Data.Templates
{
    /// <summary>
    /// Envelope settings and recipients of one template; the nested definition holds the template's
    /// own fields.
    /// </summary>
    public class TemplateDetail
    {
        /// <summary>
        /// Gets or sets if markup is allowed when a recipient is signing the envelope.
        /// </summary>
        public bool AllowMarkup { get; set; }

        /// <summary>
        /// Gets or sets when set to <value>true</value>, sets this envelope as the authoritative copy.
        /// </summary>
        public bool AuthoritativeCopy { get; set; }

        /// <summary>
        /// Gets or sets the email blurb.
        /// </summary>
        public string EmailBlurb { get; set; }

        /// <summary>
        /// Gets or sets the email subject line.
        /// </summary>
        public string EmailSubject { get; set; }

        /// <summary>
        /// Gets or sets when set to <value>true</value>, sets wet signing on the envelope.
        /// </summary>
        public string EnableWetSign { get; set; }

        /// <summary>
        /// Gets or sets when set to <value>true</value>, sets the sender and cc’d recipients to not be able to see the recipients tagged for signing.
        /// </summary>
        public bool EnforceSignerVisibility { get; set; }

        /// <summary>
        /// Gets or sets a constant value used to determine if the envelope should be signed via DocuSign fast, native mobile app "DocuSign anywhere" or both mobile and desktop.
        /// </summary>
        public string SigningLocation { get; set; }

        /// <summary>
        /// Gets or sets the definition of the email template.
        /// </summary>
        public TemplateDefinition EnvelopeTemplateDefinition { get; set; }

        /// <summary>
        /// Gets or sets the list of recipients on this template.
        /// </summary>
        public List<TemplateRecipient> TemplateRecipients { get; set; }
    }
}
