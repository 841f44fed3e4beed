/*
 * Edits one MailAttachmentItem through a wizard page where the user picks one of three attachment
 * sources: a file on disk (file name plus location), a dynamic file (file name plus a content
 * field), or a list of items. The wizard lifecycle drives the page: OnSetPluginContext and
 * OnActivate fill the controls through LoadData, OnValidate runs ValidateData, and OnDeactivate
 * writes the controls back through SaveData. When a field part is dropped into the content box,
 * k2txtContent_AddingFieldPart decides whether to accept it. k2txtContent_FieldPartAdded then
 * records what kind of part it was in the page's flag fields, and SaveData copies those flags onto
 * the item. AttachmentType_Checked keeps only the controls of the checked source enabled.
 */
#region Using directives

using System;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.Design.Mail;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SourceCode.Workflow.Management;
using System.ServiceModel;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Common.SharePoint.ProcessFields;
using SourceCode.Workflow.Wizards.Validation;
using SourceCode.Workflow.Wizards.SharePoint.Common;

#endregion

namespace SourceCode.Workflow.Wizards.Mail
{
    using Event = SourceCode.Workflow.Authoring.Event;
    public partial class MailEventItemAttachmentAddPage : WizardPage
    {
        /// <summary>
        /// These flags describe the kinds of field parts put into the content box. LoadData can
        /// raise them from the saved item, k2txtContent_FieldPartAdded raises them as parts arrive,
        /// and SaveData copies them onto the item as IsXmlField, IsIPAttachments, IsStringField and
        /// IsSOField.
        /// </summary>
        private bool IsXml = false;
        private bool IsIPAttachments = false;
        private bool IsString = false;
        private bool IsSOField = false;
        /// <summary>
        /// Holds the ExtendedXPath of the last XML part added whose ExtendedXPath was non-empty.
        /// LoadData does not read it from the item, so SaveData writes back an empty string unless
        /// such a part was added on this page.
        /// </summary>
        private string xmlFieldXPath = string.Empty;

        #region ctor

        /// <summary>
        /// Hands the attachment item to the base page. The page's methods read it back through
        /// DataObject cast to MailAttachmentItem. The radio and checkbox handlers are attached
        /// here, while the field-box handlers are attached later in InitializeK2Controls.
        /// </summary>
        public MailEventItemAttachmentAddPage(MailAttachmentItem attachmentitem)
            : base((PersistableContainerObject)attachmentitem)
        {
            this.PageHelpIndex = "10005";

            this.InitializeComponent();

            // All three radio buttons share one handler. That handler rereads all three IsChecked
            // states, so it does not matter which button raised the event.
            this.radMailEventItemAttachmentAddPage_FileOnDisk.Checked += new System.Windows.RoutedEventHandler(this.AttachmentType_Checked);
            this.radMailEventItemAttachmentAddPage_DynamicFile.Checked += new System.Windows.RoutedEventHandler(this.AttachmentType_Checked);
            this.radMailEventItemAttachmentAddPage_MultipleItems.Checked += new System.Windows.RoutedEventHandler(this.AttachmentType_Checked);
            this.checkboxMailEventItemAttachmentAddPage_EncodingText.Click += new System.Windows.RoutedEventHandler(this.EncodingText_Click);
        }

        /// <summary>
        /// Loads resources and data but not the field-box setup. The context services, browse
        /// buttons and content handlers are only wired in OnActivate.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            this.InitializeResources();

            this.LoadData();
        }

        /// <summary>
        /// LoadData runs last so that the field values and the encoding-checkbox state it sets
        /// replace the defaults left by InitializeK2Controls, which disables that checkbox.
        /// </summary>
        protected override bool OnActivate()
        {
            this.InitializeResources();
            this.InitializeK2Controls();
            this.LoadData();

            return true;
        }

        /// <summary>
        /// Each box that fails is marked with ShowK2Error before false is returned, so the user
        /// sees every error at once.
        /// </summary>
        protected override bool OnValidate()
        {
            return this.ValidateData();
        }

        /// <summary>
        /// SaveData either returns true or lets its exception escape. Its false path ends in a
        /// rethrow.
        /// </summary>
        protected override bool OnDeactivate()
        {
            return this.SaveData();
        }

