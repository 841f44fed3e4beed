/*
 * Models an e-mail step of a workflow at design time. Recipients, sender, subject, body and SMTP
 * server are held as field objects made of parts, alongside flags for the destination user, the
 * originator and HTML mode, and a collection of attachments. OnSave writes only non-default values
 * and OnLoad reads back whatever is present; OnLoad also turns legacy address item collections
 * into To, Cc and Bcc parts that call SmartObject methods to look up e-mail addresses. At build
 * time PrepareConfigurationForBuild flattens these settings into extender configuration entries,
 * including an XML-like attachments description assembled part by part. The version fields link
 * the steps: PrepareCodeFiles can require a version, OnSave then persists it and marks it known,
 * and the build writes the Server entry only while no version is known.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Mail.Resources;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Framework.Data;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Configuration;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Workflow.Common;
using System.IO;
using System.Xml;
using SourceCode.SharePoint.WebServices.Client;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Diagnostics;

namespace SourceCode.Workflow.Design.Mail
{
    /// <summary>
    /// Keeps one owned field object per message setting and disposes them together. Most getters
    /// recreate a missing field on first read, but Clone, OnSave, Dispose and the build code read
    /// the backing fields directly.
    /// </summary>
    public class MailEventItem : EventItem, IMailItemWithAttachments, IMailItem
    {
        /// <summary>
        /// Message text for the Obsolete attribute on Server, so any code reading Server gets a
        /// compiler warning carrying this text.
        /// </summary>
        private const string ObsoleteError = "The Server property on the mail event item is obsolete and will be removed in a future release.";

        /// <summary>
        /// Creates the attachment collection and the From, To, Cc, Bcc, Subject and Body fields up
        /// front, each owned by this item. OnLoad can therefore clear the attachment collection,
        /// and the build can walk the To, Cc and Bcc parts, without null checks. The SMTP server
        /// field is left to its lazy getter.
        /// </summary>
        public MailEventItem()
        {
            // The extender holds the configuration dictionary and the code file list that
            // PrepareConfigurationForBuild and PrepareCodeFiles fill.
            Extender = new WindowsWorkflowExtender();           
           _attachments = new MailAttachmentCollection(this);
            _to = new K2Field(this);
            _cc = new K2Field(this);
           _bcc = new K2Field(this);
            _from = new K2Field(this);
            _subject = new K2Field(this);
            _body = new K2Field(this);
            // Three entries are full paths under the configuration folder and the last is a
            // framework assembly given by file name only; References hands these out as an array.
            _references = new List<string>();
            _references.Add(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SmartObjects.Client.dll"));

            _references.Add(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll"));

            _references.Add(Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.dll"));

            _references.Add("System.Configuration.dll");

        }
        /// <summary>
        /// Has no setter and caches nothing. Every read builds a fresh field whose only part wraps
        /// the environment's default SmartObject server field, so two reads return two distinct
        /// objects. The build writes it only while no version is known.
        /// </summary>
        [Obsolete(ObsoleteError)]
        public K2Field Server
        {
            get
            {             
                K2Field newK2field = new K2Field(this);
                // The Process is passed as the service provider. When it yields no environment
                // library service, GetEnvironmentSmartObjectServer falls back to a temporary
                // settings manager that may contact the host server.
                newK2field.Parts.Add(new ArtifactLibraryFieldPart(GetEnvironmentSmartObjectServer(this.Process)));
                return newK2field;            
            }         
        }

        /// <summary>
        /// Not created by the constructor, so it stays null until the getter, a load or a clone
        /// assigns it; Dispose checks for null before disposing it.
        /// </summary>
        private K2Field _smtpServer;
        public SourceCode.Workflow.Authoring.K2Field SMTPServer
        {
            get
            {
                // The new field goes through the setter and its OnNotifyPropertyChanged call, so
                // the first read of an unset field takes the same path as an assignment. The From,
                // To, Cc, Bcc, Subject, Body and Attachments getters follow the same pattern.
                if (_smtpServer == null)
                    SMTPServer = new K2Field(this);
                return _smtpServer;
            }
            set { OnNotifyPropertyChanged("SMTPServer", ref _smtpServer, value); }
        }
     
        private K2Field _from;
        public K2Field From
        {
            get
            {
                if (_from == null)
                    From = new K2Field(this);
                return _from;
            }
            set { OnNotifyPropertyChanged("From", ref _from, value); }
        }

        private K2Field _to;
        public K2Field To
        {
            get
            {
                if (_to == null)
                    To = new K2Field(this);
                return _to;
            }
            set { OnNotifyPropertyChanged("To", ref _to, value); }
        }

        private K2Field _cc;
        public K2Field Cc
        {
            get
            {
                if (_cc == null)
                    Cc = new K2Field(this);
                return _cc;
            }
            set { OnNotifyPropertyChanged("Cc", ref _cc, value); }
        }

        private K2Field _bcc;
        public K2Field Bcc
        {
            get
            {
                if (_bcc == null)
                    Bcc = new K2Field(this);
                return _bcc;
            }
            set { OnNotifyPropertyChanged("Bcc", ref _bcc, value); }
        }

        /// <summary>
        /// Gates the To placeholder in GetPlaceHolders. Clone recomputes it from whether To has
        /// parts instead of copying it, and SetPlaceHolders clears it when the To placeholder is
        /// missing.
        /// </summary>
        private bool _toSpecify;
        public bool ToSpecify
        {
            get { return _toSpecify; }
            set { OnNotifyPropertyChanged("ToSpecify", ref _toSpecify, value); }
        }

        /// <summary>
        /// Sent to the build as a lowercase "true" or "false" entry; it is saved only when true.
        /// </summary>
        private bool _toDestinationUser;
        public bool ToDestinationUser
        {
            get { return _toDestinationUser; }
            set { OnNotifyPropertyChanged("ToDestinationUser", ref _toDestinationUser, value); }
        }

        /// <summary>
        /// When true, GetPlaceHolders adds an Originator placeholder holding this value, and
        /// SetPlaceHolders parses that placeholder back into the flag.
        /// </summary>
        private bool _toOriginator;
        public bool ToOriginator
        {
            get { return _toOriginator; }
            set { OnNotifyPropertyChanged("ToOriginator", ref _toOriginator, value); }
        }

        private K2Field _subject;
        public K2Field Subject
        {
            get
            {
                if (_subject == null)
                    Subject = new K2Field(this);
                return _subject;
            }
            set { OnNotifyPropertyChanged("Subject", ref _subject, value); }
        }

        /// <summary>
        /// Saved and cloned only when below 3, so any other value is not carried into a reload or a
        /// copy from here. The build writes it as decimal text, so 1 becomes "1".
        /// </summary>
        private int _importance;
        public int Importance
        {
            get { return _importance; }
            set { OnNotifyPropertyChanged("Importance", ref _importance, value); }
        }

        private K2Field _body;
        public K2Field Body
        {
            get
            {
                if (_body == null)
                    Body = new K2Field(this);
                return _body;
            }
            set { OnNotifyPropertyChanged("Body", ref _body, value); }
        }

        /// <summary>
        /// Saved, loaded and cloned only as true, and built as a lowercase flag.
        /// </summary>
        private bool _htmlEmail;
        public bool HTMLEmail
        {
            get { return _htmlEmail; }
            set { OnNotifyPropertyChanged("HTMLEmail", ref _htmlEmail, value); }
        }

        /// <summary>
        /// Saved and loaded, but not written to the build configuration by this class.
        /// </summary>
        private bool _isHtmlTemplate;
        public bool IsHTMLTemplate
        {
            get { return _isHtmlTemplate; }
            set { OnNotifyPropertyChanged("IsHTMLTemplate", ref _isHtmlTemplate, value); }
        }

        /// <summary>
        /// Counts the backing collection directly rather than going through the lazy getter. The
        /// build sends this value as "True" or "False" from bool.ToString, whereas the other flags
        /// are lowercased.
        /// </summary>
        public bool HasAttachements
        {
            get
            {
                if (_attachments.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The getter recreates an empty collection owned by this item when the field is null.
        /// OnLoad clears and refills the existing collection instead of replacing it.
        /// </summary>
        private MailAttachmentCollection _attachments;
        public MailAttachmentCollection Attachments
        {
            get
            {
                if (_attachments == null)
                    Attachments = new MailAttachmentCollection(this);
                return _attachments;
            }
            set { OnNotifyPropertyChanged("Attachments", ref _attachments, value); }
        }

        /// <summary>
        /// Saved, loaded and copied only as true; a false value is never written.
        /// </summary>
        private bool _runAdvanceMode;
        public bool RunAdvanceMode
        {
            get { return _runAdvanceMode; }
            set { OnNotifyPropertyChanged("RunAdvanceMode", ref _runAdvanceMode, value); }
        }

        /// <summary>
        /// Version number that PrepareCodeFiles stamps on an item when it loads the code files from
        /// disk.
        /// </summary>
        public const int LatestVersion = 2;

        /// <summary>
        /// New items start at the latest attachments version. OnLoad sets this to 1 when the saved
        /// content has no AttachmentsVersion property.
        /// </summary>
        private int _attachmentsVersion = 2;
        public int AttachmentsVersion
        {
            get { return _attachmentsVersion; }
            set { OnNotifyPropertyChanged("AttachmentsVersion", ref _attachmentsVersion, value); }
        }
                

        public const int LatestAttachmentsVersion = 2;
        public const string SimpleModeAttachmentFileName = "{B5EEFC50-FDC9-4AE5-BDA8-4535A414887A}";

        /// <summary>
        /// Filled once by the constructor and set to null by Dispose.
        /// </summary>
        private List<string> _references;
        /// <summary>
        /// True once a Version has been assigned, loaded or saved. While it is false, the build
        /// adds the legacy Server entry.
        /// </summary>
        private bool _hasVersion;
        /// <summary>
        /// Set only by PrepareCodeFiles after it loads code files from disk, so that OnSave writes
        /// Version even for an item that had none.
        /// </summary>
        private bool _requiresVersion;

        private int _version;
        public int Version
        {
            get { return _version; }
            // Any assignment, including one that repeats the value already held, marks the version
            // as known. From then on the build stops emitting the Server entry.
            set
            {
                _hasVersion = true;
                OnNotifyPropertyChanged("Version", ref _version, value);
            }
        }

        /// <summary>
        /// Starts from the base clone and then copies each setting through the public setters,
        /// deep-cloning fields and attachments. Empty fields and false flags are skipped, so for
        /// those the copy keeps whatever the base clone left in it. Version and attachments version
        /// are written to the copy's backing fields, so no notification fires and the copy's
        /// _hasVersion is not touched here.
        /// </summary>
        public override T Clone<T>()
        {
            MailEventItem newEvent = base.Clone<MailEventItem>();

            if (!K2Field.IsNullOrEmpty(_smtpServer))
            {
                newEvent.SMTPServer = _smtpServer.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_to))
            {
                newEvent.To = _to.Clone<K2Field>();
            }

            // ToSpecify is derived, not copied. A source whose To holds two parts gives the copy
            // true even if the source's own ToSpecify was false, and an empty To gives false.
            if (!K2Field.IsNullOrEmpty(_to) && _to.Parts.Count > 0)
                newEvent.ToSpecify = true;
            else
                newEvent.ToSpecify = false;

            if (_toDestinationUser)
            {
                newEvent.ToDestinationUser = _toDestinationUser;
            }

            if (_toOriginator)
            {
                newEvent.ToOriginator = _toOriginator;
            }

            if (_runAdvanceMode)
            {
                newEvent.RunAdvanceMode = _runAdvanceMode;
            }

            if (!K2Field.IsNullOrEmpty(_cc))
            {
                newEvent.Cc = _cc.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_bcc))
            {
                newEvent.Bcc = _bcc.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_from))
            {
                newEvent.From = _from.Clone<K2Field>();
            }

            if (!K2Field.IsNullOrEmpty(_subject))
            {
                newEvent.Subject = _subject.Clone<K2Field>();
            }

            // Only importance values below 3 are carried over, matching the rule in OnSave.
            if (_importance < 3)
            {
                newEvent.Importance = _importance;
            }

            if (!K2Field.IsNullOrEmpty(_body))
            {
                newEvent.Body = _body.Clone<K2Field>();
            }

            if (_htmlEmail)
            {
                newEvent.HTMLEmail = _htmlEmail;
            }

            // Each attachment is cloned and added through the copy's Attachments getter, which
            // recreates the collection on the copy if it is null.
            if (_attachments != null && _attachments.Count > 0)
            {
                foreach (MailAttachmentItem attachment in _attachments)
                {
                    newEvent.Attachments.Add(attachment.Clone<MailAttachmentItem>());
                }
            }

            newEvent._version = _version;
            newEvent._attachmentsVersion = _attachmentsVersion;
            return newEvent as T;
        }

        #region Public Methods

        /// <summary>
        /// Disposes the owned fields only when disposing is true, but clears every reference in
        /// both cases. Base disposal runs last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_smtpServer != null)
                    _smtpServer.Dispose();

                if (_from != null)
                    _from.Dispose();

                if (_to != null)
                    _to.Dispose();

                if (_cc != null)
                    _cc.Dispose();

                if (_bcc != null)
                    _bcc.Dispose();

                if (_subject != null)
                    _subject.Dispose();

                if (_body != null)
                    _body.Dispose();

                // Items are disposed while the collection still holds them; after Clear they could
                // no longer be reached from here.
                if (_attachments != null)
                {
                    foreach (MailAttachmentItem attach in _attachments)
                    {
                        attach.Dispose();
                    }
                    _attachments.Clear();
                    _attachments.Dispose();
                }
            }

            // After this point, members that read the backing fields directly, such as
            // HasAttachements, OnSave and References, must not be called.
            _smtpServer = null;
            _from = null;
            _to = null;
            _cc = null;
            _bcc = null;
            _subject = null;
            _body = null;
            _attachments = null;
            _references = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// The base content loads first. Each property is read only when present, so a missing one
        /// leaves the constructor's value in place. Fields are assigned through their setters,
        /// while flags and numbers are written straight to the backing fields without notification.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            #region Load ControlInfo

            if (content.HasProperty("SMTPServer"))
            {
                this.SMTPServer = (K2Field)content.GetPropertyAsPersistableObject("SMTPServer");
            }

            if (content.HasProperty("To"))
            {
                this.To = (K2Field)content.GetPropertyAsPersistableObject("To");
            }

            if (content.HasProperty("ToSpecify"))
            {
                _toSpecify = content.GetPropertyAsBoolean("ToSpecify");
            }

            if (content.HasProperty("ToDestinationUser"))
            {
                _toDestinationUser = content.GetPropertyAsBoolean("ToDestinationUser");
            }

            if (content.HasProperty("ToOriginator"))
            {
                _toOriginator = content.GetPropertyAsBoolean("ToOriginator");
            }

            if (content.HasProperty("Cc"))
            {
                this.Cc = (K2Field)content.GetPropertyAsPersistableObject("Cc");
            }

            if (content.HasProperty("Bcc"))
            {
                this.Bcc = (K2Field)content.GetPropertyAsPersistableObject("Bcc");
            }

            if (content.HasProperty("From"))
            {
                this.From = (K2Field)content.GetPropertyAsPersistableObject("From");
            }

            if (content.HasProperty("Subject"))
            {
                this.Subject = (K2Field)content.GetPropertyAsPersistableObject("Subject");
            }

            if (content.HasProperty("Importance"))
            {
                _importance = content.GetPropertyAsInteger("Importance");
            }

            if (content.HasProperty("Body"))
            {
                this.Body = (K2Field)content.GetPropertyAsPersistableObject("Body");
            }

            if (content.HasProperty("HTMLEmail"))
            {
                _htmlEmail = content.GetPropertyAsBoolean("HTMLEmail");
            }

            if (content.HasProperty("IsHTMLTemplate"))
            {
                _isHtmlTemplate = content.GetPropertyAsBoolean("IsHTMLTemplate");
            }

            if (content.HasProperty("RunAdvanceMode"))
            {
                _runAdvanceMode = content.GetPropertyAsBoolean("RunAdvanceMode");
            }

            // Content without AttachmentsVersion is treated as version 1 rather than the
            // constructor's 2.
            if (content.HasProperty("AttachmentsVersion"))
            {
                _attachmentsVersion = content.GetPropertyAsInteger("AttachmentsVersion");
            }
            else
            {
                _attachmentsVersion = 1;
            }

            // The existing collection, which this item owns, is emptied and filled in place rather
            // than replaced.
            if (content.HasProperty("Attachments"))
            {
                _attachments.Clear();
                content.GetListProperty("Attachments", _attachments);
            }

            // To Attribute Backwards Compat - address item to collection 
            if (content.HasProperty("AddressItemToCollection"))
            {
                // Each saved legacy To address becomes parts appended to To, after any parts
                // already loaded from the To property above, with every address followed by a ";"
                // value part.
                AddressItemCollection addressItemcollection = new AddressItemCollection((PersistableContainerObject)this);
                content.GetListProperty("AddressItemToCollection", addressItemcollection);
                foreach (AddressItem address in addressItemcollection)
                {
                    SmartObject smartObject = null;
                    UserFieldPart userFieldPart = null;
                    SmartObjectFieldPart smartObjectFieldPart = null;
                    // Only an address made of a single user part is turned into a SmartObject
                    // lookup. Addresses with several parts, and single parts of other types, are
                    // copied across unchanged.
                    if (address.K2Field.Parts.Count == 1)
                    {
                        if ((address.K2Field.Parts[0] as UserFieldPart) != null)
                        {
                            // Each converted address fetches the e-mail SmartObject over its own
                            // server connection, so this conversion contacts the SmartObject
                            // server once per user address.
                            smartObject = GetEmailSmartObject();
                            userFieldPart = address.K2Field.Parts[0] as UserFieldPart;
                            // The new part's Server is set to the environment's default
                            // SmartObject field; the helpers below then initialize it for one
                            // specific method.
                            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

                            // Email and User types both branch on the kind of user part: a user
                            // calls the per-user method, a group calls the group method, and any
                            // other kind leaves the part as created. The Group and Role types call
                            // the methods that expand to the members of a group or a role.
                            switch (address.AddressType)
                            {
                                case eAddressType.Email:
                                case eAddressType.User:
                                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                    {
                                        smartObjectFieldPart = GetFieldPartForEmailForUser(smartObject, userFieldPart, smartObjectFieldPart);
                                    }
                                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                    {
                                        smartObjectFieldPart = GetFieldPartForEmailForGroup(smartObject, userFieldPart, smartObjectFieldPart);
                                    }

                                    // Only the E_mail return of the chosen method is selected, so
                                    // that is the value this part contributes to the recipient
                                    // list.
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    To.Parts.Add(smartObjectFieldPart);
                                    break;
                                case eAddressType.Group:
                                    smartObjectFieldPart = GetFieldPartForEmailForGroupUsers(smartObject, userFieldPart, smartObjectFieldPart);
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    To.Parts.Add(smartObjectFieldPart);
                                    break;
                                case eAddressType.Role:
                                    smartObjectFieldPart = GetFieldPartForEmailForRoleUsers(smartObject, userFieldPart, smartObjectFieldPart);
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    To.Parts.Add(smartObjectFieldPart);
                                    break;
                            }
                        }
                        else
                        {
                            To.Parts.AddRange(address.K2Field.Parts.ToArray());
                        }
                    }
                    else
                    {
                        To.Parts.AddRange(address.K2Field.Parts.ToArray());
                    }
                    // A separator follows every address, so addresses A and B give A ; B ; and
                    // StripSeperator then removes the final one, leaving A ; B.
                    To.Parts.Add(new ValueTypePart(";"));
                }
                StripSeperator(To);
            }
            // CC Attribute Backwards Compat - address item cc collection
            if (content.HasProperty("AddressItemCcCollection"))
            {
                // Same conversion as the To block above, appended to Cc, with the trailing
                // separator removed at the end.
                AddressItemCollection addressItemcollection = new AddressItemCollection((PersistableContainerObject)this);
                content.GetListProperty("AddressItemCcCollection", addressItemcollection);
                foreach (AddressItem address in addressItemcollection)
                {
                    SmartObject smartObject = null;
                    UserFieldPart userFieldPart = null;
                    SmartObjectFieldPart smartObjectFieldPart = null;
                    if (address.K2Field.Parts.Count == 1)
                    {
                        if ((address.K2Field.Parts[0] as UserFieldPart) != null)
                        {
                            smartObject = GetEmailSmartObject();
                            userFieldPart = address.K2Field.Parts[0] as UserFieldPart;
                            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

                            switch (address.AddressType)
                            {
                                case eAddressType.Email:
                                case eAddressType.User:
                                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                    {
                                        smartObjectFieldPart = GetFieldPartForEmailForUser(smartObject, userFieldPart, smartObjectFieldPart);
                                    }
                                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                    {
                                        smartObjectFieldPart = GetFieldPartForEmailForGroup(smartObject, userFieldPart, smartObjectFieldPart);
                                    }

                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    Cc.Parts.Add(smartObjectFieldPart);
                                    break;
                                case eAddressType.Group:
                                    smartObjectFieldPart = GetFieldPartForEmailForGroupUsers(smartObject, userFieldPart, smartObjectFieldPart);
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    Cc.Parts.Add(smartObjectFieldPart);
                                    break;
                                case eAddressType.Role:
                                    smartObjectFieldPart = GetFieldPartForEmailForRoleUsers(smartObject, userFieldPart, smartObjectFieldPart);
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    Cc.Parts.Add(smartObjectFieldPart);
                                    break;
                            }
                        }
                        else
                        {
                            Cc.Parts.AddRange(address.K2Field.Parts.ToArray());
                        }
                    }
                    else
                    {
                        Cc.Parts.AddRange(address.K2Field.Parts.ToArray());
                    }
                    Cc.Parts.Add(new ValueTypePart(";"));
                }
                StripSeperator(Cc);
            }
            // Bcc Attribute Backwards Compat - address item bcc collection
            if (content.HasProperty("AddressItemBccCollection"))
            {
                // Same conversion as the To block above, appended to Bcc, with the trailing
                // separator removed at the end.
                AddressItemCollection addressItemcollection = new AddressItemCollection((PersistableContainerObject)this);
                content.GetListProperty("AddressItemBccCollection", addressItemcollection);
                foreach (AddressItem address in addressItemcollection)
                {
                    SmartObject smartObject = null;
                    UserFieldPart userFieldPart = null;
                    SmartObjectFieldPart smartObjectFieldPart = null;
                    if (address.K2Field.Parts.Count == 1)
                    {
                        if ((address.K2Field.Parts[0] as UserFieldPart) != null)
                        {
                            smartObject = GetEmailSmartObject();
                            userFieldPart = address.K2Field.Parts[0] as UserFieldPart;
                            smartObjectFieldPart = CreateSmartObjectFieldPartFromSmartObject(smartObject);

                            switch (address.AddressType)
                            {
                                case eAddressType.Email:
                                case eAddressType.User:
                                    if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.User)
                                    {
                                        smartObjectFieldPart = GetFieldPartForEmailForUser(smartObject, userFieldPart, smartObjectFieldPart);
                                    }
                                    else if (userFieldPart.UserPartType == UserFieldPart.UserPartTypes.Group)
                                    {
                                        smartObjectFieldPart = GetFieldPartForEmailForGroup(smartObject, userFieldPart, smartObjectFieldPart);
                                    }

                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    Bcc.Parts.Add(smartObjectFieldPart);
                                    break;
                                case eAddressType.Group:
                                    smartObjectFieldPart = GetFieldPartForEmailForGroupUsers(smartObject, userFieldPart, smartObjectFieldPart);
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    Bcc.Parts.Add(smartObjectFieldPart);
                                    break;
                                case eAddressType.Role:
                                    smartObjectFieldPart = GetFieldPartForEmailForRoleUsers(smartObject, userFieldPart, smartObjectFieldPart);
                                    smartObjectFieldPart.Properties.Returns["E_mail"].IsSelected = true;
                                    Bcc.Parts.Add(smartObjectFieldPart);
                                    break;
                            }
                        }
                        else
                        {
                            Bcc.Parts.AddRange(address.K2Field.Parts.ToArray());
                        }
                    }
                    else
                    {
                        Bcc.Parts.AddRange(address.K2Field.Parts.ToArray());
                    }
                    Bcc.Parts.Add(new ValueTypePart(";"));
                }
                StripSeperator(Bcc);
            }

            // A saved Version marks the item as versioned. Without one the version is reset to 0
            // and left unmarked, so the next build includes the legacy Server entry.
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

            #endregion
        }

        /// <summary>
        /// Runs after the base preparation and acts only when the extender has a process but no
        /// code files yet. In that case it loads this event type's code files from disk and sets
        /// both the attachments version and the item version to their latest values. It also marks
        /// the version as required so the next OnSave writes it. These writes bypass the setters,
        /// so no change notification fires, and _hasVersion stays as it was until a save.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            if (Extender.Process != null)
            {
                //Check for an outdated code file.
                if (Extender.CodeFiles.Count == 0)
                {
                    _attachmentsVersion = LatestAttachmentsVersion;
                    // The string tells the resolver which set of code files to read from disk.
                    CodeFileResolver resolver = new CodeFileResolver(Extender, "Mail.MailEventItem\\EventItem");
                    CodeFile[] codefiles = resolver.GetCodeFilesFromDisk();

                    foreach (CodeFile codeFile in codefiles)
                    {
                        Extender.CodeFiles.Add(codeFile);
                    }

                    _requiresVersion = true;
                    _version = LatestVersion;
                }
            }
        }

        /// <summary>
        /// Fills the extender's configuration with one entry per setting, and writes nothing when
        /// there is no extender. Flags become lowercase text, so true gives "true", except
        /// HasAttachment. Importance is written as its decimal text.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            if (Extender != null)
            {
                base.PrepareConfigurationForBuild();

                if (!_hasVersion)
                {
                    // Only items whose _hasVersion flag is false get this entry, meaning content
                    // loaded without a Version that no setter call or save has since marked.
                    // PrepareCodeFiles alone does not set that flag.
                    Extender.Configuration["Server"] = Server;
                }

                // SMTPServer is read through its getter, so an unset server field is created here
                // before conversion.
                Extender.Configuration["SMTPServer"] = ConfigSettingFactory.CreateField<string>(SMTPServer);
                // Recipient lists go through BuildRecipientField, which flattens list parts into
                // ";"-joined text.
                Extender.Configuration["To"] = BuildRecipientField(_to);
                Extender.Configuration["Cc"] = BuildRecipientField(_cc);
                Extender.Configuration["Bcc"] = BuildRecipientField(_bcc);

                Extender.Configuration["ToSpecify"] = new K2Field(new ValueTypePart(_toSpecify.ToString().ToLower()));
                Extender.Configuration["ToDestinationUser"] = new K2Field(new ValueTypePart(_toDestinationUser.ToString().ToLower()));
                Extender.Configuration["ToOriginator"] = new K2Field(new ValueTypePart(_toOriginator.ToString().ToLower()));

                // From, Subject and Body are read from the backing fields and converted as string
                // fields.
                Extender.Configuration["From"] = ConfigSettingFactory.CreateField<string>(_from);
                Extender.Configuration["Subject"] = ConfigSettingFactory.CreateField<string>(_subject);

                Extender.Configuration["Importance"] = new K2Field(new ValueTypePart(_importance.ToString()));
                Extender.Configuration["Body"] = ConfigSettingFactory.CreateField<string>(_body);
                Extender.Configuration["HTMLEmail"] = new K2Field(new ValueTypePart(_htmlEmail.ToString().ToLower()));
                Extender.Configuration["HasAttachment"] = new K2Field(new ValueTypePart(HasAttachements.ToString()));

                // The attachment description is rebuilt from the current attachments on every
                // build.
                Extender.Configuration["Attachments"] = GetRuntimeAttachmentsCollection();

                // Engine Side
                
                Extender.Configuration["SmartObjectServerConnectionString"] = new K2Field();
            }
        }        

        /// <summary>
        /// Builds a new field from the recipient field's parts. A list part is wrapped in a
        /// decorator that flattens it with ";" between items, and any other part is added as it is.
        /// For example, parts [user list, ";", fixed text] become [flattened list, ";", fixed
        /// text]. The result is then given a string type by EnsureForType.
        /// </summary>
        private K2Field BuildRecipientField(K2Field recipientField)
        {
            K2Field fieldCollection = new K2Field();

            foreach (K2FieldPart fieldPart in recipientField.Parts)
            {
                if (fieldPart.IsList)
                {
                    fieldCollection.Parts.Add(new DecoratorPart(fieldPart, DecoratorPartOptions.FlattenList, ";"));
                }
                else
                {
                    fieldCollection.Parts.Add(fieldPart);
                }
            }

            return ConfigSettingFactory.EnsureForType<string>(fieldCollection);
        }

        /// <summary>
        /// Writes only what differs from the defaults OnLoad falls back to. Empty fields and false
        /// flags are omitted, importance is written only when below 3, and attachments only when
        /// there are any. AttachmentsVersion is written every time.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_smtpServer))
            {
                content.SetProperty("SMTPServer", _smtpServer);
            }

            if (!K2Field.IsNullOrEmpty(_to))
            {
                content.SetProperty("To", _to);
            }

            if (_toSpecify)
            {
                content.SetProperty("ToSpecify", _toSpecify);
            }

            if (_toDestinationUser)
            {
                content.SetProperty("ToDestinationUser", _toDestinationUser);
            }

            if (_toOriginator)
            {
                content.SetProperty("ToOriginator", _toOriginator);
            }

            if (!K2Field.IsNullOrEmpty(_cc))
            {
                content.SetProperty("Cc", _cc);
            }

            if (!K2Field.IsNullOrEmpty(_bcc))
            {
                content.SetProperty("Bcc", _bcc);
            }

            if (!K2Field.IsNullOrEmpty(_from))
            {
                content.SetProperty("From", _from);
            }

            if (!K2Field.IsNullOrEmpty(_subject))
            {
                content.SetProperty("Subject", _subject);
            }

            if (_importance < 3)
            {
                content.SetProperty("Importance", _importance);
            }

            if (!K2Field.IsNullOrEmpty(_body))
            {
                content.SetProperty("Body", _body);
            }

            if (_htmlEmail)
            {
                content.SetProperty("HTMLEmail", _htmlEmail);
            }

            if (_isHtmlTemplate)
            {
                content.SetProperty("IsHTMLTemplate", _isHtmlTemplate);
            }

            if (_runAdvanceMode)
            {
                content.SetProperty("RunAdvanceMode", _runAdvanceMode);
            }

            if (_attachments.Count > 0)
            {
                content.SetListProperty("Attachments", _attachments);
            }

            content.SetProperty("AttachmentsVersion", _attachmentsVersion);

            // Version is written once it is known or once PrepareCodeFiles has required it.
            // Marking it known here means later builds stop emitting the Server entry.
            if (_hasVersion || _requiresVersion)
            {
                content.SetProperty("Version", _version);
                _hasVersion = true;
            }
        }

        /// <summary>
        /// Adds the From, CC, BCC, Subject and Body placeholders on every call, To only when
        /// ToSpecify is set, and Originator only when ToOriginator is true, all on top of the base
        /// placeholders.
        /// </summary>
        protected override PlaceHolderCollection GetPlaceHolders()
        {
            PlaceHolderCollection items = base.GetPlaceHolders();

            PlaceHolder ph = new PlaceHolder("From", _from, true);
            ph.DisplayName = Resource.lblFrom;
            ph.Description = Resource.lblFromDescription;
            ph.ParentName = Event.Name;
            items.Add(ph);

            if (_toSpecify)
            {
                PlaceHolder pto = new PlaceHolder("To", _to, true);
                pto.DisplayName = Resource.lblTo;
                pto.Description = Resource.lblToDescription;
                pto.ParentName = Event.Name;
                items.Add(pto);
            }

            if (_toOriginator)
            {
                // Originator carries the flag as a new single-part field, which SetPlaceHolders
                // parses back into a boolean.
                K2Field _t = new K2Field(new ValueTypePart(_toOriginator));
                PlaceHolder po = new PlaceHolder("Originator", _t);
                po.DisplayName = Resource.lblOriginator;
                po.Description = Resource.lblOriginatorDescription;
                po.ParentName = Event.Name;
                items.Add(po);
            }

            ph = new PlaceHolder("CC", _cc, true);
            ph.DisplayName = Resource.lblCC;
            ph.Description = Resource.lblCCDescription;
            ph.ParentName = Event.Name;
            items.Add(ph);

            ph = new PlaceHolder("BCC", _bcc, true);
            ph.DisplayName = Resource.lblBCC;
            ph.Description = Resource.lblBCCDescription;
            ph.ParentName = Event.Name;
            items.Add(ph);

            ph = new PlaceHolder("Subject", _subject, true);
            ph.DisplayName = Resource.lblSubject;
            ph.Description = Resource.lblSubjectDescription;
            ph.ParentName = Event.Name;
            items.Add(ph);

            ph = new PlaceHolder("Body", _body, true);
            ph.DisplayName = Resource.lblBody;
            ph.Description = Resource.lblBodyDescription;
            ph.ParentName = Event.Name;
            items.Add(ph);

            // Attachment placeholders are numbered from 1 in collection order, so two attachments
            // give FileName1, Location1, FileName2 and Location2. The same number is formatted
            // into each display name.
            if (_attachments.Count > 0)
            {
                int i = 0;
                foreach (MailAttachmentItem item in _attachments)
                {
                    i += 1;
                    PlaceHolder pfilename = new PlaceHolder("FileName" + i.ToString(), item.FileName, true);
                    pfilename.DisplayName = string.Format(Resource.lblFileName, i.ToString());
                    pfilename.Description = Resource.lblFileNameDescription;
                    pfilename.ParentName = Event.Name;
                    items.Add(pfilename);

                    PlaceHolder plocation = new PlaceHolder("Location" + i.ToString(), item.Location, true);
                    plocation.DisplayName = string.Format(Resource.lblFileLocation, i.ToString());
                    plocation.Description = Resource.lblFileLocationDescription;
                    plocation.ParentName = Event.Name;
                    items.Add(plocation);
                }
            }
            return items;
        }

        /// <summary>
        /// Writes placeholder values straight to the backing fields, so no change notification
        /// fires. From, CC, BCC, Subject and Body are looked up without a Contains check and must
        /// be present, as GetPlaceHolders provides. A value that is not a field becomes null
        /// through the as cast.
        /// </summary>
        protected override void SetPlaceHolders(PlaceHolderCollection items)
        {
            _from = items["From"].Value as K2Field;
                
            // A missing To placeholder leaves _to unchanged but clears ToSpecify, matching
            // GetPlaceHolders, which adds To only when ToSpecify is set.
            if (items.Contains("To"))
            {
                _to = items["To"].Value as K2Field;

            }
            else
                _toSpecify = false;

            _cc = items["CC"].Value as K2Field;
            _bcc = items["BCC"].Value as K2Field;
            _subject = items["Subject"].Value as K2Field;
            _body = items["Body"].Value as K2Field;

            if (items.Contains("Originator"))
            {
                K2Field originator = items["Originator"].Value as K2Field;

                // The first part's value is parsed as a boolean, so "True" or "false" in any
                // letter case works. Text such as "yes" throws, is caught, and leaves ToOriginator
                // as it was; an empty field also leaves it unchanged.
                if (originator.Parts.Count > 0)
                {
                    try
                    {
                        _toOriginator = Boolean.Parse(originator.Parts[0].Value.ToString());
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // A missing Originator placeholder means the originator option is off.
                _toOriginator = false;
            }

            // Attachments are read while "FileName1", "FileName2"… exist, and the values are
            // written back to the existing attachments in the order they were numbered.
            if (items.Contains("FileName1"))
            {
                int i = 0;
                foreach (MailAttachmentItem attach in Attachments)
                {
                    i += 1;

                    if (items.Contains("FileName" + i.ToString()) == false)
                        break;

                    // Every FileName number present must also have its matching Location entry.
                    // Attachments beyond the last numbered entry keep their current values.
                    attach.FileName = items["FileName" + i.ToString()].Value as K2Field;
                    attach.Location = items["Location" + i.ToString()].Value as K2Field;
                }
            }
        }

        /// <summary>
        /// Returns false if any part's exact runtime type is not ValueTypePart, so even subclasses
        /// count as other parts. A field with no parts gives true.
        /// </summary>
        private bool K2FieldOnlyValueTypeParts(K2Field k2field)
        {
            bool returnVal = true;
            foreach (K2FieldPart part in k2field.Parts)
            {
                if (part.GetType().Equals(typeof(ValueTypePart)) == false)
                {
                    returnVal = false;
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Produces a field whose parts, once resolved and joined, form a mailevent element
        /// containing one attachments element. Tag text is added as literal value parts between the
        /// attachment's own parts. Each non-list attachment becomes one attachment element, while a
        /// SmartObject list attachment becomes a single decorator that expands per list item. With
        /// no attachments the result is just the four wrapper tags.
        /// </summary>
        private K2Field GetRuntimeAttachmentsCollection()
        {
            K2Field value = new K2Field();
            value.Parts.Add(new ValueTypePart("<mailevent>"));
            value.Parts.Add(new ValueTypePart("<attachments>"));

            if (_attachments != null)
            {
                foreach (MailAttachmentItem item in _attachments)
                {
                    if (item.IsSOListField == false)
                    {
                        value.Parts.Add(new ValueTypePart("<attachment>"));
                        value.Parts.Add(new ValueTypePart("<isfileondisk>"));
                        // Flags are added as bool.ToString text, which gives "True" or "False".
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
                        // IsIPAttachment also stores its result on the item, and the content
                        // branch below reads that stored flag, so this call must stay ahead of it.
                        // For files on disk the element gets "False" and the item's flag is left
                        // as it was.
                        if (item.IsFileOnDisk == false)
                        {
                            value.Parts.Add(IsIPAttachment(item).ToString());
                        }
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
                        // File name and location contribute all of their parts, so a value made of
                        // several parts is embedded whole.
                        value.Parts.AddRange(item.FileName.Parts.ToArray());
                        value.Parts.Add(new ValueTypePart("</filename>"));
                        value.Parts.Add(new ValueTypePart("<location>"));
                        value.Parts.AddRange(item.Location.Parts.ToArray());
                        value.Parts.Add(new ValueTypePart("</location>"));
                        value.Parts.Add(new ValueTypePart("<fieldname>"));
                        // The element is filled only when the content's first part is an XML field
                        // part; otherwise it stays empty.
                        if ((item.Content.Parts.Count > 0) && (item.Content.Parts[0] is XmlFieldPart))
                        {
                            value.Parts.Add(new ValueTypePart((item.Content.Parts[0] as XmlFieldPart).XmlFieldName));
                        }
                        value.Parts.Add(new ValueTypePart("</fieldname>"));
                        value.Parts.Add(new ValueTypePart("<content>"));
                        if (item.Content.Parts.Count > 0)
                        {
                            if (item.Content.Parts[0] is XmlFieldPart)
                            {
                                // For these attachments, when not encoded as text, the XML field
                                // part is rebuilt from the process or activity field of the same
                                // name and XML-encoded. The scope check ignores letter case, and a
                                // scope that is neither adds nothing to the content element. All
                                // other XML field content is XML-encoded as it stands.
                                if ((item.IsIPAttachments) && (!item.IsEncodingText))
                                {
                                    if ((item.Content.Parts[0] as XmlFieldPart).Scope.ToUpper() == "PROCESS")
                                        value.Parts.Add(new DecoratorPart(new XmlFieldPart(this.Event.Activity.Process.XmlFields[(item.Content.Parts[0] as XmlFieldPart).XmlFieldName]), DecoratorPartOptions.XmlEncode));
                                    if ((item.Content.Parts[0] as XmlFieldPart).Scope.ToUpper() == "ACTIVITY")
                                        value.Parts.Add(new DecoratorPart(new XmlFieldPart(this.Event.Activity.XmlFields[(item.Content.Parts[0] as XmlFieldPart).XmlFieldName]), DecoratorPartOptions.XmlEncode));
                                }
                                else
                                {
                                    value.Parts.Add(new DecoratorPart(item.Content.Parts[0], DecoratorPartOptions.XmlEncode));
                                }
                            }
                            else if (item.Content.Parts[0] is DataFieldPart)
                            {
                                // The data field part is cloned, so switching a byte array value
                                // type to string affects only the built copy and not the
                                // attachment's content.
                                K2FieldPart clonedPart = ((DataFieldPart)item.Content.Parts[0]).Clone<K2FieldPart>();
                                if (clonedPart.ValueType == typeof(System.Byte[]))
                                    clonedPart.ValueType = typeof(String);
                                value.Parts.Add(clonedPart);
                            }
                            else
                            {
                                // The two branches above use only the first content part; content
                                // of any other type is added with all of its parts unchanged.
                                value.Parts.AddRange(item.Content.Parts.ToArray());
                            }
                        }
                        value.Parts.Add(new ValueTypePart("</content>"));
                        value.Parts.Add(new ValueTypePart("<xmlfilenamefield>"));
                        // These six xmlfile* elements are filled only when the file name and
                        // content are both XML fields, the file is not on disk, and both XPaths
                        // select at least one node. Otherwise each element is written empty. The
                        // check confirms that both file name and content have parts before
                        // indexing them.
                        if (item.FileName.Parts.Count > 0 && item.Content.Parts.Count > 0 && !item.IsFileOnDisk && (item.FileName.Parts)[0] is XmlFieldPart && (item.Content.Parts)[0] is XmlFieldPart && IsXmlFileCollection(item))
                            value.Parts.Add(new ValueTypePart((item.FileName.Parts[0] as XmlFieldPart).XmlFieldName));
                        value.Parts.Add(new ValueTypePart("</xmlfilenamefield>"));
                        value.Parts.Add(new ValueTypePart("<xmlfilenamexpath>"));
                        if (item.FileName.Parts.Count > 0 && item.Content.Parts.Count > 0 && !item.IsFileOnDisk && (item.FileName.Parts)[0] is XmlFieldPart && (item.Content.Parts)[0] is XmlFieldPart && IsXmlFileCollection(item))
                            value.Parts.Add(new ValueTypePart((item.FileName.Parts[0] as XmlFieldPart).ExtendedXPath));
                        value.Parts.Add(new ValueTypePart("</xmlfilenamexpath>"));
                        value.Parts.Add(new ValueTypePart("<xmlfilenamefieldscope>"));
                        if (item.FileName.Parts.Count > 0 && item.Content.Parts.Count > 0 && !item.IsFileOnDisk && (item.FileName.Parts)[0] is XmlFieldPart && (item.Content.Parts)[0] is XmlFieldPart && IsXmlFileCollection(item))
                            value.Parts.Add(new ValueTypePart((item.FileName.Parts[0] as XmlFieldPart).Scope));
                        value.Parts.Add(new ValueTypePart("</xmlfilenamefieldscope>"));
                        value.Parts.Add(new ValueTypePart("<xmlfilecontentfield>"));
                        if (item.Content.Parts.Count > 0 && !item.IsFileOnDisk && (item.FileName.Parts)[0] is XmlFieldPart && (item.Content.Parts)[0] is XmlFieldPart && IsXmlFileCollection(item))
                            value.Parts.Add(new ValueTypePart((item.Content.Parts[0] as XmlFieldPart).XmlFieldName));
                        value.Parts.Add(new ValueTypePart("</xmlfilecontentfield>"));
                        value.Parts.Add(new ValueTypePart("<xmlfilecontentxpath>"));
                        if (item.Content.Parts.Count > 0 && !item.IsFileOnDisk && (item.FileName.Parts)[0] is XmlFieldPart && (item.Content.Parts)[0] is XmlFieldPart && IsXmlFileCollection(item))
                            value.Parts.Add(new ValueTypePart((item.Content.Parts[0] as XmlFieldPart).ExtendedXPath));
                        value.Parts.Add(new ValueTypePart("</xmlfilecontentxpath>"));
                        value.Parts.Add(new ValueTypePart("<xmlfilecontentfieldscope>"));
                        if (item.Content.Parts.Count > 0 && !item.IsFileOnDisk && (item.FileName.Parts)[0] is XmlFieldPart && (item.Content.Parts)[0] is XmlFieldPart && IsXmlFileCollection(item))
                            value.Parts.Add(new ValueTypePart((item.Content.Parts[0] as XmlFieldPart).Scope));
                        value.Parts.Add(new ValueTypePart("</xmlfilecontentfieldscope>"));
                        value.Parts.Add(new ValueTypePart("</attachment>"));
                    }
                    else if ((item.IsSOListField == true) && (item.ListContent.Parts[0] is SmartObjectFieldPart))
                    {
                        // The list type is set on the attachment's own part, so this change
                        // remains on the item after the build.
                        item.ListContent.Parts[0].ListType = ListType.IndividualItem;
                        // The settings list the same element names used for single attachments
                        // above, starting with attachment.
                        XmlListSettings settings = new XmlListSettings("attachment",
                                "content", "filename", "isfileondisk", "isencodingtext", "isencodingenabled", "isxmlfield", "xmlfieldxpath",
                                "isipattachments", "isstringfield", "issofield", "issolistfield", "fieldname", "location", "xmlfilenamefield", "xmlfilenamefieldscope",
                                "xmlfilenamexpath", "xmlfilecontentfield", "xmlfilecontentfieldscope", "xmlfilecontentxpath");
                        DecoratorPart xmlDecPart = new DecoratorPart(item.ListContent.Parts[0], DecoratorPartOptions.XmlList, settings.ToString());
                        value.Parts.Add(xmlDecPart);
                    }
                }
            }
            // Closing tags are added unconditionally, so an empty or null collection still gives a
            // complete wrapper.
            value.Parts.Add(new ValueTypePart("</attachments>"));
            value.Parts.Add(new ValueTypePart("</mailevent>"));
            return value;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Host server string from the configuration manager; the fallback below connects only when
        /// this is not empty.
        /// </summary>
        private static string ConnectionString
        {
            get { return ConfigurationManager.HostServer; }
        }

        /// <summary>
        /// Returns the default SmartObject server field of the current environment. When the
        /// provider supplies an environment library service, it asks that service and returns null
        /// if there is no current environment. With no provider or no service, it builds a
        /// temporary settings manager initialized first with false. Only when a host server string
        /// is configured and no environment templates were loaded does it connect, initialize again
        /// with true, and disconnect. Errors reach the caller, and the manager is disposed either
        /// way.
        /// </summary>
        internal static SourceCode.EnvironmentSettings.Client.EnvironmentField GetEnvironmentSmartObjectServer(IServiceProvider provider)
        {
            EnvironmentField field = null;
            IEnvironmentLibraryService svc = null;

            if (provider != null) svc = provider.GetService(typeof(IEnvironmentLibraryService)) as IEnvironmentLibraryService;

            if (svc != null)
            {
                if (svc.EnvironmentSettingsManager.CurrentEnvironment != null)
                {
                    field = svc.EnvironmentSettingsManager.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                }
            }
            else
            {
                EnvironmentSettingsManager manager = null;

                try
                {
                    manager = new EnvironmentSettingsManager(false);
                    manager.ConnectionString = ConnectionString;
                    manager.InitializeSettingsManager(false);

                    //We could have no server so lets fallback on an offline connection automatically.
                    if ((String.IsNullOrEmpty(ConnectionString) == false) && manager.EnvironmentTemplates.Count <= 0)
                    {
                        //At this point we may not be connected so lets connect if possible and update the cache.
                        manager.ConnectToServer();
                        manager.InitializeSettingsManager(true);
                        manager.Disconnect();
                    }

                    field = manager.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                    return field;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (manager != null)
                    {
                        manager.Dispose();
                        manager = null;
                    }
                }
            }

            return field;
        }

        /// <summary>
        /// Decides whether an attachment's content points inside an XML field whose value carries
        /// the attachment-present processing instruction, and stores the answer in
        /// item.IsIPAttachments before returning it. Content whose first part is not an XML field
        /// part is marked false. When no field is resolved, or its value lacks the marker, the
        /// stored flag is left unchanged and its earlier value is returned. Only an XPath longer
        /// than one character counts, so "/" gives false and "/root/file" gives true.
        /// </summary>
        private bool IsIPAttachment(MailAttachmentItem item)
        {
            XmlField content = null;
            // if the content is not a XML field, it is definitely not an attachment
            if (item.Content.Parts.Count > 0 && item.Content.Parts[0] is XmlFieldPart)
            {
                // we need to find the xml field that is being referenced in the attachment setting
                if ((item.Content.Parts[0] as XmlFieldPart).Scope.ToUpper() == "PROCESS")
                    content = this.Event.Activity.Process.XmlFields[(item.Content.Parts[0] as XmlFieldPart).XmlFieldName];
                else
                    if ((item.Content.Parts[0] as XmlFieldPart).Scope.ToUpper() == "ACTIVITY")
                        content = this.Event.Activity.XmlFields[(item.Content.Parts[0] as XmlFieldPart).XmlFieldName];
                //if we are able to find a field, we need to check the schema for the infopath tag
                if (content != null && content.Value.ToString().Contains("<?mso-infoPath-file-attachment-present ?>"))
                {
                    //an attachment needs to have an xpath pointing deeper than the root node
                    if ((item.Content.Parts[0] as XmlFieldPart).XPath.Length > 1)
                        item.IsIPAttachments = true;
                    else
                        item.IsIPAttachments = false;
                }
            }
            else
                item.IsIPAttachments = false;
            return item.IsIPAttachments;
        }

        /// <summary>
        /// Loads both referenced XML fields from their declared activity or process scope,
        /// and returns true when both XPaths select at least one node. Malformed field XML makes
        /// LoadXml throw.
        /// </summary>
        private bool IsXmlFileCollection(MailAttachmentItem item)
        {
            XmlDocument fileNameDoc = new XmlDocument();
            XmlDocument contentDoc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external entities or DTDs referenced by the
            // field values.
            fileNameDoc.XmlResolver = null;
            contentDoc.XmlResolver = null;
            // Both first parts must be XML field parts, which the callers check before calling;
            // otherwise the as cast would pass null to GetScopedXmlField.
            fileNameDoc.LoadXml(GetScopedXmlField(item.FileName.Parts[0] as XmlFieldPart).Value);
            contentDoc.LoadXml(GetScopedXmlField(item.Content.Parts[0] as XmlFieldPart).Value);
            XmlNodeList fileNameList = fileNameDoc.SelectNodes((item.FileName.Parts[0] as XmlFieldPart).ExtendedXPath);
            XmlNodeList contentList = contentDoc.SelectNodes((item.Content.Parts[0] as XmlFieldPart).ExtendedXPath);
            if (fileNameList.Count > 0 && contentList.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Only an ACTIVITY scope, in any letter case, selects the activity's fields; every other
        /// scope falls back to the process. IsIPAttachment, by contrast, resolves nothing for an
        /// unknown scope.
        /// </summary>
        private XmlField GetScopedXmlField(XmlFieldPart part)
        {
            if (part.Scope.ToUpper() == "ACTIVITY")
                return this.Event.Activity.XmlFields[part.XmlFieldName];
            return this.Event.Activity.Process.XmlFields[part.XmlFieldName];
        }

        #endregion

        #region IK2Attributes
        /// <summary>
        /// Builds a new array from the list on each call, so callers cannot change the stored list
        /// through the result.
        /// </summary>
        protected override string[] References { get { return _references.ToArray(); } }
        #endregion

        #region Smart Object Connection Methods

        /// <summary>
        /// Opens a connection with the design helper's connection string and fetches the
        /// SmartObject identified by the fixed Guid. The using block closes the connection before
        /// the caller uses the returned object. OnLoad calls this once for each legacy user address
        /// it converts.
        /// </summary>
        private SmartObject GetEmailSmartObject()
        {
            SmartObjectClientServer soServer = new SmartObjectClientServer();

            using (BaseAPIConnection rawSocket = soServer.CreateConnection())
            {
                rawSocket.Open(DesignHelper.GetSmartObjectServerConnectionString());
                return soServer.GetSmartObject(new Guid("2e15968c-ba36-4262-a5ee-716c7c9c75ed"));
            }
        }

        /// <summary>
        /// Returns the text before the first colon, so "LABEL:domain\group" gives "LABEL" and
        /// "a:b:c" gives "a". Text without a colon gives an empty string.
        /// </summary>
        private string GetSecurityLabelName(string fqn)
        {
            if (fqn.Contains(":"))
            {
                return fqn.Substring(0, fqn.IndexOf(":"));
            }

            return String.Empty;
        }

        /// <summary>
        /// Clears the selection on every return property of the user part, so only returns chosen
        /// afterwards stay selected. This changes the legacy address's own part, and the helpers
        /// take their clone only after this reset.
        /// </summary>
        private void ResetUserFieldPart(UserFieldPart userFieldPart)
        {
            if (userFieldPart.Properties.Returns.Keys.Count > 0)
            {
                foreach(string key in userFieldPart.Properties.Returns.Keys)
                {
                    userFieldPart.Properties.Returns[key].IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Creates a new part bound to the given SmartObject, with its Server taken from the
        /// environment's default SmartObject field; each Get helper then initializes it for one
        /// method.
        /// </summary>
        private SmartObjectFieldPart CreateSmartObjectFieldPartFromSmartObject(SmartObject smartObject)
        {
            return new SmartObjectFieldPart(smartObject)
                {
                    Server = DesignHelper.GetDefaultFieldFromEnvironment(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField))
                };
        }

        #region Email Methods

        /// <summary>
        /// Initializes the part for the role-members method, passing true as the third argument
        /// where the user and group helpers pass false, and puts a clone of the user part in
        /// Role_Name. No return is reselected after the reset, so the cloned input carries no
        /// selected return.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForRoleUsers(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Role_Users", true);
            
            ResetUserFieldPart(userFieldPart);

            smartObjectFieldPart.Properties.Inputs["Role_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());

            return smartObjectFieldPart;
        }

        /// <summary>
        /// Uses the group-members method with the group's FQN as input, together with a security
        /// label taken from the user part's text: "LABEL:group" gives "LABEL".
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForGroupUsers(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Group_Users", true);
            
            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;

            smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());
            smartObjectFieldPart.Properties.Inputs["User_Provider_Label"].Values[0] = new K2Field(new ValueTypePart(GetSecurityLabelName(userFieldPart.Text)));

            return smartObjectFieldPart;
        }

        /// <summary>
        /// Resolves the group's own address. The user part is reset and its FQN return selected
        /// before it is cloned into Group_Fully_Qualified_Name.
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForGroup(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_Group", false);

            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;

            smartObjectFieldPart.Properties.Inputs["Group_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());

            return smartObjectFieldPart;
        }

        /// <summary>
        /// Returns a SMO Field part for a user
        /// </summary>
        private SmartObjectFieldPart GetFieldPartForEmailForUser(SmartObject smartObject, UserFieldPart userFieldPart, SmartObjectFieldPart smartObjectFieldPart)
        {
            // The user part is reset, its FQN return selected, and then cloned, so the input
            // carries only the FQN return; the original part keeps that selection as well.
            smartObjectFieldPart.Initialize(smartObject, "Get_E_mail_For_User", false);

            ResetUserFieldPart(userFieldPart);
            userFieldPart.Properties.Returns["FQN"].IsSelected = true;            

            smartObjectFieldPart.Properties.Inputs["User_Fully_Qualified_Name"].Values[0] = new K2Field(userFieldPart.Clone<UserFieldPart>());

            return smartObjectFieldPart;
        }

        #endregion

        /// <summary>
        /// This function strips out the trailing ';' of the recipient collection.
        /// </summary>
        private void StripSeperator(K2Field k2Field)
        {
            // Removes at most one part, and only when the last part is a value part whose
            // design-time value is exactly ";". [A, ";"] becomes [A], while [A] or an empty field
            // stays as it is.
            if ((k2Field.Parts.Count > 0) && (k2Field.Parts[k2Field.Parts.Count - 1] is ValueTypePart) && ((K2FieldPart)(k2Field.Parts[k2Field.Parts.Count - 1] as ValueTypePart)).DesignTimeValue == ";")
            {
                k2Field.Parts.RemoveAt(k2Field.Parts.Count - 1);
            }
        }

        #endregion

        #region Enums

        /// <summary>
        /// Address kinds read from legacy address items in OnLoad, where Email and User share one
        /// branch.
        /// </summary>
        public enum eAddressType
        {
            User = 0,
            Email = 1,
            Group = 2,
            Role = 3
        }

        public enum eFieldType
        {
            To = 0,
            Cc = 1,
            Bcc = 2
        }

        #endregion
        
    }
}
