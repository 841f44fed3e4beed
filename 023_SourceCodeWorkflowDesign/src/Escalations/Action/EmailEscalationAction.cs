/*
 * Defines the email step of an escalation in a workflow designer. Its recipients, sender, subject,
 * body and attachments are kept as K2Field values and moved between three places: a saved document
 * (OnSave/OnLoad), editable placeholders (GetPlaceHolders/SetPlaceHolders) and the Extender's
 * build configuration. OnLoad also turns older address-item recipient lists into SmartObject
 * lookups, and each converted user item calls out to a SmartObject server. PrepareCodeFiles pulls
 * code files from disk once per extender and stamps the action as version 2. OnSave reads the
 * version flags it sets, and so does PrepareConfigurationForBuild, which adds the obsolete Server
 * setting only for actions with no version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Design;
using System.IO;
using System.Resources;
using SourceCode.Framework.Design;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Design.Escalations.Resources;
using SourceCode.Workflow.Design.Mail;

namespace SourceCode.Workflow.Design.Escalations.Action
{
    /// <summary>
    /// Most settings follow one pattern: a backing field and a setter that goes through
    /// OnNotifyPropertyChanged. For K2Field values there is also a getter that creates an empty
    /// field owned by this action when the backing field is null. K2Field values can hold a mix of
    /// part kinds, such as ValueTypePart text, UserFieldPart and SmartObjectFieldPart, and every
    /// step here keeps those parts rather than flattening them to text.
    /// </summary>
    public class EmailEscalationAction : EscalationAction, IMailItemWithAttachments, IMailItem, IEscalationTypeDescription
    {
        #region Constants

        public const int LatestVersion = 2;

        private const string ObsoleteError = "The Server property on the Email escalation action is obsolete and will be removed in a future release.";

        #endregion

        #region Members

        /// <summary>
        /// Format number of the attachments data. It starts at 2. OnLoad sets it to 1 when the
        /// saved document has no "AttachmentsVersion" key, and PrepareCodeFiles sets it back to 2
        /// when it fills the code files.
        /// </summary>
        private int _attachmentsVersion = 2;
        private K2Field _smtpServer;
        private K2Field _from;
        private K2Field _to;
        private K2Field _cc;
        private K2Field _bcc;
        private bool _toSpecify;
        private bool _toDestinationUser;
        private bool _toOriginator;
        private K2Field _subject;
        private MailAttachmentCollection _attachments;
        /// <summary>
        /// The constructor sets this to 2. OnSave and Clone copy it only when it is below 3, so a
        /// value of 1 is written and read back as 1, while a value of 3 is not written and a reload
        /// keeps the constructor's 2.
        /// </summary>
        private int _importance;
        private K2Field _body;
        private bool _htmlEmail;
        private bool _isHtmlTemplate;
        private bool _runAdvanceMode;

        /// <summary>
        /// Assembly paths handed out through References: two files in the configuration folder,
        /// plus System.Configuration.dll by name only.
        /// </summary>
        private List<string> _references;

        /// <summary>
        /// _version is the layout number of this action. _hasVersion records that a number has been
        /// set by the numbered constructor, the Version setter, a load, a save or PrepareCodeFiles.
        /// _requiresVersion is set only by PrepareCodeFiles and forces OnSave to write the number.
        /// While _hasVersion stays false, PrepareConfigurationForBuild also passes the obsolete
        /// Server setting.
        /// </summary>
        private int _version;
        private bool _hasVersion;
        private bool _requiresVersion;

        #endregion

        #region Properties

        /// <summary>
        /// Builds a fresh field on every read. It asks MailEventItem for the environment
        /// SmartObject server of the owning Process and wraps that ID in an
        /// ArtifactLibraryFieldPart. Nothing stores the result; PrepareConfigurationForBuild reads
        /// it only for actions without a version.
        /// </summary>
        [Obsolete(ObsoleteError)]
        public K2Field Server
        {
            get
            {
                var sField = new K2Field(this);
                var ID = MailEventItem.GetEnvironmentSmartObjectServer(Process);
                sField.Parts.Add(new ArtifactLibraryFieldPart(ID));
                return sField;
            }
        }

        /// <summary>
        /// SMTPServer is the only K2Field the constructor leaves null, so a new action gets its
        /// server field only when this getter is first read. The empty field is created through the
        /// setter so that change notification fires.
        /// </summary>
        public K2Field SMTPServer
        {
            get
            {
                if (_smtpServer == null)
                    SMTPServer = new K2Field(this);

                return _smtpServer;
            }
            set
            {
                OnNotifyPropertyChanged("SMTPServer", ref _smtpServer, value);
            }
        }

        public K2Field From
        {
            get
            {
                if (_from == null)
                    From = new K2Field(this);

                return _from;
            }
            set
            {
                OnNotifyPropertyChanged("From", ref _from, value);
            }
        }

        /// <summary>
        /// The constructor already fills this field. The null check matters after Dispose, which
        /// sets it back to null, and after a setter or a cast with as in OnLoad stores null.
        /// </summary>
        public K2Field To
        {
            get
            {
                if (_to == null)
                    To = new K2Field(this);

                return _to;
            }
            set
            {
                OnNotifyPropertyChanged("To", ref _to, value);
            }
        }

        public K2Field Cc
        {
            get
            {
                if (_cc == null)
                    Cc = new K2Field(this);

                return _cc;
            }
            set
            {
                OnNotifyPropertyChanged("Cc", ref _cc, value);
            }
        }

        public K2Field Bcc
        {
            get
            {
                if (_bcc == null)
                    Bcc = new K2Field(this);

                return _bcc;
            }
            set
            {
                OnNotifyPropertyChanged("Bcc", ref _bcc, value);
            }
        }

        /// <summary>
        /// True by default, so OnSave writes the key only when it is false. It also decides whether
        /// GetPlaceHolders offers a "To" placeholder, and SetPlaceHolders clears it when that
        /// placeholder is absent.
        /// </summary>
        public bool ToSpecify
        {
            get
            {
                return _toSpecify;
            }
            set
            {
                OnNotifyPropertyChanged("ToSpecify", ref _toSpecify, value);
            }
        }

        /// <summary>
        /// OnSave writes this only when it is true. It reaches the build configuration as the
        /// string "True" or "False".
        /// </summary>
        public bool ToDestinationUser
        {
            get
            {
                return _toDestinationUser;
            }
            set
            {
                OnNotifyPropertyChanged("ToDestinationUser", ref _toDestinationUser, value);
            }
        }

        /// <summary>
        /// When true, GetPlaceHolders exposes it as an "Originator" placeholder whose field holds
        /// the boolean as a value part, and SetPlaceHolders parses it back.
        /// </summary>
        public bool ToOriginator
        {
            get
            {
                return _toOriginator;
            }
            set
            {
                OnNotifyPropertyChanged("ToOriginator", ref _toOriginator, value);
            }
        }

        public K2Field Subject
        {
            get
            {
                if (_subject == null)
                    Subject = new K2Field(this);

                return _subject;
            }
            set
            {
                OnNotifyPropertyChanged("Subject", ref _subject, value);
            }
        }

        /// <summary>
        /// Reads the backing field directly, not the lazy Attachments getter, so it relies on the
        /// collection the constructor creates. It feeds the "HasAttachment" build setting.
        /// </summary>
        public bool HasAttachements
        {
            get
            {
                if (_attachments.Count > 0)
                    return true;

                return false;
            }
        }

        public MailAttachmentCollection Attachments
        {
            get
            {
                if (_attachments == null)
                    Attachments = new MailAttachmentCollection(this);

                return _attachments;
            }
            set
            {
                OnNotifyPropertyChanged("Attachments", ref _attachments, value);
            }
        }

        /// <summary>
        /// OnSave writes this on every save, unlike most settings here, which are written only when
        /// they differ from their defaults.
        /// </summary>
        public int AttachmentsVersion
        {
            get
            {
                return _attachmentsVersion;
            }
            set
            {
                OnNotifyPropertyChanged("AttachmentsVersion", ref _attachmentsVersion, value);
            }
        }

        /// <summary>
        /// Setting the version through this property also marks _hasVersion. OnSave will then write
        /// it, and PrepareConfigurationForBuild stops adding the Server setting.
        /// </summary>
        public int Version
        {
            get { return _version; }
            set { _hasVersion = true; OnNotifyPropertyChanged("Version", ref _version, value); }
        }

        public int Importance
        {
            get
            {
                return _importance;
            }
            set
            {
                OnNotifyPropertyChanged("Importance", ref _importance, value);
            }
        }

        public K2Field Body
        {
            get
            {
                if (_body == null)
                    Body = new K2Field(this);

                return _body;
            }
            set
            {
                OnNotifyPropertyChanged("Body", ref _body, value);
            }
        }

        public bool HTMLEmail
        {
            get
            {
                return _htmlEmail;
            }
            set
            {
                OnNotifyPropertyChanged("HTMLEmail", ref _htmlEmail, value);
            }
        }

        public bool IsHTMLTemplate
        {
            get
            {
                return _isHtmlTemplate;
            }
            set
            {
                OnNotifyPropertyChanged("IsHTMLTemplate", ref _isHtmlTemplate, value);
            }
        }

        /// <summary>
        /// Saved on every save, like AttachmentsVersion. Clone copies the backing field directly,
        /// without change notification.
        /// </summary>
        public bool RunAdvanceMode
        {
            get
            {
                return _runAdvanceMode;
            }
            set
            {
                OnNotifyPropertyChanged("RunAdvanceMode", ref _runAdvanceMode, value);
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Pre-creates every K2Field except SMTPServer, plus the attachment collection, so on a new
        /// action most getters never take their lazy path. ToSpecify starts true, which is the
        /// value OnSave skips writing. Importance starts at 2.
        /// </summary>
        public EmailEscalationAction()
        {
            // This WindowsWorkflowExtender is the Extender whose CodeFiles PrepareCodeFiles fills
            // and whose Configuration PrepareConfigurationForBuild fills.
            Extender = new WindowsWorkflowExtender();

            _to = new K2Field(this);
            _cc = new K2Field(this);
            _bcc = new K2Field(this);
            _from = new K2Field(this);
            _subject = new K2Field(this);
            _attachments = new MailAttachmentCollection(this);
            _body = new K2Field(this);
            _toSpecify = true;
            _importance = 2;
            _runAdvanceMode = false;

            _to = new K2Field(this);
            _cc = new K2Field(this);
            _bcc = new K2Field(this);
            _from = new K2Field(this);
            _subject = new K2Field(this);
            _body = new K2Field(this);

            // ConfigurationFolder is read at construction time, so the two paths point into the
            // folder in effect when the action is created.
            _references = new List<string>();
            _references.Add(Path.Combine(Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Client.dll"));
            _references.Add(Path.Combine(Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll"));
            _references.Add("System.Configuration.dll");
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one marks _hasVersion. An action built this
        /// way gets no Server setting at build time.
        /// </summary>
        public EmailEscalationAction(int version)
            : this()
        {
            _version = version;
            _hasVersion = true;
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Returns the parent only when the action sits in a container and its parent is an
        /// Escalation; otherwise it returns null. PrepareCodeFiles reads Escalation.Parent, so it
        /// expects this to be set.
        /// </summary>
        private Escalation Escalation
        {
            get
            {
                if (Container != null && Parent != null && Parent is Escalation)
                    return Parent as Escalation;

                return null;
            }
        }

        #endregion

        #region Overrides
		#region Serialization

		/// <summary>
		/// Writes only values that differ from their empty or default state, so a missing key on
		/// load means the constructor default stays. AttachmentsVersion and RunAdvanceMode are
		/// written on every save.
		/// </summary>
		protected override void OnSave(Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // A field that is null or empty writes no key, and OnLoad then leaves the
            // constructor's empty field in place.
            if (!K2Field.IsNullOrEmpty(_smtpServer))
                content.SetProperty("SMTPServer", _smtpServer);

            if (!K2Field.IsNullOrEmpty(_to))
                content.SetProperty("To", _to);

            if (!K2Field.IsNullOrEmpty(_cc))
                content.SetProperty("Cc", _cc);

            if (!K2Field.IsNullOrEmpty(_bcc))
                content.SetProperty("Bcc", _bcc);

            // ToSpecify defaults to true, so only the false case needs a key.
            if (!_toSpecify)
                content.SetProperty("ToSpecify", _toSpecify);

            if (_toDestinationUser)
                content.SetProperty("ToDestinationUser", _toDestinationUser);

            if (_toOriginator)
                content.SetProperty("ToOriginator", _toOriginator);

            if (!K2Field.IsNullOrEmpty(_from))
                content.SetProperty("From", _from);

            if (!K2Field.IsNullOrEmpty(_subject))
                content.SetProperty("Subject", _subject);

            // Uses the backing field directly. An empty collection writes no key, and OnLoad then
            // keeps the constructor's empty collection.
            if (_attachments.Count > 0)
                content.SetListProperty("Attachments", _attachments);

            content.SetProperty("AttachmentsVersion", _attachmentsVersion);

            // Only values below 3 are written. With no key, OnLoad keeps the constructor's 2.
            if (_importance < 3)
                content.SetProperty("Importance", _importance);

            if (!K2Field.IsNullOrEmpty(_body))
                content.SetProperty("Body", _body);

            if (_htmlEmail)
                content.SetProperty("HTMLEmail", _htmlEmail);

            if (_isHtmlTemplate)
                content.SetProperty("IsHtmlTemplate", _isHtmlTemplate);

            content.SetProperty("RunAdvanceMode", _runAdvanceMode);

            // Once a version is written, _hasVersion is set, so later builds of this in-memory
            // action no longer add the obsolete Server setting.
            if (_hasVersion || _requiresVersion)
            {
                content.SetProperty("Version", _version);
                _hasVersion = true;
            }
        }

        /// <summary>
        /// Restores each saved key through its property setter, so change notification fires for
        /// every value read. It then converts the older address-item collections into recipient
        /// fields, and finally restores the version state. Keys absent from the content leave the
        /// current values untouched, except AttachmentsVersion and Version, which fall back to 1
        /// and 0.
        /// </summary>
        protected override void OnLoad(Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
            // The cast with as gives null when the stored object is not a K2Field. The setter then
            // stores null, and the lazy getter creates an empty field on the next read.
            if (content.HasProperty("SMTPServer"))
                SMTPServer = content.GetPropertyAsPersistableObject("SMTPServer") as K2Field; 
            
            if (content.HasProperty("To"))
                To = content.GetPropertyAsPersistableObject("To") as K2Field;
            
            if (content.HasProperty("Cc"))
                Cc = content.GetPropertyAsPersistableObject("Cc") as K2Field;

            if (content.HasProperty("Bcc"))
                Bcc = content.GetPropertyAsPersistableObject("Bcc") as K2Field;

            if (content.HasProperty("ToSpecify"))
                ToSpecify = content.GetPropertyAsBoolean("ToSpecify");

            if (content.HasProperty("ToDestinationUser"))
                ToDestinationUser = content.GetPropertyAsBoolean("ToDestinationUser");

            if (content.HasProperty("ToOriginator"))
                ToOriginator = content.GetPropertyAsBoolean("ToOriginator");

            if (content.HasProperty("From"))
                From = content.GetPropertyAsPersistableObject("From") as K2Field;

            if (content.HasProperty("Subject"))
                Subject = content.GetPropertyAsPersistableObject("Subject") as K2Field;

            if (content.HasProperty("Attachments"))
            {
                // Clearing first makes the loaded list replace the current attachments instead of
                // being appended to them.
                _attachments.Clear();
                content.GetListProperty("Attachments", _attachments);
            }

            // A document without this key is treated as attachments format 1, while new actions
            // start at 2.
            if (content.HasProperty("AttachmentsVersion"))
                _attachmentsVersion = content.GetPropertyAsInteger("AttachmentsVersion");
            else
                _attachmentsVersion = 1;

            // Goes through the setter, so any stored number is accepted, including one of 3 or
            // more.
            if (content.HasProperty("Importance"))
                Importance = content.GetPropertyAsInteger("Importance");

            if (content.HasProperty("Body"))
                Body = content.GetPropertyAsPersistableObject("Body") as K2Field;

            if (content.HasProperty("HTMLEmail"))
                HTMLEmail = content.GetPropertyAsBoolean("HTMLEmail");

            if (content.HasProperty("IsHtmlTemplate"))
                IsHTMLTemplate = content.GetPropertyAsBoolean("IsHtmlTemplate");

            if (content.HasProperty("RunAdvanceMode"))
                RunAdvanceMode = content.GetPropertyAsBoolean("RunAdvanceMode");

            //Load v1 controles
            //TO
            if (content.HasProperty("AddressItemToCollection"))
            {
                // The older layout stored recipients as an AddressItemCollection. Each item
                // becomes parts appended to To after whatever To already holds, including a value
                // read from the "To" key above, with ";" parts between items.
                AddressItemCollection addToColl = new AddressItemCollection(this);
                content.GetListProperty("AddressItemToCollection", addToColl);

                foreach (AddressItem addItem in addToColl)
                {
                    //filter K2Field parts
                    SmartObject emailSmartObject = null;
                    UserFieldPart userFieldPart = null;
                    SmartObjectFieldPart so = null;

                    // Only an item made of exactly one UserFieldPart is turned into a SmartObject
                    // lookup. Any other item, such as literal text or several parts, is copied
                    // part by part unchanged.
                    if (addItem.K2Field.Parts.Count == 1)
                    {
                        if (addItem.K2Field.Parts[0] is UserFieldPart)
                        {
                            // Each converted item calls GetEmailSmartObject, which opens a new
                            // server connection, so a list with three user items makes three
                            // calls.
                            emailSmartObject = GetEmailSmartObject();
                            userFieldPart = addItem.K2Field.Parts[0] as UserFieldPart;
                            so = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

                            // User and Email items choose the single-user or single-group lookup
                            // from the part's UserPartType. Group items use the
                            // Get_E_mail_For_Group_Users method and Role items use
                            // Get_E_mail_For_Role_Users. An address type not listed here adds no
                            // lookup, only the separator below.
                            switch (addItem.AddressType)
                            {
                                #region User or Email
                                case MailEventItem.eAddressType.User:
                                case MailEventItem.eAddressType.Email:
                                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                        so = GetFieldPartForEmailForUser(emailSmartObject, userFieldPart, so);
                                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                        so = GetFieldPartForEmailForGroup(emailSmartObject, userFieldPart, so);

                                    // Marks the E_mail return property of the lookup as selected
                                    // before the part joins the recipient field.
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    To.Parts.Add(so);
                                    break;
                                #endregion
                                #region Group
                                case MailEventItem.eAddressType.Group:
                                    so = GetFieldPartForEmailForGroupUsers(emailSmartObject, userFieldPart, so);
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    To.Parts.Add(so);
                                    break;
                                #endregion
                                #region Role
                                case MailEventItem.eAddressType.Role:
                                    so = GetFieldPartForEmailForRoleUsers(emailSmartObject, userFieldPart, so);
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    To.Parts.Add(so);
                                    break;
                                    #endregion
                            }
                        }
                        else
                            To.Parts.AddRange(addItem.K2Field.Parts.ToArray());
                    }
                    else
                        To.Parts.AddRange(addItem.K2Field.Parts.ToArray());

                    // Each item is followed by a ";" part. For example, items A and B give A ; B ;
                    // and StripSeperator then removes the trailing separator, leaving A ; B.
                    To.Parts.Add(new ValueTypePart(";"));
                }

                StripSeperator(To);
            }

            //CC
            if (content.HasProperty("AddressItemCcCollection"))
            {
                // Same conversion as for To, applied to the Cc collection and appended to the Cc
                // field.
                AddressItemCollection addCcColl = new AddressItemCollection(this);
                content.GetListProperty("AddressItemCcCollection", addCcColl);

                foreach (AddressItem addItem in addCcColl)
                {
                    //filter K2Field parts
                    SmartObject emailSmartObject = null;
                    UserFieldPart userFieldPart = null;
                    SmartObjectFieldPart so = null;

                    if (addItem.K2Field.Parts.Count == 1)
                    {
                        if (addItem.K2Field.Parts[0] is UserFieldPart)
                        {
                            emailSmartObject = GetEmailSmartObject();
                            userFieldPart = addItem.K2Field.Parts[0] as UserFieldPart;
                            so = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

                            switch (addItem.AddressType)
                            {
                                #region User or Email
                                case MailEventItem.eAddressType.User:
                                case MailEventItem.eAddressType.Email:
                                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                        so = GetFieldPartForEmailForUser(emailSmartObject, userFieldPart, so);
                                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                        so = GetFieldPartForEmailForGroup(emailSmartObject, userFieldPart, so);

                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    Cc.Parts.Add(so);
                                    break;
                                #endregion
                                #region Group
                                case MailEventItem.eAddressType.Group:
                                    so = GetFieldPartForEmailForGroupUsers(emailSmartObject, userFieldPart, so);
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    Cc.Parts.Add(so);
                                    break;
                                #endregion
                                #region Role
                                case MailEventItem.eAddressType.Role:
                                    so = GetFieldPartForEmailForRoleUsers(emailSmartObject, userFieldPart, so);
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    Cc.Parts.Add(so);
                                    break;
                                    #endregion
                            }
                        }
                        else
                            Cc.Parts.AddRange(addItem.K2Field.Parts.ToArray());
                    }
                    else
                        Cc.Parts.AddRange(addItem.K2Field.Parts.ToArray());

                    Cc.Parts.Add(new ValueTypePart(";"));
                }

                StripSeperator(Cc);
            }

            //BCC
            if (content.HasProperty("AddressItemBccCollection"))
            {
                // Same conversion as for To, applied to the Bcc collection and appended to the Bcc
                // field.
                AddressItemCollection addBccColl = new AddressItemCollection(this);
                content.GetListProperty("AddressItemBccCollection", addBccColl);

                foreach (AddressItem addItem in addBccColl)
                {
                    //filter K2Field parts
                    SmartObject emailSmartObject = null;
                    UserFieldPart userFieldPart = null;
                    SmartObjectFieldPart so = null;

                    if (addItem.K2Field.Parts.Count == 1)
                    {
                        if (addItem.K2Field.Parts[0] is UserFieldPart)
                        {
                            emailSmartObject = GetEmailSmartObject();
                            userFieldPart = addItem.K2Field.Parts[0] as UserFieldPart;
                            so = CreateSmartObjectFieldPartFromSmartObject(emailSmartObject);

                            switch (addItem.AddressType)
                            {
                                #region User or Email
                                case MailEventItem.eAddressType.User:
                                case MailEventItem.eAddressType.Email:
                                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                        so = GetFieldPartForEmailForUser(emailSmartObject, userFieldPart, so);
                                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                        so = GetFieldPartForEmailForGroup(emailSmartObject, userFieldPart, so);

                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    Bcc.Parts.Add(so);
                                    break;
                                #endregion
                                #region Group
                                case MailEventItem.eAddressType.Group:
                                    so = GetFieldPartForEmailForGroupUsers(emailSmartObject, userFieldPart, so);
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    Bcc.Parts.Add(so);
                                    break;
                                #endregion
                                #region Role
                                case MailEventItem.eAddressType.Role:
                                    so = GetFieldPartForEmailForRoleUsers(emailSmartObject, userFieldPart, so);
                                    so.Properties.Returns["E_mail"].IsSelected = true;
                                    Bcc.Parts.Add(so);
                                    break;
                                    #endregion
                            }
                        }
                        else
                            Bcc.Parts.AddRange(addItem.K2Field.Parts.ToArray());
                    }
                    else
                        Bcc.Parts.AddRange(addItem.K2Field.Parts.ToArray());

                    Bcc.Parts.Add(new ValueTypePart(";"));
                }

                StripSeperator(Bcc);
            }

            // A document without this key resets the version state, so
            // PrepareConfigurationForBuild later adds the Server setting for it.
            if (content.HasProperty("Version"))
            {
                _version = content.GetPropertyAsInteger("Version");
                _hasVersion = true;
            }
            else
            {
                _version = 0;
                _hasVersion = false;
            }
        }

        #endregion

        #region Universal Events (PlaceHolders/Extensions/Files)

        /// <summary>
        /// Starts from the base placeholders and adds one per editable value, each tagged with the
        /// parent's name. To and Originator appear only when their flags are on, and each
        /// attachment adds a numbered FileName and Location pair. SetPlaceHolders reads the same
        /// key names back, so the two methods must stay in step.
        /// </summary>
        protected override PlaceHolderCollection GetPlaceHolders()
        {
            PlaceHolderCollection items = base.GetPlaceHolders();

            PlaceHolder _placeHolder = new PlaceHolder("From", _from, true);
            _placeHolder.DisplayName = Resource.lblFrom;
            _placeHolder.Description = Resource.lblFromDescription;
            // Parent.Name is read for every placeholder, so the action must have a parent when
            // this runs.
            _placeHolder.ParentName = Parent.Name;
            items.Add(_placeHolder);            

            // With ToSpecify off, no To placeholder is offered, so the To field cannot be edited
            // through placeholders.
            if (_toSpecify)
            {
                PlaceHolder _placeHolder2 = new PlaceHolder("To", _to, true);
                _placeHolder2.DisplayName = Resource.lblTo;
                _placeHolder2.Description = Resource.lblToDescription;
                _placeHolder2.ParentName = Parent.Name;
                items.Add(_placeHolder2);
            }

            if (_toOriginator)
            {
                // The flag is wrapped in a K2Field as a single value part, and SetPlaceHolders
                // parses Parts[0].Value back with bool.Parse.
                K2Field _originatorValue = new K2Field(new ValueTypePart(_toOriginator));
                PlaceHolder _placeHolder3 = new PlaceHolder("Originator", _originatorValue);
                _placeHolder3.DisplayName = Resource.lblOriginator;
                _placeHolder3.Description = Resource.lblOriginatorDescription;
                _placeHolder3.ParentName = Parent.Name;
                items.Add(_placeHolder3);
            }

            PlaceHolder _placeHolder4 = new PlaceHolder("CC", _cc, true);
            _placeHolder4.DisplayName = Resource.lblCC;
            _placeHolder4.Description = Resource.lblCCDescription;
            _placeHolder4.ParentName = Parent.Name;
            items.Add(_placeHolder4);

            PlaceHolder _placeHolder5 = new PlaceHolder("BCC", _bcc, true);
            _placeHolder5.DisplayName = Resource.lblBCC;
            _placeHolder5.Description = Resource.lblBCCDescription;
            _placeHolder5.ParentName = Parent.Name;
            items.Add(_placeHolder5);

            PlaceHolder _placeHolder6 = new PlaceHolder("Subject", _subject, true);
            _placeHolder6.DisplayName = Resource.lblSubject;
            _placeHolder6.Description = Resource.lblSubjectDescription;
            _placeHolder6.ParentName = Parent.Name;
            items.Add(_placeHolder6);

            PlaceHolder _placeHolder7 = new PlaceHolder("Body", _body, true);
            _placeHolder7.DisplayName = Resource.lblBody;
            _placeHolder7.Description = Resource.lblBodyDescription;
            _placeHolder7.ParentName = Parent.Name;
            items.Add(_placeHolder7);

            if (_attachments.Count > 0)
            {
                // Numbering starts at 1. The first attachment gives FileName1 and Location1, the
                // second gives FileName2 and Location2, and the display names format the same
                // number into the resource text.
                int count = 0;
                foreach (MailAttachmentItem attachment in _attachments)
                {
                    count++;

                    PlaceHolder _placeHolder8 = new PlaceHolder("FileName" + count.ToString(), attachment.FileName, true);
                    _placeHolder8.DisplayName = String.Format(Resource.lblFileName, count.ToString());
                    _placeHolder8.Description = Resource.lblFileNameDescription;
                    _placeHolder8.ParentName = Parent.Name;
                    items.Add(_placeHolder8);

                    PlaceHolder _placeHolder9 = new PlaceHolder("Location" + count.ToString(), attachment.Location, true);
                    _placeHolder9.DisplayName = String.Format(Resource.lblFileLocation, count.ToString());
                    _placeHolder9.Description = Resource.lblFileLocationDescription;
                    _placeHolder9.ParentName = Parent.Name;
                    items.Add(_placeHolder9);
                }
            }
            return items;
        }

        /// <summary>
        /// Writes the edited placeholder values straight into the backing fields, so no change
        /// notification fires. The From, CC, BCC, Subject and Body keys are read without a Contains
        /// check, so the collection must carry all of them. Each value is cast with as, which gives
        /// null when it is not a K2Field.
        /// </summary>
        protected override void SetPlaceHolders(PlaceHolderCollection items)
        {
            _from = items["From"].Value as K2Field;

            // Mirrors GetPlaceHolders, which omits To when ToSpecify is off, so a missing To key
            // turns the flag off.
            if (items.Contains("To"))
                _to = items["To"].Value as K2Field;
            else
                _toSpecify = false;

            _cc = items["CC"].Value as K2Field;
            _bcc = items["BCC"].Value as K2Field;
            _subject = items["Subject"].Value as K2Field;
            _body = items["Body"].Value as K2Field;

            if (items.Contains("Originator"))
            {
                K2Field _originatorValueField = items["Originator"].Value as K2Field;
                // An empty field leaves _toOriginator unchanged. A value that bool.Parse rejects
                // is swallowed by the empty catch and also leaves it unchanged.
                if (_originatorValueField.Parts.Count > 0)
                {
                    try
                    {
                        _toOriginator = bool.Parse(_originatorValueField.Parts[0].Value.ToString());
                    }
                    catch
                    {
                    }
                }
            }
            else
                _toOriginator = false;

            // Reading stops at the first missing "FileNameN" key. The values are written back to
            // the existing attachments in the order they were numbered.
            if (items.Contains("FileName1"))
            {
                int i = 0;
                foreach (MailAttachmentItem attachment in Attachments)
                {
                    i++;

                    // For example, with three attachments and only FileName1 and FileName2
                    // present, the first two are updated and the loop stops before the third. Each
                    // FileNameN found assumes a matching LocationN key.
                    if (!items.Contains("FileName" + i.ToString()))
                        break;

                    attachment.FileName = items["FileName" + i.ToString()].Value as K2Field;
                    attachment.Location = items["Location" + i.ToString()].Value as K2Field;
                }
            }
        }

        /// <summary>
        /// Runs its body once per extender: it fills the code files only while the Extender is tied
        /// to a process and has none yet. The resource folder is chosen by the type of the element
        /// the escalation belongs to (Process, Activity or Event) and stays empty when none of
        /// these match. Afterwards the action is stamped as version 2 and marked to write that
        /// version on save.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                _attachmentsVersion = 2;
                string resourceParentFolder = string.Empty;

                // For example, an escalation on an Activity reads its files from the
                // EmailEscalationAction_Activity folder under Escalation.EscalationItem.
                if (Escalation.Parent is SourceCode.Workflow.Authoring.Process)
                    resourceParentFolder = @"Escalation.EscalationItem\EmailEscalationAction_Process";

                if (Escalation.Parent is SourceCode.Workflow.Authoring.Activity)
                    resourceParentFolder = @"Escalation.EscalationItem\EmailEscalationAction_Activity";
                
                if (Escalation.Parent is SourceCode.Workflow.Authoring.Event)
                    resourceParentFolder = @"Escalation.EscalationItem\EmailEscalationAction_Event";

                // pull from the disk
                CodeFileResolver resolver = new CodeFileResolver(Extender, resourceParentFolder);
                CodeFile[] files = resolver.GetCodeFilesFromDisk();

                // copy all the code files to the extender.
                foreach (CodeFile file in files)
                    Extender.CodeFiles.Add(file);

                // _requiresVersion makes every later OnSave write Version, and _hasVersion stops
                // the build from adding the obsolete Server setting.
                _requiresVersion = true;
                _hasVersion = true;
                _version = 2;
            }
        }

        /// <summary>
        /// Copies every setting into the Extender's Configuration under fixed key names. Booleans
        /// and Importance go in as their ToString text, so true becomes "True" and Importance 2
        /// becomes "2". Recipient fields go through BuildRecipientField and attachments through
        /// GetRuntimeAttachmentsCollection.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            if (Extender != null)
            {
                base.PrepareConfigurationForBuild();

                // 1.4.2 backwards compatibility, old worklists have a Server value, new ones don't do not supply one in this case.
                if (!_hasVersion)
                    Extender.Configuration["Server"] = Server;

                Extender.Configuration["SMTPServer"] = ConfigSettingFactory.CreateField<string>(_smtpServer);

                Extender.Configuration["To"] = BuildRecipientField(_to);
                Extender.Configuration["Cc"] = BuildRecipientField(_cc);
                Extender.Configuration["Bcc"] = BuildRecipientField(_bcc);
                Extender.Configuration["ToSpecify"] = ConfigSettingFactory.CreateField<string>(_toSpecify.ToString());
                Extender.Configuration["ToDestinationUser"] = ConfigSettingFactory.CreateField<string>(_toDestinationUser.ToString());
                Extender.Configuration["ToOriginator"] = ConfigSettingFactory.CreateField<string>(_toOriginator.ToString());
                Extender.Configuration["From"] = ConfigSettingFactory.CreateField<string>(_from);
                Extender.Configuration["Subject"] = ConfigSettingFactory.CreateField<string>(_subject);
                Extender.Configuration["Importance"] = ConfigSettingFactory.CreateField<string>(_importance.ToString());
                Extender.Configuration["Body"] = ConfigSettingFactory.CreateField<string>(_body);
                Extender.Configuration["HTMLEmail"] = ConfigSettingFactory.CreateField<string>(_htmlEmail.ToString());
                // HasAttachements reads _attachments directly, so this setting needs the
                // collection to exist.
                Extender.Configuration["HasAttachment"] = new K2Field(new ValueTypePart(HasAttachements.ToString()));
                Extender.Configuration["Attachments"] = GetRuntimeAttachmentsCollection();
            }
        }

        #endregion

        /// <summary>
        /// Builds the runtime attachments description as a sequence of parts that read as XML text:
        /// a mailevent element wrapping an attachments element. Items that are not SmartObject list
        /// fields are written tag by tag, with literal tags as value parts and the item's own parts
        /// between them. A list-field item becomes a single DecoratorPart with the XmlList option.
        /// For example, no attachments gives just
        /// &lt;mailevent&gt;&lt;attachments&gt;&lt;/attachments&gt;&lt;/mailevent&gt;.
        /// </summary>
        private K2Field GetRuntimeAttachmentsCollection()
        {
            K2Field value = new K2Field();
            value.Parts.Add(new ValueTypePart("<mailevent>"));
            value.Parts.Add(new ValueTypePart("<attachments>"));

            // _attachments is null only after Dispose; in that case the method still returns the
            // empty wrapper.
            if (_attachments != null)
            {
                foreach (MailAttachmentItem item in _attachments)
                {
                    if (!item.IsSOListField)
                    {
                        value.Parts.Add(new ValueTypePart("<attachment>"));

                        value.Parts.Add(new ValueTypePart("<isfileondisk>"));
                        value.Parts.Add(item.IsFileOnDisk.ToString());
                        value.Parts.Add(new ValueTypePart("</isfileondisk>"));

                        value.Parts.Add(new ValueTypePart("<isencodingtext>"));
                        value.Parts.Add(item.IsEncodingText.ToString());
                        value.Parts.Add(new ValueTypePart("</isencodingtext>"));

                        value.Parts.Add(new ValueTypePart("<isencodingenabled>"));
                        value.Parts.Add(item.IsEncodingEnabled.ToString());
                        value.Parts.Add(new ValueTypePart("</isencodingenabled>"));

                        value.Parts.Add(new ValueTypePart("<isxmlfield>"));
                        value.Parts.Add(item.IsXmlField.ToString());
                        value.Parts.Add(new ValueTypePart("</isxmlfield>"));

                        value.Parts.Add(new ValueTypePart("<isipattachments>"));
                        if (!item.IsFileOnDisk)
                            value.Parts.Add(false.ToString());
                        else
                        {
                            value.Parts.Add(new ValueTypePart("False"));
                        }
                        value.Parts.Add(new ValueTypePart("</isipattachments>"));

                        value.Parts.Add(new ValueTypePart("<xmlfieldxpath>"));
                        value.Parts.Add(item.xmlFieldXPath);
                        value.Parts.Add(new ValueTypePart("</xmlfieldxpath>"));

                        value.Parts.Add(new ValueTypePart("<isstringfield>"));
                        value.Parts.Add(item.IsStringField.ToString());
                        value.Parts.Add(new ValueTypePart("</isstringfield>"));

                        value.Parts.Add(new ValueTypePart("<issofield>"));
                        value.Parts.Add(item.IsSOField.ToString());
                        value.Parts.Add(new ValueTypePart("</issofield>"));

                        value.Parts.Add(new ValueTypePart("<issolistfield>"));
                        value.Parts.Add(item.IsSOListField.ToString());
                        value.Parts.Add(new ValueTypePart("</issolistfield>"));

                        value.Parts.Add(new ValueTypePart("<issinglelineattachments>"));
                        value.Parts.Add(item.IsSingleLineAttachments.ToString());
                        value.Parts.Add(new ValueTypePart("</issinglelineattachments>"));

                        value.Parts.Add(new ValueTypePart("<isinlinefunction>"));
                        value.Parts.Add(item.IsInlineFunction.ToString());
                        value.Parts.Add(new ValueTypePart("</isinlinefunction>"));

                        value.Parts.Add(new ValueTypePart("<filename>"));
                        // FileName and Location are copied part by part, so any non-literal parts
                        // they hold keep their kind in the output instead of being turned into
                        // text here.
                        value.Parts.AddRange(item.FileName.Parts.ToArray());
                        value.Parts.Add(new ValueTypePart("</filename>"));

                        value.Parts.Add(new ValueTypePart("<location>"));
                        value.Parts.AddRange(item.Location.Parts.ToArray());
                        value.Parts.Add(new ValueTypePart("</location>"));

                        value.Parts.Add(new ValueTypePart("<fieldname>"));
                        // The fieldname element is filled only when the content starts with an
                        // XmlFieldPart, using that part's XmlFieldName. Otherwise it stays empty.
                        if (item.Content.Parts.Count > 0 && item.Content.Parts[0] is XmlFieldPart)
                            value.Parts.Add(new ValueTypePart((item.Content.Parts[0] as XmlFieldPart).XmlFieldName));
                        value.Parts.Add(new ValueTypePart("</fieldname>"));

                        value.Parts.Add(new ValueTypePart("<content>"));
                        if (item.Content.Parts.Count > 0)
                            value.Parts.AddRange(item.Content.Parts.ToArray());
                        value.Parts.Add(new ValueTypePart("</content>"));

                        // The xmlfilename and xmlfilecontent elements are always written empty for
                        // single items, so those items carry the same child element names that the
                        // list settings below declare.
                        value.Parts.Add(new ValueTypePart("<xmlfilenamefield>"));
                        value.Parts.Add(new ValueTypePart("</xmlfilenamefield>"));

                        value.Parts.Add(new ValueTypePart("<xmlfilenamexpath>"));
                        value.Parts.Add(new ValueTypePart("</xmlfilenamexpath>"));

                        value.Parts.Add(new ValueTypePart("<xmlfilenamefieldscope>"));
                        value.Parts.Add(new ValueTypePart("</xmlfilenamefieldscope>"));

                        value.Parts.Add(new ValueTypePart("<xmlfilecontentfield>"));
                        value.Parts.Add(new ValueTypePart("</xmlfilecontentfield>"));

                        value.Parts.Add(new ValueTypePart("<xmlfilecontentxpath>"));
                        value.Parts.Add(new ValueTypePart("</xmlfilecontentxpath>"));

                        value.Parts.Add(new ValueTypePart("<xmlfilecontentfieldscope>"));
                        value.Parts.Add(new ValueTypePart("</xmlfilecontentfieldscope>"));

                        value.Parts.Add(new ValueTypePart("</attachment>"));
                    }
                    else if (item.IsSOListField && item.ListContent.Parts[0] is SmartObjectFieldPart)
                    {
                        (item.ListContent.Parts[0] as SmartObjectFieldPart).ListType = Framework.Data.ListType.Collection;
                        // A list item first has its leading part switched to ListType.Collection.
                        // It is then described by the element name attachment and the 19 child
                        // names, in the order given here. An IsSOListField item whose first list
                        // part is not a SmartObjectFieldPart adds nothing to the output.
                        XmlListSettings settings = new XmlListSettings("attachment", new[] {"content", 
                                                                               "filename", 
                                                                               "isfileondisk", 
                                                                               "isencodingtext", 
                                                                               "isencodingenabled", 
                                                                               "isxmlfield", 
                                                                               "xmlfieldxpath", 
                                                                               "isipattachments",
                                                                               "isstringfield",
                                                                               "issofield",
                                                                               "issolistfield",
                                                                               "fieldname",
                                                                               "location",
                                                                               "xmlfilenamefield",
                                                                               "xmlfilenamefieldscope",
                                                                               "xmlfilenamexpath",
                                                                               "xmlfilecontentfield",
                                                                               "xmlfilecontentfieldscope",
                                                                               "xmlfilecontentxpath"});

                        DecoratorPart decoratorPart = new DecoratorPart(item.ListContent.Parts[0], DecoratorPartOptions.XmlList, settings.ToString());
                        value.Parts.Add(decoratorPart);
                    }
                }
            }

            value.Parts.Add(new ValueTypePart("</attachments>"));
            value.Parts.Add(new ValueTypePart("</mailevent>"));

            return value;
        }

        /// <summary>
        /// Copies the recipient parts into a new field. Each list part is wrapped in a
        /// DecoratorPart with the FlattenList option and ";" as its argument, and single parts are
        /// left as they are. For example, parts [text "A", list L] become [text "A", FlattenList(L,
        /// ";")].
        /// </summary>
        private K2Field BuildRecipientField(K2Field recipientField)
        {
            K2Field value = new K2Field();

            foreach (K2FieldPart part in recipientField.Parts)
            {
                if (part.IsList)
                    value.Parts.Add(new DecoratorPart(part, DecoratorPartOptions.FlattenList, ";"));
                else
                    value.Parts.Add(part);
            }

            return ConfigSettingFactory.EnsureForType<string>(value);
        }

        /// <summary>
        /// Starts from the base clone and then sets each value on the copy through its properties.
        /// Non-empty K2Field values are cloned one by one, so the copy gets its own field objects
        /// for them. Empty ones are left as the base clone set them.
        /// </summary>
        public override T Clone<T>()
        {
            EmailEscalationAction copy = base.Clone<EmailEscalationAction>();
            // deep clone things here.
            if (!K2Field.IsNullOrEmpty(_smtpServer))
                copy.SMTPServer = _smtpServer.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_to))
                copy.To = _to.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_cc))
                copy.Cc = _cc.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_bcc))
                copy.Bcc = _bcc.Clone<K2Field>();

            copy.ToSpecify = _toSpecify;
            copy.ToDestinationUser = _toDestinationUser;
            copy.ToOriginator = _toOriginator;

            if (!K2Field.IsNullOrEmpty(_from))
                copy.From = _from.Clone<K2Field>();

            if (_importance < 3)
                copy.Importance = _importance;

            if (!K2Field.IsNullOrEmpty(_subject))
                copy.Subject = _subject.Clone<K2Field>();

            // Each attachment is cloned and added to the copy's collection, after any items that
            // collection already holds.
            if (_attachments != null && _attachments.Count > 0)
            {
                foreach (MailAttachmentItem item in _attachments)
                    copy.Attachments.Add(item.Clone<MailAttachmentItem>());
            }

            if (!K2Field.IsNullOrEmpty(_body))
                copy.Body = _body.Clone<K2Field>();

            copy.HTMLEmail = _htmlEmail;
            copy.IsHTMLTemplate = _isHtmlTemplate;
            // These three are assigned to the copy's fields directly, so no change notification
            // fires on the copy for them.
            copy._runAdvanceMode = _runAdvanceMode;
            copy._version = _version;
            copy._attachmentsVersion = _attachmentsVersion;

            return copy as T;
        }

        /// <summary>
        /// With disposing true, disposes each owned field and every attachment before clearing and
        /// disposing the collection. In both cases the references are then set to null, so the lazy
        /// getters would build fresh empty values on the next read. Base disposal runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_smtpServer != null) _smtpServer.Dispose();
                if (_from != null) _from.Dispose();
                if (_to != null) _to.Dispose();
                if (_cc != null) _cc.Dispose();
                if (_bcc != null) _bcc.Dispose();
                if (_subject != null) _subject.Dispose();

                if (_attachments != null)
                {
                    foreach (MailAttachmentItem item in _attachments)
                        item.Dispose();

                    _attachments.Clear();
                    _attachments.Dispose();
                }

                if (_body != null) _body.Dispose();
            }
            _smtpServer = null;
            _from = null;
            _to = null;
            _cc = null;
            _bcc = null;
            _subject = null;
            _attachments = null;
            _body = null;
            _references = null;

            base.Dispose(disposing);
        }

        public string TypeDescription
        {
            get { return Resource.TypeDescription_EmailEscalationAction; }
        }

        /// <summary>
        /// Returns a new array on each call, so callers cannot change the stored list through it.
        /// </summary>
        protected override string[] References
        {
            get
            {
                return _references.ToArray();
            }
        }

        /// <summary>
        /// Removes the last part only when it is a ValueTypePart whose DesignTimeValue is ";". An
        /// empty field, or one ending in any other part, is left alone.
        /// </summary>
        private void StripSeperator(K2Field k2Field)
        {
            if (k2Field.Parts.Count > 0 && k2Field.Parts[k2Field.Parts.Count - 1] is ValueTypePart && (k2Field.Parts[k2Field.Parts.Count - 1] as ValueTypePart).DesignTimeValue == ";")
                k2Field.Parts.RemoveAt(k2Field.Parts.Count - 1);
        }

        /// <summary>
        /// Calls the SMO service to get the Mail Email SMO
        /// </summary>
        /// <returns>The SMO on success</returns>
        private SmartObject GetEmailSmartObject()
        {
            // Each call opens its own connection, looks the SmartObject up by a fixed Guid, and
            // returns it from inside the using block, which then disposes the connection.
            SmartObjectClientServer so = new SmartObjectClientServer();
            using (var conn = so.CreateConnection())
            {
                conn.Open(DesignHelper.GetSmartObjectServerConnectionString());
                return so.GetSmartObject(new Guid("2e15968c-ba36-4262-a5ee-716c7c9c75ed"));
            }
        }

        /// <summary>
        /// Fills in the needed properties.
        /// Calls GetDefaultFieldFromEnvironment with the type of object that you want to pull.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns>The SmartObject Field Part</returns>
        private SmartObjectFieldPart CreateSmartObjectFieldPartFromSmartObject(SmartObject smartObject)
        {
            // The new part's Server is set to the environment's default field for SmartObjectField
            // before any method is bound to the part.
            return new SmartObjectFieldPart(smartObject) { Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SmartObjectField)) };
        }
        
        /// <summary>
        /// Binds the lookup to the Get_E_mail_For_Role_Users method with true as the third
        /// Initialize argument, as the group-users lookup does, while the single user and group
        /// lookups pass false. All return selections on the user part are cleared, and a clone of
        /// that part, not the part itself, becomes the Role_Name input.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForRoleUsers(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Role_Users", true);
            ResetUserFieldPart(userFieldPart);
            smartObjectFieldPart.Properties.Inputs["Role_Name"].Values[0] = new K2Field(new[] { userFieldPart.Clone<UserFieldPart>() });
            return smartObjectFieldPart;
        }

        /// <summary>
        /// Besides the FQN return and the group-name input, this lookup also gets
        /// User_Provider_Label, taken by GetSecurityLabelName from the part's Text up to the first
        /// colon.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForGroupUsers(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Group_Users", true);
            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;
            smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(new[] { userFieldPart.Clone<UserFieldPart>() });
            smartObjectFieldPart.Properties.Inputs["User_Provider_Label"].Values[0] = new K2Field(new[] { new ValueTypePart(GetSecurityLabelName(userFieldPart.Text)) });

            return smartObjectFieldPart;
        }

        private SmartObjectFieldPart GetFieldPartForEmailForGroup(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Group", false);
            ResetUserFieldPart(userFieldPart);
            // After ResetUserFieldPart, FQN is the only selected return on the user part that is
            // cloned into the input.
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;
            smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(new[] { userFieldPart.Clone<UserFieldPart>() });

            return smartObjectFieldPart;
        }

        private SmartObjectFieldPart GetFieldPartForEmailForUser(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_User", false);
            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;
            smartObjectFieldPart.Properties.Inputs["User_Fully_Qualified_Name"].Values[0] = new K2Field(new[] { userFieldPart.Clone<UserFieldPart>() });

            return smartObjectFieldPart;
        }

        /// <summary>
        /// Clears IsSelected on every return property of the user part. The callers then select
        /// only the one they need, or none in the role case.
        /// </summary>
        private void ResetUserFieldPart(UserFieldPart userFieldPart)
        {
            if (userFieldPart.Properties.Returns.Keys.Count > 0)
            {
                foreach (string key in userFieldPart.Properties.Returns.Keys)
                {
                    userFieldPart.Properties.Returns[key].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Returns the text before the first colon, so "ABC:Domain\Sales" gives "ABC". Text without
        /// a colon gives an empty string.
        /// </summary>
        private string GetSecurityLabelName(string fqn)
        {
            if (fqn.Contains(":"))
                return fqn.Substring(0, fqn.IndexOf(":"));
            return string.Empty;
        }
        #endregion
    }
}