        /// <summary>
        /// When disposing is true, the handlers are detached before each field box is disposed and
        /// nulled, so the boxes hold no references back into this page. The persistable object is
        /// disposed as well.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.k2txtContent != null)
                {
                    this.k2txtContent.FieldPartAdded -= k2txtContent_FieldPartAdded;
                    this.k2txtContent.AddingFieldPart -= k2txtContent_AddingFieldPart;
                    this.k2txtContent.Dispose();
                    this.k2txtContent = null;
                }
                if (this.k2txtFilename != null)
                {
                    this.k2txtFilename.AddingFieldPart -= k2txtContent_AddingFieldPart;
                    this.k2txtFilename.Dispose();
                    this.k2txtFilename = null;
                }
                if (this.k2txtLocation != null)
                {
                    this.k2txtLocation.AddingFieldPart -= k2txtContent_AddingFieldPart;
                    this.k2txtLocation.Dispose();
                    this.k2txtLocation = null;
                }
                if (this.k2txtMultipleItemList != null)
                {
                    this.k2txtMultipleItemList.AddingFieldPart -= k2txtContent_AddingFieldPart;
                    this.k2txtMultipleItemList.Dispose();
                    this.k2txtMultipleItemList = null;
                }
                if (_persistableObject != null)
                {
                    _persistableObject.Dispose();
                }
                if (this.radMailEventItemAttachmentAddPage_FileOnDisk != null)
                {
                    // Removing a handler through a newly created delegate works because delegate
                    // equality compares the target and the method, not the instance.
                    this.radMailEventItemAttachmentAddPage_FileOnDisk.Checked -= new System.Windows.RoutedEventHandler(this.AttachmentType_Checked);
                }
                if (this.radMailEventItemAttachmentAddPage_DynamicFile != null)
                {
                    this.radMailEventItemAttachmentAddPage_DynamicFile.Checked -= new System.Windows.RoutedEventHandler(this.AttachmentType_Checked);
                }
                if (this.radMailEventItemAttachmentAddPage_MultipleItems != null)
                {
                    this.radMailEventItemAttachmentAddPage_MultipleItems.Checked -= new System.Windows.RoutedEventHandler(this.AttachmentType_Checked);
                }
                if (this.checkboxMailEventItemAttachmentAddPage_EncodingText != null)
                {
                    this.checkboxMailEventItemAttachmentAddPage_EncodingText.Click -= new System.Windows.RoutedEventHandler(this.EncodingText_Click);
                }
            }
            // These references are cleared whether or not disposing is true, before the base class
            // disposes.
            _provider = null;
            _wizardHostService = null;
            this.radMailEventItemAttachmentAddPage_FileOnDisk = null;
            this.radMailEventItemAttachmentAddPage_DynamicFile = null;
            this.radMailEventItemAttachmentAddPage_MultipleItems = null;
            this.checkboxMailEventItemAttachmentAddPage_EncodingText = null;
            _persistableObject = null;
            base.Dispose(disposing);
        }

        #endregion ctor
        
        #region Properties

        private IServiceProvider _provider;
        /// <summary>
        /// Backing field for PersistableObject. The content-box handlers cast it to MailEvent and
        /// then to Event to reach the activity and the process, and Dispose disposes it.
        /// </summary>
        private PersistableObject _persistableObject;

        #region IDataServerBroker Members

        private SourceCode.Framework.IWizardHostService _wizardHostService;

        /// <summary>
        /// InitializeK2Controls reads CurrentWizard from this host, so it has to be assigned before
        /// the page is activated.
        /// </summary>
        public SourceCode.Framework.IWizardHostService WizardHost
        {
            get
            {
                return _wizardHostService;
            }
            set
            {
                _wizardHostService = value;
            }
        }

        #endregion

        #region IServiceProvider Members

        public IServiceProvider Provider
        {
            get
            {
                return _provider;
            }
            set
            {
                _provider = value;
            }
        }


        #endregion


        #region IPersistObject Members

        public PersistableObject PersistableObject
        {
            get
            {
                return _persistableObject;
            }
            set
            {
                _persistableObject = value;
            }
        }

        #endregion

        #region Convenience

        /// <summary>
        /// Returns null when DataObject is not a MailAttachmentItem. The load, validate and save
        /// methods repeat the same cast inline rather than using this property.
        /// </summary>
        public MailAttachmentItem AttachmentItem
        {
            get
            {
                return this.DataObject as MailAttachmentItem;
            }
        }
        #endregion

        #endregion Properties
        
        #region InitializeResources

        /// <summary>
        /// Applies localized text from the mail wizard resource set to this page. A failure is
        /// shown in a modal error box and is not rethrown, so the page keeps whatever text it
        /// already had.
        /// </summary>
        private void InitializeResources()
        {
            try
            {
                using (ResManager resManager = new ResManager("SourceCode.Workflow.Wizards.Mail.Resources.Resource"))
                {
                    resManager.InitializeResources(this);
                }
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }
        #endregion


        #region Init Controls

        /// <summary>
        /// Gives each of the five field boxes the current wizard as a PropertyWizard, which is null
        /// if the wizard is of another type. It then sets their shared properties and links each
        /// box to its browse button. The dynamic file name, content and list boxes are limited to a
        /// single field.
        /// </summary>
        private void InitializeK2Controls()
        {
            Shared.AddContextService(this.k2txtLocation, this.WizardHost.CurrentWizard as PropertyWizard);
            Shared.AddContextService(this.k2txtFilename, this.WizardHost.CurrentWizard as PropertyWizard);
            Shared.AddContextService(this.k2txtFilenameDynamic, this.WizardHost.CurrentWizard as PropertyWizard);
            Shared.AddContextService(this.k2txtContent, this.WizardHost.CurrentWizard as PropertyWizard);
            Shared.AddContextService(this.k2txtMultipleItemList, this.WizardHost.CurrentWizard as PropertyWizard);

            Shared.SetK2TextboxProperties(this.k2txtLocation, true);
            Shared.SetK2TextboxProperties(this.k2txtFilename, true);
            Shared.SetK2TextboxProperties(this.k2txtFilenameDynamic, true);
            Shared.SetK2TextboxProperties(this.k2txtContent, true);
            // Only the list box passes extra part types, SmartObjectFieldPart and
            // ComplexTypeReferenceFieldPart, to the shared textbox setup.
            Shared.SetK2TextboxProperties(this.k2txtMultipleItemList, true, new Type[] { typeof(SmartObjectFieldPart), typeof(ComplexTypeReferenceFieldPart) });

            this.k2txtLocation.ContextBrowserButton = this.cmdK2txtLocation;
            this.k2txtFilename.ContextBrowserButton = this.cmdK2txtFilename;
            this.k2txtFilenameDynamic.ContextBrowserButton = this.cmdK2txtFilenameDynamic;
            this.k2txtFilenameDynamic.SingleField = true;
            this.k2txtContent.ContextBrowserButton = this.cmdK2txtContent;
            this.k2txtContent.SingleField = true;
            this.k2txtContent.FieldPartAdded += k2txtContent_FieldPartAdded;
            this.k2txtContent.AddingFieldPart += k2txtContent_AddingFieldPart;
            // The encoding checkbox starts disabled. It is enabled again only when a String data
            // part is added to, or loaded into, the content box.
            this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = false;
            this.k2txtMultipleItemList.ContextBrowserButton = this.cmdK2txtMultipleItemList;
            this.k2txtMultipleItemList.SingleField = true;

        }

        /// <summary>
        /// Returns false to refuse a part. A DataFieldPart is refused unless its type is String or
        /// Memo, and a SmartObjectFieldPart is always accepted. An XmlFieldPart is refused when it
        /// matches the default-field schema, or when it is a valid integration field for any of the
        /// listed item types. Every other part is accepted.
        /// </summary>
        bool k2txtContent_AddingFieldPart(object sender, K2FieldPart part)
        {
            if (part is DataFieldPart && ((DataFieldPart)part).Type != DataTypes.String && ((DataFieldPart)part).Type != DataTypes.Memo)
                return false;
            else if (part is SmartObjectFieldPart)
                return true;
            else if (part is XmlFieldPart)
            {
                if (StandardValidation.EvaluateXmlFieldPartWithSchema(((Event)(this.PersistableObject as MailEvent)).Activity.Process, part as XmlFieldPart, "SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.xml"))
                    return false;
                else if(StandardValidation.IsValidSPIntegrationField(((Event)(this.PersistableObject as MailEvent)).Activity.Process, part as XmlFieldPart,
                        ItemTypes.Attachments, ItemTypes.List, ItemTypes.Item, ItemTypes.File, ItemTypes.Version))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Records the kind of part just added to the content box. The flags are only ever raised
        /// here, except IsIPAttachments, which the XML branch also lowers. Adding an XML part and
        /// then a String part therefore leaves both IsXml and IsString true for SaveData.
        /// </summary>
        void k2txtContent_FieldPartAdded(object sender, K2FieldPart part)
        {
            if(part is XmlFieldPart)
            {
                // An XML part turns the encoding option off and unchecks it. IsIPAttachments is
                // reset so that it is only raised again if the marker check below succeeds.
                this.IsXml = true;
                this.IsIPAttachments = false;

                this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = false;
                this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsChecked = false;
                if (!string.IsNullOrEmpty((part as XmlFieldPart).ExtendedXPath))
                    this.xmlFieldXPath = (part as XmlFieldPart).ExtendedXPath;

                XmlField xmlField = null;
                if (this.PersistableObject is MailEvent)
                {
                    // ToUpper makes the scope test case-insensitive. Any scope other than PROCESS
                    // or ACTIVITY leaves xmlField null, so IsIPAttachments stays false.
                    if ((part as XmlFieldPart).Scope.ToUpper() == "PROCESS")
                    {
                        xmlField = ((Event)(this.PersistableObject as MailEvent)).Activity.Process.XmlFields[(part as XmlFieldPart).XmlFieldName];
                    }
                    else if ((part as XmlFieldPart).Scope.ToUpper() == "ACTIVITY")
                    {
                        xmlField = ((Event)(this.PersistableObject as MailEvent)).Activity.XmlFields[(part as XmlFieldPart).XmlFieldName];
                    }
                }

                // The flag is raised only when the field's value contains the marker string and
                // the part's XPath is longer than one character. For example, an XPath of "/"
                // gives false, while "/a" gives true.
                if (xmlField != null && xmlField.Value.ToString().Contains("<?mso-infoPath-file-attachment-present ?>"))
                {
                    if ((part as XmlFieldPart).XPath.Length > 1)
                    {
                        this.IsIPAttachments = true;
                    }
                    else
                    {
                        this.IsIPAttachments = false;
                    }
                }
            }
            else if (part is DataFieldPart)
            {
                // A String part enables the encoding option and sets IsString. A Memo part
                // disables the option and leaves IsString unchanged.
                if (((DataFieldPart)part).Type == DataTypes.String)
                {
                    this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = true;
                    this.IsString = true;
                }
                else if (((DataFieldPart)part).Type == DataTypes.Memo)
                {
                    this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = false;
                }                

            }
            else if (part is SmartObjectFieldPart)
            {
                // A SmartObject part disables the encoding option and sets IsSOField.
                this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = false;
                this.IsSOField = true;
            }
        }

        #endregion Init Controls


        #region LoadData

        /// <summary>
        /// Chooses the mode from the saved item. IsFileOnDisk is tested first, then IsSOListField,
        /// and any other case falls to the dynamic mode. Only that mode's boxes are filled and its
        /// radio checked. The saved flags are then merged into the page's fields. The method
        /// returns true or rethrows.
        /// </summary>
        private bool LoadData()
        {
            bool result = true;
            // Disabled by default. Only the dynamic branch below re-enables it, and only when the
            // first content part is a String data part.
            this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = false;

            try
            {
                if ((this.DataObject as MailAttachmentItem).IsFileOnDisk)
                {
                    this.k2txtFilename.K2Field = (this.DataObject as MailAttachmentItem).FileName;
                    this.k2txtLocation.K2Field = (this.DataObject as MailAttachmentItem).Location;
                    this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked = true;
                    this.radMailEventItemAttachmentAddPage_DynamicFile.IsChecked = false;
                    this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked = false;
                }
                else if ((this.DataObject as MailAttachmentItem).IsSOListField)
                {
                    this.k2txtMultipleItemList.K2Field = (this.DataObject as MailAttachmentItem).ListContent;
                    this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked = true;
                    this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked = false;
                    this.radMailEventItemAttachmentAddPage_DynamicFile.IsChecked = false;
                }
                else
                {
                    this.k2txtFilenameDynamic.K2Field = (this.DataObject as MailAttachmentItem).FileName;
                    this.k2txtContent.K2Field = (this.DataObject as MailAttachmentItem).Content;
                    this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked = false;
                    this.radMailEventItemAttachmentAddPage_DynamicFile.IsChecked = true;
                    this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked = false;
                    // Only the first content part decides the encoding state. An empty Parts list
                    // leaves the checkbox disabled.
                    if ((this.DataObject as MailAttachmentItem).Content.Parts.Count > 0 && (this.DataObject as MailAttachmentItem).Content.Parts[0] is DataFieldPart)
                    {
                        if (((DataFieldPart)(this.DataObject as MailAttachmentItem).Content.Parts[0]).Type == DataTypes.String)
                        {
                            this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled = true;
                            // The checkbox is only set when the saved value is true. A false value
                            // leaves its current IsChecked untouched.
                            if ((this.DataObject as MailAttachmentItem).IsEncodingText)
                            {
                                this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsChecked = (this.DataObject as MailAttachmentItem).IsEncodingText;
                            }
                        }
                        else
                        {
                            this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled=false;
                        }
                    }
                }

                this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked = (this.DataObject as MailAttachmentItem).IsFileOnDisk == true;

                // Each saved flag that is true raises the matching page field. A false flag leaves
                // the page field as it was, so a flag raised earlier on this page survives a
                // reload.
                if ((this.DataObject as MailAttachmentItem).IsXmlField == false)
                    (this.DataObject as MailAttachmentItem).IsXmlField = false;
                else
                    this.IsXml = true;

                if ((this.DataObject as MailAttachmentItem).IsIPAttachments == false)
                    (this.DataObject as MailAttachmentItem).IsIPAttachments = false;
                else
                    this.IsIPAttachments = true;

                if ((this.DataObject as MailAttachmentItem).xmlFieldXPath == string.Empty)
                    (this.DataObject as MailAttachmentItem).xmlFieldXPath = string.Empty;

                if ((this.DataObject as MailAttachmentItem).IsStringField == false)
                    (this.DataObject as MailAttachmentItem).IsStringField = false;
                else
                    this.IsString = true;

                if ((this.DataObject as MailAttachmentItem).IsSOField == false)
                    (this.DataObject as MailAttachmentItem).IsSOField = false;
                else
                    this.IsSOField = true;

                if ((this.DataObject as MailAttachmentItem).IsSOListField == false)
                    (this.DataObject as MailAttachmentItem).IsSOListField = false;

            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }

        #endregion LoadData

        #region ValidateData

        /// <summary>
        /// Checks only the boxes of the checked mode. Every check in that mode runs even after one
        /// fails, so several errors can show together. A passing box has its error cleared with
        /// HideK2Error.
        /// </summary>
        public bool ValidateData()
        {
            bool result = true;

            try
            {
                // File on disk requires a file name that passes IsFileName and a location that
                // passes IsPath. Each is checked and marked separately.
                if (this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked.Value)
                {
                    if (k2txtFilename.IsEmpty)
                    {
                        this.ShowK2Error(k2txtFilename, SourceCode.Workflow.Wizards.Mail.Resources.Resource.errorFileNameRequired);
                        result = false;
                    }
                    else
                    {
                        string msg = string.Empty;
                        if (!StandardValidation.IsFileName(k2txtFilename.K2Field, out msg))
                        {
                            this.ShowK2Error(k2txtFilename, msg);
                            result = false;
                        }
                        else
                            this.HideK2Error(this.k2txtFilename);
                    }

                    if (k2txtLocation.IsEmpty)
                    {
                        this.ShowK2Error(k2txtLocation, "Please supply a location.");
                        result = false;
                    }
                    else
                    {
                        string msg = string.Empty;
                        if (!StandardValidation.IsPath(k2txtLocation.K2Field, out msg))
                        {
                            this.ShowK2Error(k2txtLocation, msg);
                            result = false;
                        }
                        else
                            this.HideK2Error(this.k2txtLocation);
                    }
                }
                else if (this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked.Value)
                {
                    if (k2txtMultipleItemList.IsEmpty)
                    {
                        this.ShowK2Error(k2txtMultipleItemList, "Please supply content.");
                        result = false;
                    }
                    else
                    {
                        this.HideK2Error(this.k2txtMultipleItemList);
                    }
                    // This block only runs when the list box is non-empty, which guarantees
                    // Parts[0] exists. For example, two parts fail with "too many". A single
                    // SmartObject or XML part must report IsList, and a part of any other type
                    // passes.
                    if (result)
                    {
                        if (k2txtMultipleItemList.K2Field.Parts.Count > 1)
                        {
                            this.ShowK2Error(k2txtMultipleItemList, "There are too many List objects supplied.");
                            result = false;
                        }
                        else if (k2txtMultipleItemList.K2Field.Parts[0] is SmartObjectFieldPart)
                        {
                            if (!(k2txtMultipleItemList.K2Field.Parts[0] as SmartObjectFieldPart).IsList)
                            {
                                this.ShowK2Error(k2txtMultipleItemList, "Please supply valid List content.");
                                result = false;
                            }
                        }
                        else if (k2txtMultipleItemList.K2Field.Parts[0] is XmlFieldPart)
                        {
                            if (!(k2txtMultipleItemList.K2Field.Parts[0] as XmlFieldPart).IsList)
                            {
                                this.ShowK2Error(k2txtMultipleItemList, "Please supply valid List content.");
                                result = false;
                            }
                        }
                    }
                }
                else
                {
                    // The dynamic file requires a file name that passes IsFileName. The content
                    // only has to be non-empty.
                    if (k2txtFilenameDynamic.IsEmpty)
                    {
                        this.ShowK2Error(k2txtFilenameDynamic, "Please supply a file name.");
                        result = false;
                    }
                    else
                    {
                        string msg = string.Empty;
                        if (!StandardValidation.IsFileName(k2txtFilenameDynamic.K2Field, out msg))
                        {
                            this.ShowK2Error(k2txtFilenameDynamic, msg);
                            result = false;
                        }
                        else
                            this.HideK2Error(this.k2txtFilenameDynamic);
                    }

                    if (k2txtContent.IsEmpty)
                    {
                        this.ShowK2Error(k2txtContent, "Please supply content.");
                        result = false;
                    }
                    else
                        this.HideK2Error(this.k2txtContent);

                }
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }

        #endregion ValidateData

        #region SaveData

        /// <summary>
        /// Writes the page flags and the encoding state onto the item first, then the fields of the
        /// checked mode. The method returns true or rethrows.
        /// </summary>
        public bool SaveData()
        {
            bool result = true;
            try
            {
                (this.DataObject as MailAttachmentItem).IsFileOnDisk = this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked.Value;
                (this.DataObject as MailAttachmentItem).IsEncodingText = this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsChecked.Value;
                (this.DataObject as MailAttachmentItem).IsXmlField = IsXml;
                (this.DataObject as MailAttachmentItem).IsIPAttachments = IsIPAttachments;
                (this.DataObject as MailAttachmentItem).IsStringField = IsString;
                (this.DataObject as MailAttachmentItem).IsSOField = IsSOField;
                (this.DataObject as MailAttachmentItem).xmlFieldXPath = xmlFieldXPath;
                // IsEncodingEnabled is only ever set to true here. A true value saved earlier
                // stays even when the checkbox is now disabled.
                if (this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled)
                {
                   (this.DataObject as MailAttachmentItem).IsEncodingEnabled = true;
                }

                // Saving a file on disk clears Content with an empty K2Field and leaves
                // ListContent as it was. The dynamic branch instead clears Location. The list
                // branch leaves FileName, Location and Content as they were.
                if (this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked.Value)
                {
                    (this.DataObject as MailAttachmentItem).FileName = this.k2txtFilename.K2Field;
                    (this.DataObject as MailAttachmentItem).Location = this.k2txtLocation.K2Field;
                    (this.DataObject as MailAttachmentItem).Content = new K2Field();
                    this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked=true;
                }
                else if (this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked.Value)
                {
                    (this.DataObject as MailAttachmentItem).ListContent = this.k2txtMultipleItemList.K2Field;
                    this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked = true;
                }
                else
                {
                    (this.DataObject as MailAttachmentItem).FileName = this.k2txtFilenameDynamic.K2Field;
                    (this.DataObject as MailAttachmentItem).Location = new K2Field();
                    (this.DataObject as MailAttachmentItem).Content = this.k2txtContent.K2Field;
                    this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked = false;
                }
                // IsSOListField is written only when the list mode is checked. Saving another mode
                // leaves the item's earlier value in place.
                bool isList = this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked.Value;
                if (isList)
                {
                    (this.DataObject as MailAttachmentItem).IsSOListField = isList;
                    (this.DataObject as MailAttachmentItem).ListContent = this.k2txtMultipleItemList.K2Field;
                }
            }
            catch (Exception ex)
            {
                result = false;
                throw ex;
            }
            return result;
        }

        #endregion SaveData


        #region Events
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts keyboard focus on the file-on-disk name box when the page loads.
            this.k2txtFilename.Focus();
        }

        /// <summary>
        /// On OK, splits the chosen path into its directory for the location and its bare file name
        /// for the file name, each stored as one ValueTypePart. For example, C:\Temp\report.pdf
        /// gives a location of "C:\Temp" and a file name of "report.pdf". Errors are shown in a
        /// modal box.
        /// </summary>
        private void btnMailEventItemAttachmentAddPage_Browse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

                dialog.Title = "Attachment";
                dialog.Filter = "All files (*.*)|*.*|All files (*.*)|*.*";
                dialog.FilterIndex = 2;
                dialog.RestoreDirectory = true;

                // ShowDialog returns a nullable bool, which is false when the dialog is cancelled,
                // so the boxes keep their values in that case.
                if ((bool)(dialog.ShowDialog()))
                {


                    k2txtLocation.K2Field = new K2Field(new K2FieldPart[] {
                        new ValueTypePart(System.IO.Path.GetDirectoryName(dialog.FileName.ToString()))
                    });
                    k2txtFilename.K2Field = new K2Field(new K2FieldPart[] {
                        new ValueTypePart(dialog.SafeFileName.ToString())
                    });
                }
                dialog = null;
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, SourceCode.Workflow.Wizards.Resources.MessageBoxTitle_General, ex.Message.ToString(), new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
            }
        }

        /// <summary>
        /// Each label is enabled only when its own radio is the only one checked. Boxes and buttons
        /// simply follow their radio, so switching to dynamic enables the dynamic file name and
        /// content boxes and disables Browse. Any mode change disables the encoding option until a
        /// String part is added again.
        /// </summary>
        private void AttachmentType_Checked(object sender, RoutedEventArgs e)
        {
            bool onDisk = this.radMailEventItemAttachmentAddPage_FileOnDisk.IsChecked.Value;
            bool dynamic = this.radMailEventItemAttachmentAddPage_DynamicFile.IsChecked.Value;
            bool multiple = this.radMailEventItemAttachmentAddPage_MultipleItems.IsChecked.Value;
            this.labelMailEventItemAttachmentAddPage_Filename.IsEnabled = ((onDisk) && !(dynamic) && !(multiple));
            this.labelMailEventItemAttachmentAddPage_Location.IsEnabled = ((onDisk) && !(dynamic) && !(multiple));
            this.labelMailEventItemAttachmentAddPage_FilenameDynamic.IsEnabled = ((dynamic) && !(onDisk) && !(multiple));
            this.labelMailEventItemAttachmentAddPage_Content.IsEnabled = ((dynamic) && !(onDisk) && !(multiple));
            this.labelMailEventItemAttachmentAddPage_MultipleItemList.IsEnabled = ((multiple) && !(onDisk) && !(dynamic));
            this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsEnabled=false;
            this.k2txtFilename.IsEnabled = onDisk;
            this.k2txtLocation.IsEnabled = onDisk;
            this.cmdK2txtFilename.IsEnabled = onDisk;
            this.cmdK2txtLocation.IsEnabled = onDisk;
            this.k2txtFilenameDynamic.IsEnabled = dynamic;
            this.k2txtContent.IsEnabled = dynamic;
            this.cmdK2txtContent.IsEnabled = dynamic;
            this.cmdK2txtFilenameDynamic.IsEnabled = dynamic;
            this.btnMailEventItemAttachmentAddPage_Browse.IsEnabled = onDisk;
            this.k2txtMultipleItemList.IsEnabled = multiple;
            this.cmdK2txtMultipleItemList.IsEnabled = multiple;
        }

        /// <summary>
        /// Writes the checkbox's current checked state back to itself. SaveData reads IsChecked
        /// from the checkbox directly.
        /// </summary>
        private void EncodingText_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsChecked.Value;
            this.checkboxMailEventItemAttachmentAddPage_EncodingText.IsChecked = isChecked;
        }

        #endregion Events

    }
}
