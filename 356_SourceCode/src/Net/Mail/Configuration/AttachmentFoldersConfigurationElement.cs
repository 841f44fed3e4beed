using System;
using System.Configuration;
using System.IO;

namespace SourceCode.Net.Mail.Configuration
{
    /// <summary>
    /// Represents an element in the config section that specifies where attachments of the email message,
    /// as well as any attachments of attachments, are to be stored.
    /// </summary>
    public class AttachmentFoldersConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets the medium in which attachments are to be stored. Can either be <c>disk</c> or <c>memory</c>.
        /// </summary>
        /// <seealso cref="IsOnDisk" />
        [ConfigurationProperty("medium", IsRequired = false, DefaultValue = "disk")]
        public string Medium
        {
            get { return (string)this["medium"]; }
			set { this["medium"] = value; }
        }

        /// <summary>
        /// Gets the location of the physical folder that will store all types of attachments based on the value
        /// specified in the <see cref="Medium" /> property.
        /// </summary>
        /// <remarks>
        /// <para>You can specify that email attachments should be stored anywhere on disk, for example <c>C:\MailMessageAttachments\</c> or the
        /// <c>%TEMP%</c> or <c>%USERPROFILE%</c> environment variables.</para>
        /// <para>When the attachments are stored on disk, encrypted versions of their physical location are written
        /// into the <c>Attach</c> element of the CALRELIO mail server template so that the tokens can be read during mail sending and
        /// obtain the file names of the attachments. The physical location must be manually purged by a maintenance
        /// plan in case the mail server no longer requires the attachments in order to send the email message.</para>
        /// <para>If the medium used to store mail attachments is in-memory, i.e. <see cref="Medium" /> is set to <c>memory</c>, then
        /// this value will be ignored.</para>
        /// <para>By default, attachments are always stored to disk.</para>
        /// </remarks>
        /// <seealso cref="Medium" />
        /// <seealso cref="IsOnDisk" />
        [ConfigurationProperty("folder", IsRequired = false, DefaultValue = null)]
        public string Folder
		{
            get
            {
                string folder = (string)this["folder"];
                // An unset or empty folder resolves to the user's temp path, so callers never
                // receive null.
                if (String.IsNullOrEmpty(folder))
                    folder = Path.GetTempPath();
                return folder ?? Path.GetTempPath();
            }
			set { this["folder"] = value; }
		}

        /// <summary>
        /// Gets the number of folder levels deep that the attachments should be stored in.
        /// </summary>
        /// <remarks>
        /// If values other than <c>0</c> are specified, then the attachments will be stored in randomly named directories in order
        /// to speed up file system I/O. This value indicates the number of random recursive sub-directories to create before writing
        /// the physical attachment files.
        /// <para>
        /// When setting this value, care should be taken to ensure that the maximum length of the path to the file will not
        /// exceed the maximum path length supported by the underlying file system. (MAX_PATH = c260)</para>
        /// <para>
        /// This value always defaults to <c>2</c>.</para>
        /// </remarks>
        [ConfigurationProperty("speedFolderNesting", IsRequired = false, DefaultValue = 2)]
        public int SpeedFolderNesting
        {
            get { return (int)this["speedFolderNesting"]; }
            set { this["speedFolderNesting"] = value; }
        }

        /// <summary>
        /// Gets the maximum allowable size for preventing the server from being too busy storing huge attachments on disk. Values
        /// can be in K, M, and G.
        /// </summary>
        [ConfigurationProperty("maxSize", IsRequired = false, DefaultValue = "10M")]
        public string MaxSize
        {
            get { return (string)this["maxSize"]; }
            set { this["maxSize"] = value; }
        }

        /// <summary>
        /// Gets the maximum size, in bytes, that the file is allowed to be before being accepted on the server. This is a
        /// quick calculation based on the <see cref="MaxSize" /> property value.
        /// </summary>
        public long IntegralMaxSize
        {
            get
            {
                // An empty value falls back to 10485760 bytes, the same as the "10M" default.
                if (String.IsNullOrEmpty(MaxSize))
                    return 10485760L;

                // The last character is taken as the unit. For example, "10M" gives 10 * 1048576 =
                // 10485760 bytes.
                string target = MaxSize.Substring(0, MaxSize.Length - 1);

                switch (MaxSize[MaxSize.Length - 1])
                {
                    case 'K':
                        return (Int32.Parse(target)*1024L);
                    case 'M':
                        return (Int32.Parse(target)*1048576L);
                    case 'G':
                        // The value is cast to long before multiplying, so "3G" gives 3221225472
                        // without int overflow. The K and M cases already multiply by a long
                        // literal.
                        return ((long) Int32.Parse(target)*1073741824);
                }
                // A value with no unit is parsed whole as bytes. A lowercase unit or other text
                // throws FormatException.
                return Int32.Parse(MaxSize);
            }
        }

	    /// <summary>
	    /// Gets a value indicating whether the <see cref="Medium" /> value is <c>disk</c>.
	    /// </summary>
	    public bool IsOnDisk
	    {
		    // This is an exact, case-sensitive comparison, so "Disk" does not count as on disk.
		    get { return Medium == "disk"; }
	    }

        /// <summary>
        /// The constructor sets the defaults explicitly, even though the attributes also declare
        /// them.
        /// </summary>
        public AttachmentFoldersConfigurationElement()
        {
	        Medium = "disk";
	        SpeedFolderNesting = 2;

	        MaxSize = "10M";
        }
	}
}
