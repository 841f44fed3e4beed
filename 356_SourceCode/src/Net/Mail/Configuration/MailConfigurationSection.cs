using System.Configuration;

namespace SourceCode.Net.Mail.Configuration
{
    /// <summary>
    /// Represents a managed class that provides strongly typed access to the <b>sourcecode.mail</b> configuration section.
    /// </summary>
    public class MailConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Gets an element that contains an element to configure file storage rules for attachments 
        /// posted to the mail web service.
        /// </summary>
        /// <remarks>
        /// This element allows for the setting of <c>5</c> properties that can configure how the mail server
        /// stores attachments internally. Refer to the <see cref="AttachmentFoldersConfigurationElement" /> 
        /// help topic for more information on each of these properties.
        /// </remarks>
        /// <seealso cref="AttachmentFoldersConfigurationElement.Medium" />
        /// <seealso cref="AttachmentFoldersConfigurationElement.Folder" />
        /// <seealso cref="AttachmentFoldersConfigurationElement.SpeedFolderNesting" />
        /// <seealso cref="AttachmentFoldersConfigurationElement.MaxSize" />
        /// <seealso cref="AttachmentFoldersConfigurationElement.IsOnDisk" />
        [ConfigurationProperty("attachmentFolders", IsRequired = false)]
        public AttachmentFoldersConfigurationElement AttachmentFolders
		{
			get
			{
				// When the element is absent, a default one is stored, so callers always get the
				// defaults rather than null.
				if (this["attachmentFolders"] == null)
                    this["attachmentFolders"] = new AttachmentFoldersConfigurationElement();

                return (AttachmentFoldersConfigurationElement)this["attachmentFolders"];
			}
			set { this["attachmentFolders"] = value; }
		}
    }
}
