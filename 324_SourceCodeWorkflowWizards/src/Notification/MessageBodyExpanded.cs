/*
 * A wizard page for editing a notification message body in a K2 textbox, with a formatting toolbar
 * that can load an HTML template file. The page keeps its own K2Field, and the textbox only ever
 * gets a clone of it. Each activation configures the textbox, builds and attaches the toolbar the
 * first time, and reloads the clone. Deactivation and successful validation call Save, which
 * clones the textbox content back into K2Field, taking the HTML or the plain field depending on
 * IsHTML. The _hasTemplateLoaded flag decides, through SetBodyFormatting, whether the formatting
 * controls or the template controls are enabled.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;

#endregion

namespace SourceCode.Workflow.Wizards.Notification
{
    public partial class MessageBodyExpanded : WizardPage
    {
        public MessageBodyExpanded(PersistableContainerObject dataObj) : base(dataObj)
        {
            InitializeComponent();

            // This K2Field is the page's saved copy. The textbox receives a clone of it in
            // LoadData, so edits only reach it when Save runs.
            this.K2Field = new K2Field(dataObj);
            this.Loaded += new RoutedEventHandler(MessageBodyExpanded_Loaded);
            this.K2TxTBody.PreparingFieldPart += new EventHandler<K2FieldPartEventArgs>(K2TxTBody_PreparingFieldPart);
            this.K2TxTBody.AddingFieldPart += new AddingPartHandler(K2TxTBody_FieldPartDrop);
            this.K2TxTBody.CollapseRequiredVisualSpace = true;
            // The filter list holds a single name read from the notification resources.
            this.K2TxTBody.ItemFilterByName = new List<string>() { SourceCode.Workflow.Wizards.Notification.Resources.Resource.UpdateDataField };
        }
        #region ResourceManagemnet
        /// <summary>
        /// The localization resource file name.
        /// </summary>
        private string _localizationResourcesBaseName =
            "SourceCode.Workflow.Wizards.Notification.Resources.Resource";
        #endregion

        private ResManager _resourceManager;

        /// <summary>
        /// This assumes DataObject is an Authoring.Event. Any other type makes the `as` cast yield
        /// null, and reading EventItem then throws.
        /// </summary>
        SourceCode.Workflow.Authoring.EventItem EventItem
        {
            get
            {
                return (this.DataObject as Authoring.Event).EventItem;
            }
        }

        private K2Field _k2Field;
        public K2Field K2Field
        {
            get { return _k2Field; }
            set { _k2Field = value; }
        }

        /// <summary>
        /// Decides whether the Loaded handler and Save work with the textbox's HTML property or
        /// with its K2Field.
        /// </summary>
        private bool _isHTML = false;
        public bool IsHTML
        {
            get { return _isHTML; }
            set { _isHTML = value; }
        }

        /// <summary>
        /// This is null until InitializeK2 builds it. SetBodyFormatting and the Loaded handler
        /// dereference it with no null check, so they depend on InitializeK2 having run first.
        /// </summary>
        private FormattingToolbar _HTMLToolbar = null;

        /// <summary>
        /// Set from the notification message in InitializeK2, set when a template file is loaded,
        /// and cleared by ClearHtmlClick. The HasTemplateLoaded property below has its own storage
        /// and does not read this field.
        /// </summary>
        private bool _hasTemplateLoaded = false;
        public bool HasTemplateLoaded
        {
            get;
            set;
        }

        #region public properties

        #region public ResManager ResourceManager
        /// <summary>
        /// The resource manager.
        /// </summary>
        public ResManager ResourceManager
        {
            // The manager is created on first use and disposed in Dispose.
            get
            {
                // Initialize the local instance of the resource 
                // manager with the static localized resources.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Publishing.Resources.Resources");
                }
                return _resourceManager;
            }
        }
        #endregion

        #region public CultureInfo CultureInfo
        /// <summary>
        /// Gets the culture info of the current thread.
        /// </summary>
        public CultureInfo CultureInfo
        {
            get { return CultureInfo.CurrentUICulture; }
        }
        #endregion

        #endregion

        #region override
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Resources are applied once here. InitializePage applies them again on every
            // activation.
            InitializeResources(this);
        }

        #region OnActivate
        /// <summary>
        /// Gets called when the wizard page is about to be activated.
        /// </summary>
        protected override bool OnActivate()
        {
            // Each activation reloads the textbox from K2Field. Edits survive only because
            // OnDeactivate saved them first.
            InitializePage();
            return base.OnActivate();
        }
        #endregion

        #region OnDeactivate
        /// <summary>
        /// Gets called when the wizard page is about to be deactivated.
        /// </summary>
        protected override bool OnDeactivate()
        {
            // Saving before the page is left lets the next activation's LoadData pick up the
            // user's edits.
            Save();
            return base.OnDeactivate();
        }
        #endregion

        #region OnValidate
        /// <summary>
        /// Gets called when the wizard page is about to be validated.
        /// </summary>
        protected override bool OnValidate()
        {
            // An empty body shows an error and returns false without calling the base, so
            // validation stops there.
            if (this.K2TxTBody.IsEmpty)
            {
                this.ShowK2Error(this.K2TxTBody, ResourceManager.GetString("errorInvalidPublishingPageFieldContent", CultureInfo));
                return false;
            }
            else
            {
                this.HideK2Error(this.K2TxTBody);
                Save();
            }

            return base.OnValidate();
        }

        #endregion

        #region OnGetInfoTipText

        /// <summary>
        /// Returns the InfoTipText for this page.
        /// Override this in derived pages.
        /// </summary>
        protected virtual internal string OnGetInfoTipText()
        {
            return ResourceManager.GetString("TODO_INFOTIP", CultureInfo);
        }
        #endregion

        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
        }
        /// <summary>
        /// Dispose of resources including resource manager
        /// </summary>

        protected override void Dispose(bool disposing)
        {
            // Owned objects are disposed and handlers unhooked only when disposing. The reference
            // clearing below runs in either case.
            if (disposing)
            {
                if (_resourceManager != null)
                {
                    _resourceManager.Dispose();
                }

                if (_HTMLToolbar != null)
                {
                    _HTMLToolbar.Dispose();
                }

                if (_k2Field != null)
                {
                    _k2Field.Dispose();
                }

                if (this.K2TxTBody != null)
                {
                    this.K2TxTBody.AddingFieldPart -= new AddingPartHandler(K2TxTBody_FieldPartDrop);
                    this.K2TxTBody.PreparingFieldPart -= new EventHandler<K2FieldPartEventArgs>(K2TxTBody_PreparingFieldPart);
                    this.K2TxTBody.Dispose();
                }

                this.Loaded -= new RoutedEventHandler(MessageBodyExpanded_Loaded);
            }

            if (_resourceManager != null)
            {
                _resourceManager = null;
            }

            if (_HTMLToolbar != null)
            {
                _HTMLToolbar = null;
            }

            if (_k2Field != null)
            {
                _k2Field = null;
            }

            if (this.K2TxTBody != null)
            {
                this.K2TxTBody = null;
            }

            base.Dispose(disposing);
        }
        #endregion
        /// <summary>
        /// In HTML mode the toolbar is enabled and the saved K2Field is pushed into the textbox's
        /// HTML property. Otherwise the toolbar is disabled.
        /// </summary>
        void MessageBodyExpanded_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsHTML)
            {
                this._HTMLToolbar.IsEnabled = true;
                this.K2TxTBody.HTML = this.K2Field;
            }
            else
            {
                this._HTMLToolbar.IsEnabled = false;
            }
        }
        void K2TxTBody_PreparingFieldPart(object sender, K2FieldPartEventArgs e)
        {
            // Dropped parts are prepared by the same routine that EventNotificationPage uses.
            e.FieldPart = EventNotificationPage.PrepareFieldPart(e.FieldPart);
        }

        bool K2TxTBody_FieldPartDrop(object sender, K2FieldPart part)
        {
            // Every dropped part is accepted.
            return true;
        }

        void imgUrl_MouseEnter(object sender, MouseEventArgs e)
        {
            this.imgUrl.Cursor = Cursors.Hand;
        }

        void imgUrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Inserts a decorated WorklistItemContextURL value part at the caret.
            this.K2TxTBody.InsertFieldPart(new DecoratorPart(new ValueTypePart("WorklistItemContextURL")), K2TxTBody.CaretPosition, false);
        }

        #region private void InitializeResources( WizardPage page )
        /// <summary>
        /// The MessageBodyExpanded object to initialize with Resources.
        /// </summary>
        private void InitializeResources(WizardPage page)
        {
            // A new ResManager is created on each call and is not kept.
            ResManager rm = new ResManager(_localizationResourcesBaseName);
            rm.InitializeResources(page);
        }
        #endregion

        #region private void InitializePage()
        /// <summary>
        /// Initializes the page
        /// </summary>
        private void InitializePage()
        {
            // Set help reference for this page.
            this.PageHelpIndex = "20021";
            // Initialize contained K2 controls.
            InitializeK2();
            // Start in the body field.
            K2TxTBody.Focus();
            // Initialize ability to localize dialog.
            InitializeResources(this);
            // Load settings.
            LoadData();
        }
        #endregion

        #region private void LoadData()
        /// <summary>
        /// Performs the initial setup of the WizardPage.
        /// </summary>
        private void LoadData()
        {
            // A clone is used so that textbox edits leave K2Field unchanged until Save.
            this.K2TxTBody.K2Field = K2Field.Clone<K2Field>();
            if (_HTMLToolbar != null)
            {
                this._HTMLToolbar.Refresh();
                // This uses the HasTemplateLoaded property, not _hasTemplateLoaded.
                this._HTMLToolbar.SetHtmlTemplateControlsState(this.HasTemplateLoaded);
            }
        }
        #endregion

        #region private void InitializeK2()
        /// <summary>
        /// Initializes K2 textbox properties.
        /// </summary>
        private void InitializeK2()
        {
            this.K2TxTBody.PluginContext = EventItem.NotificationMessage;
            Shared.SetK2TextboxProperties(this.K2TxTBody, false);

            this.K2TxTBody.ContextBrowserButton = CMDK2CTXBody;
            this.K2TxTBody.AcceptsReturn = true;
            this.K2TxTBody.AcceptsTab = true;
            this.K2TxTBody.EnableFormatting = false;

            // The toolbar and its three click handlers are created once, so repeated activations
            // do not attach duplicate handlers.
            if (_HTMLToolbar == null)
            {
                _HTMLToolbar = new FormattingToolbar(this.K2TxTBody);
                _HTMLToolbar.Margin = new Thickness(8, 0, 0, 0);
                _HTMLToolbar.SelectHtmlTemplateClick += new EventHandler<RoutedEventArgs>(SelectHtmlTemplateClick);
                _HTMLToolbar.PreviewHtmlClick += new EventHandler<RoutedEventArgs>(PreviewHtmlClick);
                _HTMLToolbar.ClearHtmlTemplateClick += new EventHandler<RoutedEventArgs>(ClearHtmlClick);
            }

            // The template state comes from the notification message on every activation.
            // SetBodyFormatting(true) then enables either the formatting controls or the template
            // controls.
            _hasTemplateLoaded = EventItem.NotificationMessage.IsHTMLTemplate;
            SetBodyFormatting(true);

            // The Contains check keeps the toolbar from being added to the grid twice on later
            // activations.
            if (!this.gridHTMLToolbar.Children.Contains(_HTMLToolbar))
            {
                this.gridHTMLToolbar.Children.Add(_HTMLToolbar);
            }
        }

        void ClearHtmlClick(object sender, RoutedEventArgs e)
        {
            // Replaces the body with an empty value part, makes it editable, clears the template
            // flag and turns formatting back on.
            this.K2TxTBody.K2Field = new K2Field(new ValueTypePart());
            this.K2TxTBody.IsReadOnly = false;
            this._hasTemplateLoaded = false;
            SetBodyFormatting(true);
        }

        void PreviewHtmlClick(object sender, RoutedEventArgs e)
        {
            // The preview always reads the textbox's K2Field, regardless of IsHTML, and renders it
            // through K2FieldHtmlHelper.
            Notification.PreviewMessage preview = new Notification.PreviewMessage(this.K2TxTBody.K2Field);
            preview.ShowDialog();
        }

        void SelectHtmlTemplateClick(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "HTML Files|*.htm;*.html";
            ofd.Multiselect = false;

            // ShowDialog returns a nullable bool, and GetValueOrDefault treats a null result like
            // Cancel.
            if (ofd.ShowDialog().GetValueOrDefault())
            {
                using (System.IO.TextReader textReader = new System.IO.StreamReader(ofd.OpenFile()))
                {
                    // The whole file becomes one ValueTypePart, so the preview helper later emits
                    // it verbatim.
                    this.K2TxTBody.K2Field = new K2Field(new ValueTypePart(textReader.ReadToEnd()));
                }
                this._hasTemplateLoaded = true;
                SetBodyFormatting(true);
            }
        }

        private void SetBodyFormatting(bool state)
        {
            // With state true and no template, formatting is on and template controls are off. A
            // loaded template reverses both. With state false, both are off.
            this._HTMLToolbar.SetFormattingControlsState(state && !this._hasTemplateLoaded);
            this._HTMLToolbar.SetHtmlTemplateControlsState(state && this._hasTemplateLoaded);
            this.K2TxTBody.EnableFormatting = ((state) && (!_hasTemplateLoaded));
        }

        #endregion

        #region private void Save()
        /// <summary>
        /// Forces the current step to be saved.
        /// </summary>
        private bool Save()
        {
            if (IsHTML)
            {
                // Either way K2Field is replaced by a clone, so later textbox edits do not alter
                // it. The method always returns true.
                this.K2Field = this.K2TxTBody.HTML.Clone<K2Field>();
            }
            else
            {
                this.K2Field = this.K2TxTBody.K2Field.Clone<K2Field>();

            }
            return true;
        }
        #endregion
    }
}
