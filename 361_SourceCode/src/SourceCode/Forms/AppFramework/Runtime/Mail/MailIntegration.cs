using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.AppFramework.Runtime.EnvField;
using SourceCode.Forms.Utilities;
using System;
using System.Configuration;

namespace SourceCode.Forms.AppFramework.Runtime.Mail
{
    
    /// <summary>
    /// The type Mail integration.
    /// </summary>
    internal class MailIntegration
    {
        private bool? _isSendMailDisabled;
        private bool? _revertToSMTP;
        private MailModel _runtimeMail;
        private IEnvironmentFieldValueProvider _envFieldValueProvider;
        private ISmartObjectIntegrator _soIntegrator;
        private string _messageXml;
        private IMailResolver _mailResolver;

        #region Properties

        /// <summary>
        /// Created lazily as a MailResolver when nothing has been assigned, so a different resolver
        /// can be set before Send is called.
        /// </summary>
        internal IMailResolver MailResolver
        {
            get
            {
                if (this._mailResolver == null)
                {
                    this._mailResolver = new MailResolver();
                }

                return this._mailResolver;
            }
            set
            {
                this._mailResolver = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [revert to SMTP].
        /// </summary>
        /// <value>
        /// <c>true</c> if [revert to SMTP]; otherwise, <c>false</c>.
        /// </value>
        internal bool RevertToSMTP
        {
            get
            {
                // Read from configuration once and then cached. Only a case-insensitive "true"
                // turns it on; a missing key or any other value gives false.
                if (!this._revertToSMTP.HasValue)
                {
                    this._revertToSMTP = string.Equals(ConfigurationHelper.ConfigManager.AppSettings["Forms.Runtime.Email.RevertToSMTP"]?.ToLower(), "true");
                }

                return (bool)this._revertToSMTP;
            }

            set
            {
                this._revertToSMTP = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MailIntegration"/> is send disabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if disabled; otherwise, <c>false</c>.
        /// </value>
        internal bool IsSendMailDisabled
        {
            get
            {
                // The configuration key is read only on first access, so the usage log entry is
                // written at most once per instance unless the value is reset to null through the
                // setter.
                if (!this._isSendMailDisabled.HasValue)
                {
                    this._isSendMailDisabled = false;
                    if (string.Equals(ConfigurationManager.AppSettings["Forms.AppFramework.SendMail.Disabled"]?.ToLower(), "true"))
                    {
                        Logging.Instance.WriteToLog(LoggingCategoryType.Configuration, "Mail Not Send - SendMail Disabled in Config ", LogType.Usage);
                        this._isSendMailDisabled = true;
                    }
                }

                return (bool)this._isSendMailDisabled;
            }

            set
            {
                this._isSendMailDisabled = value;
            }
        }

        /// <summary>
        /// Gets or sets the runtime mail.
        /// </summary>
        /// <value>
        /// The runtime mail.
        /// </value>
        internal MailModel RuntimeMail
        {
            get
            {
                // The XML is parsed on first access and the result is cached. Later changes to the
                // message XML are not re-read.
                if (this._runtimeMail == null)
                {
                    MailModel model = new MailModel();
                    model.FromXml(this._messageXml);
                    this._runtimeMail = model;
                }

                return this._runtimeMail;
            }
        }

        #endregion Properties

        /// <summary>
        /// Initializes an instance of the <see cref="MailIntegration"/> class.
        /// </summary>
        /// <param name="soIntegrator">
        /// </param>
        /// <param name="envFieldValueProvider">
        /// </param>
        /// <param name="messageXml">
        /// </param>
        internal MailIntegration(ISmartObjectIntegrator soIntegrator,
            IEnvironmentFieldValueProvider envFieldValueProvider,
            string messageXml)
        {
            // All three arguments are required. An empty message XML is rejected here rather than
            // failing later when RuntimeMail parses it.
            ThrowHelper.CheckNull(nameof(soIntegrator), soIntegrator);
            ThrowHelper.CheckNull(nameof(envFieldValueProvider), envFieldValueProvider);
            ThrowHelper.CheckNullOrEmpty(nameof(messageXml), messageXml);

            this._soIntegrator = soIntegrator;
            this._envFieldValueProvider = envFieldValueProvider;
            this._messageXml = messageXml;
        }

        /// <summary>
        /// Sends the email.
        /// </summary>
        /// <returns>
        /// A string value.
        /// </returns>
        internal string Send()
        {
            // When sending is disabled, or the resolver returns null, nothing is sent but "true"
            // is still returned. Callers cannot tell a skipped send from a real one by the result.
            if (!this.IsSendMailDisabled)
            {
                // RevertToSMTP selects the direct SMTP path (System); otherwise the mail goes
                // through the forms server (Forms).
                var type = this.RevertToSMTP ? MailType.System : MailType.Forms;
                var mail = this.MailResolver.Resolve(type);
                if (mail != null)
                {
                    // Initialize must run before Send, because the mail object reads the model and
                    // environment settings from it.
                    mail.Initialize(this.RuntimeMail, this._soIntegrator, this._envFieldValueProvider);
                    mail.Send();
                }
            }

            return "true";
        }
    }
}
