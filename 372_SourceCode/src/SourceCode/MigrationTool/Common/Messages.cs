/*
 * Defines message classes that carry at most one string: a site URL, a free-form info text or an
 * error text. Most have no payload at all, so the type alone is the signal. None has behavior
 * beyond setting its property in the constructor.
 */
namespace SourceCode.MigrationTool.Common
{
    /// <summary>
    /// An empty internal class with no members, and none of the message classes below derive from
    /// it.
    /// </summary>
    class Messages
    {
    }
    public  class ButtonClickedMessage
    {
        public string Info { get; set; }
        public ButtonClickedMessage(string info)
        {
            Info = info;
        }
    }

    public class SiteMigrationStartedMessage
    {
        public string SiteUrl { get; set; }
        public SiteMigrationStartedMessage(string siteUrl)
        {
            SiteUrl = siteUrl;
        }
    }


    public class SiteMigrationCompletedMessage
    {
        public string SiteUrl { get; set; }
        public SiteMigrationCompletedMessage(string siteUrl)
        {
            SiteUrl = siteUrl;
        }
    }

    public class AllMigrationSuccessfulMessage
    {
        /// <summary>
        /// The explicit base() call reaches only object's constructor, so this acts as a default
        /// constructor. The same holds for each parameterless message below.
        /// </summary>
        public AllMigrationSuccessfulMessage() : base()
        {
        }
    }

    public class VersionCheckMessage
    {
        public VersionCheckMessage() : base()
        {
        }
    }

    public class StartRetryMessage
    {
        public StartRetryMessage() : base()
        {
        }
    }

    public class MigrationFailedMessage
    {
        public MigrationFailedMessage() : base()
        {
        }
    }

    public class MigrationSPFXappMessage
    {
        public MigrationSPFXappMessage() : base()
        {
        }
    }


    public class SiteMigrationErrorMessage
    {
        /// <summary>
        /// The setter is public, so whoever holds the message can replace the URL after
        /// construction.
        /// </summary>
        public string SiteUrl { get; set; }
        public SiteMigrationErrorMessage(string siteUrl)
        {
            SiteUrl = siteUrl;
        }
    }

    public class SiteMigrationRecoverMessage
    {
        public string SiteUrl { get; set; }
        public SiteMigrationRecoverMessage(string siteUrl)
        {
            SiteUrl = siteUrl;
        }
    }
    
    public class ScanSuccessfulMessage
    {
        public ScanSuccessfulMessage() : base()
        {
        }
    }

    public class RevertFailedMessage
    {
        public RevertFailedMessage() : base()
        {

        }
    }


    public class RevertMessage
    {
        public RevertMessage() : base()
        {

        }
    }

    public class ScanConnectionErrorMessage
    {
        /// <summary>
        /// Holds whatever text the sender passed in, and nothing checks it for null or empty.
        /// </summary>
        public string Message { get; set; }
        public ScanConnectionErrorMessage(string message)
        {
            Message = message;
        }
    }

    
}
