/*
 * A wizard page where the user names a document event and picks the document action it performs.
 * In advanced mode the action selector shows a flat list of twelve actions; otherwise most actions
 * are categories whose leaves choose a sub-type. When the framework sets the plugin context, the
 * page builds the selector and restores the stored choice from the document wizard definition.
 * Later selection changes go through StoreSelectedAction, which writes SelectedAction and
 * SubActionType back to that definition and to EventItem.SelectedAction. On Upload and Download it
 * can also empty the collections of the sub-types not chosen. Validation checks the name and the
 * selection, and resets the site, library and content-type fields when the action changed while
 * the page was active.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Common;
using SourceCode.Workflow.Common.SharePoint.Document;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Design.SharePoint.Documents;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Wizards.SharePoint.Common;
using SourceCode.Workflow.Wizards.SharePoint.Documents.Resources;
using SourceCode.Workflow.Wizards.Validation;

namespace SourceCode.Workflow.Wizards.SharePoint.Documents
{
    public partial class ActionSelectionPage
    {
        /// <summary>
        /// Backing field for PropertyWizard. It is only returned when the host's Wizard is null;
        /// otherwise it is overwritten with Wizard on each read.
        /// </summary>
        private PropertyWizard _propertyWizard;
        /// <summary>
        /// Created on first use by ResMngr and disposed in Dispose, so it exists only once
        /// resources have been requested.
        /// </summary>
        private ResManager _resMngr;
        /// <summary>
        /// Holds the event name. InitializePageContent places it in column 1 of grdMain, and
        /// OnDeactivate copies its K2Field into the definition's EventName.
        /// </summary>
        private K2TextBox _k2TxtEventName = new K2TextBox();
        /// <summary>
        /// The tree-style selector whose SelectedItem is the only input StoreSelectedAction,
        /// CollapsAllButSelected and OnValidate read.
        /// </summary>
        private K2ActionSelector _actionSelector = new K2ActionSelector();
        /// <summary>
        /// Category nodes used only in simple mode. They group a pair of leaves and hold no action
        /// of their own: StoreSelectedAction matches none of them, so selecting a category leaves
        /// the definition's action unchanged.
        /// </summary>
        private K2ActionItem _k2ActionItemUploadCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemDownloadCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemCopyCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemMoveCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemUpdateMetaDataCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemCheckInCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemCheckOutCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemUndoCheckOutCategory = new K2ActionItem();
        private K2ActionItem _k2ActionItemDeleteCategory = new K2ActionItem();
        /// <summary>
        /// Top-level items for advanced mode. Create folder, create document set and load metadata
        /// are also added directly at the top level in simple mode, because they have no sub-types.
        /// </summary>
        private K2ActionItem _uploadAction = new K2ActionItem();
        private K2ActionItem _downloadAction = new K2ActionItem();
        private K2ActionItem _createFolderAction = new K2ActionItem();
        private K2ActionItem _createDocSetAction = new K2ActionItem();
        private K2ActionItem _copyAction = new K2ActionItem();
        private K2ActionItem _moveAction = new K2ActionItem();
        private K2ActionItem _updateMetaDataAction = new K2ActionItem();
        private K2ActionItem _loadMetaDataAction = new K2ActionItem();
        private K2ActionItem _checkInAction = new K2ActionItem();
        private K2ActionItem _checkOutAction = new K2ActionItem();
        private K2ActionItem _undoCheckOutAction = new K2ActionItem();
        private K2ActionItem _deleteAction = new K2ActionItem();
        /// <summary>
        /// Leaf items placed under the categories in simple mode. The PF leaves map to
        /// SubActionTypes.ProcessField and the Document leaves to SubActionTypes.Document. The
        /// upload and download leaves choose between file-system handling and K2 field or XML
        /// attribute handling.
        /// </summary>
        private K2ActionItem _uploadFileSystemAction = new K2ActionItem();
        private K2ActionItem _uploadK2FieldAction = new K2ActionItem();
        private K2ActionItem _downloadFileSystemAction = new K2ActionItem();
        private K2ActionItem _downloadK2FieldAction = new K2ActionItem();
        private K2ActionItem _copyDocumentAction = new K2ActionItem();
        private K2ActionItem _copyPFAction = new K2ActionItem();
        private K2ActionItem _moveDocumentAction = new K2ActionItem();
        private K2ActionItem _movePFAction = new K2ActionItem();
        private K2ActionItem _updateMetaDataDocumentAction = new K2ActionItem();
        private K2ActionItem _updateMetaDataPFAction = new K2ActionItem();
        private K2ActionItem _checkInDocumentAction = new K2ActionItem();
        private K2ActionItem _checkInPFAction = new K2ActionItem();
        private K2ActionItem _checkOutDocumentAction = new K2ActionItem();
        private K2ActionItem _checkOutPFAction = new K2ActionItem();
        private K2ActionItem _undoCheckOutDocumentAction = new K2ActionItem();
        private K2ActionItem _undoCheckOutPFAction = new K2ActionItem();
        private K2ActionItem _deleteDocumentAction = new K2ActionItem();
        private K2ActionItem _deletePFAction = new K2ActionItem();

        #region Public Properties

        /// <summary>
        /// Resolves the wizard the page belongs to. The host's Wizard takes precedence and is
        /// cached in the backing field, so a value assigned through the setter is only used while
        /// Wizard is null.
        /// </summary>
        public PropertyWizard PropertyWizard
        {
            get
            {
                // When neither source is available, the getter throws here instead of returning
                // null. Callers such as OnValidate and ActionSelector_SelectedItemChanged
                // therefore never see a null wizard.
                if (_propertyWizard == null && Wizard == null)
                {
                    throw new NullReferenceException("PropertyWizard cannot be null.");
                }

                if (Wizard != null)
                {
                    _propertyWizard = Wizard;
                }

                return _propertyWizard;
            }
            set { _propertyWizard = value; }
        }

        /// <summary>
        /// Returns null when DataObject is not a DocumentEvent. The constructor dereferences it
        /// immediately, so the page expects a DocumentEvent as its data object.
        /// </summary>
        public DocumentEvent Event
        {
            get { return DataObject as DocumentEvent; }
        }

        public DocumentEventItem EventItem
        {
            // Dereferences the cast result directly. A data object that is not a DocumentEvent
            // therefore throws here, while a null EventItem on a valid event is passed through to
            // callers that check for it.
            get { return (DataObject as DocumentEvent).EventItem; }
        }

        public ResManager ResMngr
        {
            get
            {
                // Lazy creation keeps the resource manager from being built before it is first
                // needed. The name passed is the embedded resource base name for this assembly's
                // resource file.
                if (_resMngr == null)
                {
                    _resMngr = new ResManager("SourceCode.Workflow.Wizards.SharePoint.Documents.Resources.Resource");
                }
                return _resMngr;
            }
        }

        public CultureInfo CI
        {
            // Read fresh on every access, so it follows any change to the thread's UI culture.
            get { return CultureInfo.CurrentUICulture; }
        }

        public WizardData WizardData
        {
            // Assigned by the constructor from the caller's wizard data; the page itself only
            // stores it.
            get { return _wizardData; }
            set { _wizardData = value; }
        }

        public DocumentsCommon DocumentsCommon
        {
            get
            {
                // Set from outside after construction. ActionSelector_SelectedItemChanged uses the
                // field directly, so it must be assigned before selection changes occur while this
                // page is current.
                return _documentCommon;
            }
            set { _documentCommon = value; }
        }
        #endregion

        private WizardData _wizardData;
        private DocumentsCommon _documentCommon;
        /// <summary>
        /// The design-time definition taken from the event in the constructor. It holds
        /// SelectedAction, SubActionType, RunAdvancedMode, CurrentItem, EventName and the
        /// design-time site, library and content-type fields that this page reads and writes.
        /// </summary>
        private Design.SharePoint.Documents.DocumentWizardDefinition _documentWizardDefinition;

        /// <summary>
        /// Snapshot of the selector's item taken in OnActivate. OnValidate compares the current
        /// selection against it to tell whether the action changed during this visit to the page.
        /// </summary>
        private K2ActionItem _actionState;

        public ActionSelectionPage(PersistableContainerObject obj, WizardData wizardData)
            : base(obj)
        {
            InitializeComponent();
            // The definition is cast from the event's WizardDefinition. If it is not a document
            // wizard definition, the field is null and the later reads of RunAdvancedMode fail.
            _documentWizardDefinition = Event.WizardDefinition as Design.SharePoint.Documents.DocumentWizardDefinition;
            _wizardData = wizardData;
            PageHelpIndex = "16002";

            // Assign event handlers
            _uploadAction.DoubleClick += uploadAction_DoubleClick;
            _downloadAction.DoubleClick += downloadAction_DoubleClick;
            _uploadFileSystemAction.DoubleClick += uploadFileSystemAction_DoubleClick;
            _uploadK2FieldAction.DoubleClick += uploadK2FieldAction_DoubleClick;
            _downloadFileSystemAction.DoubleClick += downloadFileSystemAction_DoubleClick;
            _downloadK2FieldAction.DoubleClick += downloadK2FieldAction_DoubleClick;
            _createFolderAction.DoubleClick += createFolderOrDocSetAction_DoubleClick;
            _createDocSetAction.DoubleClick += createFolderOrDocSetAction_DoubleClick;
            _copyAction.DoubleClick += copyAction_DoubleClick;
            _moveAction.DoubleClick += moveAction_DoubleClick;
            _updateMetaDataAction.DoubleClick += updateMetaDataAction_DoubleClick;
            _loadMetaDataAction.DoubleClick += loadMetaDataAction_DoubleClick;
            _checkInAction.DoubleClick += checkInAction_DoubleClick;
            _checkOutAction.DoubleClick += checkOutAction_DoubleClick;
            _undoCheckOutAction.DoubleClick += undoCheckOutAction_DoubleClick;
            _deleteAction.DoubleClick += deleteAction_DoubleClick;
            _copyPFAction.DoubleClick += copyPFAction_DoubleClick;
            _copyDocumentAction.DoubleClick += copyDocumentAction_DoubleClick;
            _movePFAction.DoubleClick += movePFAction_DoubleClick;
            _moveDocumentAction.DoubleClick += moveDocumentAction_DoubleClick;
            _updateMetaDataPFAction.DoubleClick += updateMetaDataPFAction_DoubleClick;
            _updateMetaDataDocumentAction.DoubleClick += updateMetaDataDocumentAction_DoubleClick;
            _checkInPFAction.DoubleClick += checkInPFAction_DoubleClick;
            _checkInDocumentAction.DoubleClick += checkInDocumentAction_DoubleClick;
            _checkOutPFAction.DoubleClick += checkOutPFAction_DoubleClick;
            _checkOutDocumentAction.DoubleClick += checkOutDocumentAction_DoubleClick;
            _undoCheckOutPFAction.DoubleClick += undoCheckOutPFAction_DoubleClick;
            _undoCheckOutDocumentAction.DoubleClick += undoCheckOutDocumentAction_DoubleClick;
            _deletePFAction.DoubleClick += deletePFAction_DoubleClick;
            _deleteDocumentAction.DoubleClick += deleteDocumentAction_DoubleClick;

            // Loaded only sets focus and tab order. SelectedItemChanged is what keeps the
            // definition in step with the selector while the user clicks through it.
            Loaded += ActionSelectionPage_Loaded;
            _actionSelector.SelectedItemChanged += ActionSelector_SelectedItemChanged;
        }

        /// <summary>
        /// The page content, including the selector items and the restored selection, is built only
        /// here and not in the constructor. The selector is therefore empty until the framework
        /// sets the plugin context.
        /// </summary>
        protected override void OnSetPluginContext()
        {
            base.OnSetPluginContext();
            InitializePageContent();
        }

        protected override bool OnActivate()
        {
            // Records the selection present when the page becomes active. A null snapshot, meaning
            // nothing was selected, later disables the field reset in OnValidate.
            _actionState = _actionSelector.SelectedItem as K2ActionItem;
            return true;
        }

        /// <summary>
        /// Stores the selection before leaving so the definition matches the selector even if the
        /// last change was not stored by the change handler. Returning true means deactivation is
        /// never blocked by this page.
        /// </summary>
        protected override bool OnDeactivate()
        {
            StoreSelectedAction();
            _documentWizardDefinition.EventName = _k2TxtEventName.K2Field;
            return true;
        }

        protected override bool OnValidate()
        {
            // Both checks below always run, even after the first fails, so the name error and the
            // selection error can be shown together.
            bool ret = true;
            string errorMsg = string.Empty;

            K2ActionItem currentAction = _actionSelector.SelectedItem as K2ActionItem;

            // Event name field validation
            if (!StandardValidation.IsValidK2ObjectName(Event, _k2TxtEventName.DesignTimeValue, out errorMsg))
            {
                ShowK2Error(_k2TxtEventName, errorMsg);
                ret = false;
            }
            else
            {
                HideK2Error(_k2TxtEventName);
            }

            // Action selector validation
            if (currentAction == null)
            {
                ShowK2Error(_actionSelector, SPSharedResources.errorNoActionSelected);
                ret = false;
            }
            else
            {
                HideK2Error(_actionSelector);
            }

            // Actions have changed, so we have to clear all the sub level fields
            if (ret && PropertyWizard.CurrentPage.Equals(this))
            {
                // Reset the dependent fields only when the selection differs from the activation
                // snapshot. For example, activating on Upload > File System and then validating
                // with Copy > Document gives the site URL, document library and content type new
                // empty K2Field values. Re-selecting the original item keeps them.
                if (_actionState != null && !_actionState.Equals(_actionSelector.SelectedItem as K2ActionItem))
                {
                    _documentWizardDefinition.DesignTimeSiteURL = new K2Field();
                    _documentWizardDefinition.DesignTimeDocLib = new K2Field();
                    _documentWizardDefinition.DesignTimeContentType = new K2Field();
                }

                // Runs on every successful validation of the current page, whether or not the
                // action changed. It depends only on EventItem being present.
                if (EventItem != null)
                {
                    EventItem.RemoveAllNonActiveActionDocs();
                }
            }

            return ret;
        }

        protected override void Dispose(bool disposing)
        {
            // Managed cleanup happens first: the event subscriptions are removed, then each
            // control is disposed and its field nulled. The null checks let the method run again
            // without touching already released fields.
            if (disposing)
            {
                if (_uploadAction != null)
                {
                    _uploadAction.DoubleClick -= uploadAction_DoubleClick;
                }
                if (_downloadAction != null)
                {
                    _downloadAction.DoubleClick -= downloadAction_DoubleClick;
                }
                if (_uploadFileSystemAction != null)
                {
                    _uploadFileSystemAction.DoubleClick -= uploadFileSystemAction_DoubleClick;
                }
                if (_uploadK2FieldAction != null)
                {
                    _uploadK2FieldAction.DoubleClick -= uploadK2FieldAction_DoubleClick;
                }
                if (_downloadFileSystemAction != null)
                {
                    _downloadFileSystemAction.DoubleClick -= downloadFileSystemAction_DoubleClick;
                }
                if (_downloadK2FieldAction != null)
                {
                    _downloadK2FieldAction.DoubleClick -= downloadK2FieldAction_DoubleClick;
                }
                if (_createFolderAction != null)
                {
                    _createFolderAction.DoubleClick -= createFolderOrDocSetAction_DoubleClick;
                }
                if (_createDocSetAction != null)
                {
                    _createDocSetAction.DoubleClick -= createFolderOrDocSetAction_DoubleClick;
                }
                if (_copyAction != null)
                {
                    _copyAction.DoubleClick -= copyAction_DoubleClick;
                }
                if (_moveAction != null)
                {
                    _moveAction.DoubleClick -= moveAction_DoubleClick;
                }
                if (_updateMetaDataAction != null)
                {
                    _updateMetaDataAction.DoubleClick -= updateMetaDataAction_DoubleClick;
                }
                if (_loadMetaDataAction != null)
                {
                    _loadMetaDataAction.DoubleClick -= loadMetaDataAction_DoubleClick;
                }
                if (_checkInAction != null)
                {
                    _checkInAction.DoubleClick -= checkInAction_DoubleClick;
                }
                if (_checkOutAction != null)
                {
                    _checkOutAction.DoubleClick -= checkOutAction_DoubleClick;
                }
                if (_undoCheckOutAction != null)
                {
                    _undoCheckOutAction.DoubleClick -= undoCheckOutAction_DoubleClick;
                }
                if (_deleteAction != null)
                {
                    _deleteAction.DoubleClick -= deleteAction_DoubleClick;
                }
                if (_copyPFAction != null)
                {
                    _copyPFAction.DoubleClick -= copyPFAction_DoubleClick;
                }
                if (_copyDocumentAction != null)
                {
                    _copyDocumentAction.DoubleClick -= copyDocumentAction_DoubleClick;
                }
                if (_movePFAction != null)
                {
                    _movePFAction.DoubleClick -= movePFAction_DoubleClick;
                }
                if (_moveDocumentAction != null)
                {
                    _moveDocumentAction.DoubleClick -= moveDocumentAction_DoubleClick;
                }
                if (_updateMetaDataPFAction != null)
                {
                    _updateMetaDataPFAction.DoubleClick -= updateMetaDataPFAction_DoubleClick;
                }
                if (_updateMetaDataDocumentAction != null)
                {
                    _updateMetaDataDocumentAction.DoubleClick -= updateMetaDataDocumentAction_DoubleClick;
                }
                if (_checkInPFAction != null)
                {
                    _checkInPFAction.DoubleClick -= checkInPFAction_DoubleClick;
                }
                if (_checkInDocumentAction != null)
                {
                    _checkInDocumentAction.DoubleClick -= checkInDocumentAction_DoubleClick;
                }
                if (_checkOutPFAction != null)
                {
                    _checkOutPFAction.DoubleClick -= checkOutPFAction_DoubleClick;
                }
                if (_checkOutDocumentAction != null)
                {
                    _checkOutDocumentAction.DoubleClick -= checkOutDocumentAction_DoubleClick;
                }
                if (_undoCheckOutPFAction != null)
                {
                    _undoCheckOutPFAction.DoubleClick -= undoCheckOutPFAction_DoubleClick;
                }
                if (_undoCheckOutDocumentAction != null)
                {
                    _undoCheckOutDocumentAction.DoubleClick -= undoCheckOutDocumentAction_DoubleClick;
                }
                if (_deletePFAction != null)
                {
                    _deletePFAction.DoubleClick -= deletePFAction_DoubleClick;
                }
                if (_deleteDocumentAction != null)
                {
                    _deleteDocumentAction.DoubleClick -= deleteDocumentAction_DoubleClick;
                }

                // Unsubscribed without a guard, because Loaded is an event on the page itself
                // rather than on a field that may already be null.
                Loaded -= ActionSelectionPage_Loaded;

                if (_actionSelector != null)
                {
                    _actionSelector.SelectedItemChanged -= ActionSelector_SelectedItemChanged;
                }

                // Cleanup K2WizardFramework usercontrols
                if (_actionSelector != null)
                {
                    _actionSelector.Dispose();
                    _actionSelector = null;
                }
                if (_checkInAction != null)
                {
                    _checkInAction.Dispose();
                    _checkInAction = null;
                }
                if (_checkInDocumentAction != null)
                {
                    _checkInDocumentAction.Dispose();
                    _checkInDocumentAction = null;
                }
                if (_checkInPFAction != null)
                {
                    _checkInPFAction.Dispose();
                    _checkInPFAction = null;
                }
                if (_checkOutAction != null)
                {
                    _checkOutAction.Dispose();
                    _checkOutAction = null;
                }
                if (_checkOutDocumentAction != null)
                {
                    _checkOutDocumentAction.Dispose();
                    _checkOutDocumentAction = null;
                }
                if (_checkOutPFAction != null)
                {
                    _checkOutPFAction.Dispose();
                    _checkOutPFAction = null;
                }
                if (_copyAction != null)
                {
                    _copyAction.Dispose();
                    _copyAction = null;
                }
                if (_copyDocumentAction != null)
                {
                    _copyDocumentAction.Dispose();
                    _copyDocumentAction = null;
                }
                if (_copyPFAction != null)
                {
                    _copyPFAction.Dispose();
                    _copyPFAction = null;
                }
                if (_deleteAction != null)
                {
                    _deleteAction.Dispose();
                    _deleteAction = null;
                }
                if (_deleteDocumentAction != null)
                {
                    _deleteDocumentAction.Dispose();
                    _deleteDocumentAction = null;
                }
                if (_deletePFAction != null)
                {
                    _deletePFAction.Dispose();
                    _deletePFAction = null;
                }
                if (_downloadAction != null)
                {
                    _downloadAction.Dispose();
                    _downloadAction = null;
                }
                if (_downloadFileSystemAction != null)
                {
                    _downloadFileSystemAction.Dispose();
                    _downloadFileSystemAction = null;
                }
                if (_downloadK2FieldAction != null)
                {
                    _downloadK2FieldAction.Dispose();
                    _downloadK2FieldAction = null;
                }
                if (_k2ActionItemCheckInCategory != null)
                {
                    _k2ActionItemCheckInCategory.Dispose();
                    _k2ActionItemCheckInCategory = null;
                }
                if (_k2ActionItemCheckOutCategory != null)
                {
                    _k2ActionItemCheckOutCategory.Dispose();
                    _k2ActionItemCheckOutCategory = null;
                }
                if (_k2ActionItemCopyCategory != null)
                {
                    _k2ActionItemCopyCategory.Dispose();
                    _k2ActionItemCopyCategory = null;
                }
                if (_k2ActionItemDeleteCategory != null)
                {
                    _k2ActionItemDeleteCategory.Dispose();
                    _k2ActionItemDeleteCategory = null;
                }
                if (_k2ActionItemDownloadCategory != null)
                {
                    _k2ActionItemDownloadCategory.Dispose();
                    _k2ActionItemDownloadCategory = null;
                }
                if (_k2ActionItemMoveCategory != null)
                {
                    _k2ActionItemMoveCategory.Dispose();
                    _k2ActionItemMoveCategory = null;
                }
                if (_k2ActionItemUndoCheckOutCategory != null)
                {
                    _k2ActionItemUndoCheckOutCategory.Dispose();
                    _k2ActionItemUndoCheckOutCategory = null;
                }
                if (_k2ActionItemUpdateMetaDataCategory != null)
                {
                    _k2ActionItemUpdateMetaDataCategory.Dispose();
                    _k2ActionItemUpdateMetaDataCategory = null;
                }
                if (_k2ActionItemUploadCategory != null)
                {
                    _k2ActionItemUploadCategory.Dispose();
                    _k2ActionItemUploadCategory = null;
                }
                if (_k2TxtEventName != null)
                {
                    _k2TxtEventName.Dispose();
                    _k2TxtEventName = null;
                }
                if (_loadMetaDataAction != null)
                {
                    _loadMetaDataAction.Dispose();
                    _loadMetaDataAction = null;
                }
                if (_moveAction != null)
                {
                    _moveAction.Dispose();
                    _moveAction = null;
                }
                if (_moveDocumentAction != null)
                {
                    _moveDocumentAction.Dispose();
                    _moveDocumentAction = null;
                }
                if (_movePFAction != null)
                {
                    _movePFAction.Dispose();
                    _movePFAction = null;
                }
                if (_undoCheckOutAction != null)
                {
                    _undoCheckOutAction.Dispose();
                    _undoCheckOutAction = null;
                }
                if (_undoCheckOutDocumentAction != null)
                {
                    _undoCheckOutDocumentAction.Dispose();
                    _undoCheckOutDocumentAction = null;
                }
                if (_undoCheckOutPFAction != null)
                {
                    _undoCheckOutPFAction.Dispose();
                    _undoCheckOutPFAction = null;
                }
                if (_updateMetaDataAction != null)
                {
                    _updateMetaDataAction.Dispose();
                    _updateMetaDataAction = null;
                }
                if (_updateMetaDataDocumentAction != null)
                {
                    _updateMetaDataDocumentAction.Dispose();
                    _updateMetaDataDocumentAction = null;
                }
                if (_updateMetaDataPFAction != null)
                {
                    _updateMetaDataPFAction.Dispose();
                    _updateMetaDataPFAction = null;
                }
                if (_uploadAction != null)
                {
                    _uploadAction.Dispose();
                    _uploadAction = null;
                }
                if (_uploadFileSystemAction != null)
                {
                    _uploadFileSystemAction.Dispose();
                    _uploadFileSystemAction = null;
                }
                if (_uploadK2FieldAction != null)
                {
                    _uploadK2FieldAction.Dispose();
                    _uploadK2FieldAction = null;
                }
                if (_createFolderAction != null)
                {
                    _createFolderAction.Dispose();
                    _createFolderAction = null;
                }
                if (_createDocSetAction != null)
                {
                    _createDocSetAction.Dispose();
                    _createDocSetAction = null;
                }
                // Cleanup page specific items
                if (_resMngr != null)
                {
                    _resMngr.Dispose();
                }
            }

            // Sits outside the disposing branch, so the reference is dropped on both the dispose
            // and the finalizer paths before the base class cleans up.
            _resMngr = null;

            base.Dispose(disposing);
        }

        #region Action selector event handlers

        /// <summary>
        /// Every action double-click handler follows this pattern. It stores the clicked selection
        /// explicitly, because the change handler stores only while this page is current, and then
        /// asks the host to move to the next page. That step runs the usual deactivation, which
        /// stores the selection again.
        /// </summary>
        private void uploadAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void downloadAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void uploadFileSystemAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void uploadK2FieldAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void uploadXMLAttAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void downloadFileSystemAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void downloadK2FieldAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        /// <summary>
        /// Shared by create folder and create document set. StoreSelectedAction tells the two apart
        /// by comparing the selector's item, not the sender.
        /// </summary>
        private void createFolderOrDocSetAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void downloadXMLAttAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void copyAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void copyPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void copyDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void moveAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void movePFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void moveDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void updateMetaDataAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void updateMetaDataPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void updateMetaDataDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void loadMetaDataAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void checkInAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void checkInPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void checkInDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void checkOutAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void checkOutPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void checkOutDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void undoCheckOutAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void undoCheckOutPFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void undoCheckOutDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void deleteAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void deletePFAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void deleteDocumentAction_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            StoreSelectedAction();
            Wizard.Host.ShowNextPage();
        }

        private void ActionSelector_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Changes are stored only while this page is the wizard's current page. Selections
            // made during the rebuild in ToggleActionSelectorItems are instead stored by the
            // explicit StoreSelectedAction call at the end of SetSelectedAction.
            if (PropertyWizard.CurrentPage.Equals(this))
            {
                // Storing first means the definition already holds the new action and sub-type
                // when the two DocumentsCommon page initialisation calls run. Collapsing comes
                // last so it works on the final selection.
                StoreSelectedAction();
                _documentCommon.InitializePagesForDisplay();
                _documentCommon.InitPagesForDisplay();
                CollapsAllButSelected();
            }
        }
        #endregion

        private void ActionSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The name box gets the initial focus and tab index 0, ahead of the selector at 1.
            _k2TxtEventName.Focus();
            _k2TxtEventName.TabIndex = 0;
            _actionSelector.TabIndex = 1;
        }

        #region Methods

        /// <summary>
        /// Initializes the content of the page based on in the properties of this object when design time properties are set.
        /// </summary>
        private void InitializePageContent()
        {
            // Resources are applied first, then the selector is rebuilt, which also restores the
            // stored selection, and finally the name box is set up.
            InitializeResources();
            InitActionSelector();

            // Initialize event name textbox
            if (grdMain.Children.Contains(_k2TxtEventName))
            {
                grdMain.Children.Remove(_k2TxtEventName);
            }
            Grid.SetColumn(_k2TxtEventName, 1);
            grdMain.Children.Add(_k2TxtEventName);

            // The box starts from the event's current name. Because IsRequired is set, an empty
            // name is caught by the box as well as by OnValidate.
            _k2TxtEventName.K2Field = Shared.GetNewK2Field(Event.Name);
            _k2TxtEventName.IsRequired = true;
            _k2TxtEventName.FieldPartFilter = FieldFilters.ValueTypeParts;
            _k2TxtEventName.OverrideInfoMessage = true;
            _k2TxtEventName.InfoMessage = global::SourceCode.Workflow.Wizards.Resources.k2textbox_TypeText;
        }

        /// <summary>
        /// Invokes InitializeResources on the ResManager object.
        /// </summary>
        private void InitializeResources()
        {
            // Passes the page to the resource manager, which applies localized resources to it.
            ResMngr.InitializeResources(this);
        }

        /// <summary>
        /// Initializes the controls found on the Action Selector user control based on which ActionType the Event object has.
        /// </summary>
        private void InitActionSelector()
        {
            // The items are rebuilt and the selection restored before the selector is placed in
            // the grid, so it is added already filled.
            ToggleActionSelectorItems();

            // Insert action selector user control
            if (grdMain.Children.Contains(_actionSelector))
            {
                grdMain.Children.Remove(_actionSelector);
            }
            // The selector sits in row 2 and spans four columns below the name row. As with the
            // name box, it is removed first so it is never added twice.
            Grid.SetColumnSpan(_actionSelector, 4);
            Grid.SetRow(_actionSelector, 2);
            grdMain.Children.Add(_actionSelector);
        }

        /// <summary>
        /// Gets the selected action and selects the corresponding GridViewItem in the ActionSelector control.
        /// </summary>
        private void SetSelectedAction()
        {
            // A part is present only after StoreSelectedAction has written one. An event that has
            // never been configured therefore takes the Upload default in the else branch,
            // whatever the definition's SelectedAction holds.
            if (EventItem.SelectedAction.Parts.Count > 0)
            {
                // Select correct main action
                switch (_documentWizardDefinition.SelectedAction)
                {
                    // Advanced mode selects the single top-level item. Simple mode expands the
                    // category and picks a leaf from the stored sub-type.
                    case ActionTypes.Upload:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _uploadAction.IsSelected = true;
                        }
                        else
                        {
                            _k2ActionItemUploadCategory.IsExpanded = true;

                            // The tree has no separate XML leaf, so both K2Fields and
                            // XmlAttributes select the K2 field leaf. Any other sub-type,
                            // including Unknown, selects the file-system leaf.
                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.K2Fields:
                                    _uploadK2FieldAction.IsSelected = true;
                                    break;
                                case SubActionTypes.XmlAttributes:
                                    _uploadK2FieldAction.IsSelected = true;
                                    break;
                                default:
                                    _uploadFileSystemAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.Download:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _downloadAction.IsSelected = true;
                        }
                        else
                        {
                            _k2ActionItemDownloadCategory.IsExpanded = true;

                            // Mirrors the Upload case for the download category and its two
                            // leaves.
                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.K2Fields:
                                    _downloadK2FieldAction.IsSelected = true;
                                    break;
                                case SubActionTypes.XmlAttributes:
                                    _downloadK2FieldAction.IsSelected = true;
                                    break;
                                default:
                                    _downloadFileSystemAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    // Create folder, create document set and load metadata have no categories, so
                    // the same item is selected in both modes.
                    case ActionTypes.CreateFolder:
                        _createFolderAction.IsSelected = true;
                        break;
                    case ActionTypes.CreateDocumentSet:
                        _createDocSetAction.IsSelected = true;
                        break;
                    case ActionTypes.Copy:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _copyAction.IsSelected = true;
                        }
                        else
                        {
                            // The stored sub-type is not trusted here. It is reset to Document and
                            // raised to ProcessField only when the first copy entry uses process
                            // items. For example, an empty CopyColl gives Document and
                            // _copyDocumentAction, while CopyColl[0].UsePartOfProcessItems == true
                            // gives _copyPFAction.
                            _k2ActionItemCopyCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.CopyColl.Count > 0 && EventItem.CopyColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _copyPFAction.IsSelected = true;
                                    break;
                                default:
                                    _copyDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.Move:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _moveAction.IsSelected = true;
                        }
                        else
                        {
                            // Same rule as Copy: the first entry of MoveColl decides between the
                            // Document and process field leaves, and an empty collection gives
                            // Document.
                            _k2ActionItemMoveCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.MoveColl.Count > 0 && EventItem.MoveColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _movePFAction.IsSelected = true;
                                    break;
                                default:
                                    _moveDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.UpdateMetaData:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _updateMetaDataAction.IsSelected = true;
                        }
                        else
                        {
                            // Same rule, applied to the first entry of UpdateMetaDataColl.
                            _k2ActionItemUpdateMetaDataCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.UpdateMetaDataColl.Count > 0 && EventItem.UpdateMetaDataColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _updateMetaDataPFAction.IsSelected = true;
                                    break;
                                default:
                                    _updateMetaDataDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.LoadMetaData:
                        _loadMetaDataAction.IsSelected = true;
                        break;
                    case ActionTypes.CheckIn:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _checkInAction.IsSelected = true;
                        }
                        else
                        {
                            // Same rule, applied to the first entry of CheckInColl.
                            _k2ActionItemCheckInCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.CheckInColl.Count > 0 && EventItem.CheckInColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _checkInPFAction.IsSelected = true;
                                    break;
                                default:
                                    _checkInDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.CheckOut:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _checkOutAction.IsSelected = true;
                        }
                        else
                        {
                            // Same rule, applied to the first entry of CheckOutColl.
                            _k2ActionItemCheckOutCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.CheckOutColl.Count > 0 && EventItem.CheckOutColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _checkOutPFAction.IsSelected = true;
                                    break;
                                default:
                                    _checkOutDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.UndoCheckOut:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _undoCheckOutAction.IsSelected = true;
                        }
                        else
                        {
                            // Same rule, applied to the first entry of UndoCheckOutColl.
                            _k2ActionItemUndoCheckOutCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.UndoCheckOutColl.Count > 0 && EventItem.UndoCheckOutColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _undoCheckOutPFAction.IsSelected = true;
                                    break;
                                default:
                                    _undoCheckOutDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                    case ActionTypes.Delete:
                        if (_documentWizardDefinition.RunAdvancedMode)
                        {
                            _deleteAction.IsSelected = true;
                        }
                        else
                        {
                            // Same rule, applied to the first entry of DeletionColl. An action
                            // value not listed in this switch selects nothing, and the final
                            // StoreSelectedAction then acts on whatever the selector already
                            // holds.
                            _k2ActionItemDeleteCategory.IsExpanded = true;
                            _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                            if (EventItem.DeletionColl.Count > 0 && EventItem.DeletionColl[0].UsePartOfProcessItems)
                            {
                                _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                            }

                            switch (_documentWizardDefinition.SubActionType)
                            {
                                case SubActionTypes.ProcessField:
                                    _deletePFAction.IsSelected = true;
                                    break;
                                default:
                                    _deleteDocumentAction.IsSelected = true;
                                    break;
                            }
                        }
                        break;
                }

            }
            else
            {
                // No actionselected has been configured yet

                // Default selected item to Upload -> File System
                if (_documentWizardDefinition.RunAdvancedMode)
                {
                    // In the default case, advanced mode selects plain Upload, while simple mode
                    // opens the Upload category and selects its file-system leaf.
                    _uploadAction.IsSelected = true;
                }
                else
                {
                    _k2ActionItemUploadCategory.IsExpanded = true;
                    _uploadFileSystemAction.IsSelected = true;
                }
            }
            // Writing back right away makes the definition and EventItem match what is shown. For
            // the simple-mode default this sets Upload with sub-type Unknown and empties the
            // upload K2 field and XML attribute collections.
            StoreSelectedAction();
        }

        /// <summary>
        /// Updates the Action part of the EventItem object to store the selected action.
        /// </summary>
        private void StoreSelectedAction()
        {
            K2ActionItem selectedAction = _actionSelector.SelectedItem as K2ActionItem;

            // With nothing selected, neither the definition nor EventItem is touched.
            if (selectedAction != null)
            {
                // Set new values
                if (selectedAction.Equals(_uploadAction) || selectedAction.Equals(_uploadFileSystemAction) || selectedAction.Equals(_uploadK2FieldAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.Upload;

                    // In advanced mode only the action is set. The sub-type and the upload
                    // collections are left exactly as they were.
                    if (!_documentWizardDefinition.RunAdvancedMode)
                    {
                        // Choosing the file-system leaf sets the sub-type to Unknown and discards
                        // every K2 field and XML attribute upload entry. Each loop removes index 0
                        // until the count reaches zero.
                        if (selectedAction.Equals(_uploadFileSystemAction))
                        {
                            _documentWizardDefinition.SubActionType = SubActionTypes.Unknown;
                            
                            while (!EventItem.UploadK2FieldColl.Count.Equals(0))
                            {
                                EventItem.UploadK2FieldColl.Remove(EventItem.UploadK2FieldColl[0]);
                            }

                            while (!EventItem.UploadXmlAttColl.Count.Equals(0))
                            {
                                EventItem.UploadXmlAttColl.Remove(EventItem.UploadXmlAttColl[0]);
                            }
                        }
                        else
                        {
                            // For the K2 field leaf, existing data decides the sub-type. K2 field
                            // entries win over XML attribute entries, and the entries of the other
                            // two kinds are removed. For example, 0 K2 field entries and 2 XML
                            // entries give XmlAttributes, empty the file-system collection and
                            // keep both XML entries.
                            if (EventItem.UploadK2FieldColl.Count > 0 || EventItem.UploadXmlAttColl.Count > 0)
                            {
                                if (EventItem.UploadK2FieldColl.Count > 0)
                                {
                                    _documentWizardDefinition.SubActionType = SubActionTypes.K2Fields;

                                    while (!EventItem.UploadFileSystemColl.Count.Equals(0))
                                    {
                                        EventItem.UploadFileSystemColl.Remove(EventItem.UploadFileSystemColl[0]);
                                    }

                                    while (!EventItem.UploadXmlAttColl.Count.Equals(0))
                                    {
                                        EventItem.UploadXmlAttColl.Remove(EventItem.UploadXmlAttColl[0]);
                                    }

                                }
                                else
                                {
                                    _documentWizardDefinition.SubActionType = SubActionTypes.XmlAttributes;

                                    while (!EventItem.UploadFileSystemColl.Count.Equals(0))
                                    {
                                        EventItem.UploadFileSystemColl.Remove(EventItem.UploadFileSystemColl[0]);
                                    }

                                    while (!EventItem.UploadK2FieldColl.Count.Equals(0))
                                    {
                                        EventItem.UploadK2FieldColl.Remove(EventItem.UploadK2FieldColl[0]);
                                    }
                                }
                            }
                            else
                            {
                                // With no upload data at all, a null CurrentItem defaults to
                                // K2Fields and clears nothing. Otherwise the sub-type reported for
                                // the current item chooses between K2Fields and XmlAttributes, and
                                // the other collections are emptied to match.
                                if (_documentWizardDefinition.CurrentItem == null)
                                {
                                    _documentWizardDefinition.SubActionType = SubActionTypes.K2Fields;
                                }
                                else
                                {
                                    if (DocumentsCommon.GetCurrentItemSubType(_documentWizardDefinition.CurrentItem).Equals(SubActionTypes.K2Fields))
                                    {
                                        _documentWizardDefinition.SubActionType = SubActionTypes.K2Fields;

                                        while (!EventItem.UploadFileSystemColl.Count.Equals(0))
                                        {
                                            EventItem.UploadFileSystemColl.Remove(EventItem.UploadFileSystemColl[0]);
                                        }

                                        while (!EventItem.UploadXmlAttColl.Count.Equals(0))
                                        {
                                            EventItem.UploadXmlAttColl.Remove(EventItem.UploadXmlAttColl[0]);
                                        }
                                    }
                                    else
                                    {
                                        _documentWizardDefinition.SubActionType = SubActionTypes.XmlAttributes;

                                        while (!EventItem.UploadFileSystemColl.Count.Equals(0))
                                        {
                                            EventItem.UploadFileSystemColl.Remove(EventItem.UploadFileSystemColl[0]);
                                        }

                                        while (!EventItem.UploadK2FieldColl.Count.Equals(0))
                                        {
                                            EventItem.UploadK2FieldColl.Remove(EventItem.UploadK2FieldColl[0]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (selectedAction.Equals(_downloadAction) || selectedAction.Equals(_downloadFileSystemAction) || selectedAction.Equals(_downloadK2FieldAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.Download;

                    // Same rules as Upload, applied to the download file-system, K2 field and XML
                    // attribute collections.
                    if (!_documentWizardDefinition.RunAdvancedMode)
                    {
                        if (selectedAction.Equals(_downloadFileSystemAction))
                        {
                            _documentWizardDefinition.SubActionType = SubActionTypes.Unknown;
                            
                            while (!EventItem.DownloadK2FieldColl.Count.Equals(0))
                            {
                                EventItem.DownloadK2FieldColl.Remove(EventItem.DownloadK2FieldColl[0]);
                            }

                            while (!EventItem.DownloadXmlAttColl.Count.Equals(0))
                            {
                                EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[0]);
                            }
                        }
                        else
                        {
                            // K2 field entries take precedence over XML attribute entries.
                            // Whichever kind wins, entries of the other two kinds are removed.
                            if (EventItem.DownloadK2FieldColl.Count > 0 || EventItem.DownloadXmlAttColl.Count > 0)
                            {
                                if (EventItem.DownloadK2FieldColl.Count > 0)
                                {
                                    _documentWizardDefinition.SubActionType = SubActionTypes.K2Fields;

                                    while (!EventItem.DownloadFileSystemColl.Count.Equals(0))
                                    {
                                        EventItem.DownloadFileSystemColl.Remove(EventItem.DownloadFileSystemColl[0]);
                                    }

                                    while (!EventItem.DownloadXmlAttColl.Count.Equals(0))
                                    {
                                        EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[0]);
                                    }
                                }
                                else
                                {
                                    _documentWizardDefinition.SubActionType = SubActionTypes.XmlAttributes;

                                    while (!EventItem.DownloadFileSystemColl.Count.Equals(0))
                                    {
                                        EventItem.DownloadFileSystemColl.Remove(EventItem.DownloadFileSystemColl[0]);
                                    }

                                    while (!EventItem.DownloadK2FieldColl.Count.Equals(0))
                                    {
                                        EventItem.DownloadK2FieldColl.Remove(EventItem.DownloadK2FieldColl[0]);
                                    }
                                }
                            }
                            else
                            {
                                // With no download data, a null CurrentItem gives K2Fields without
                                // clearing anything. Otherwise the current item's sub-type decides
                                // and the other collections are emptied.
                                if (_documentWizardDefinition.CurrentItem == null)
                                {
                                    _documentWizardDefinition.SubActionType = SubActionTypes.K2Fields;
                                }
                                else
                                {
                                    if (DocumentsCommon.GetCurrentItemSubType(_documentWizardDefinition.CurrentItem).Equals(SubActionTypes.K2Fields))
                                    {
                                        _documentWizardDefinition.SubActionType = SubActionTypes.K2Fields;

                                        while (!EventItem.DownloadFileSystemColl.Count.Equals(0))
                                        {
                                            EventItem.DownloadFileSystemColl.Remove(EventItem.DownloadFileSystemColl[0]);
                                        }

                                        while (!EventItem.DownloadXmlAttColl.Count.Equals(0))
                                        {
                                            EventItem.DownloadXmlAttColl.Remove(EventItem.DownloadXmlAttColl[0]);
                                        }
                                    }
                                    else
                                    {
                                        _documentWizardDefinition.SubActionType = SubActionTypes.XmlAttributes;

                                        while (!EventItem.DownloadFileSystemColl.Count.Equals(0))
                                        {
                                            EventItem.DownloadFileSystemColl.Remove(EventItem.DownloadFileSystemColl[0]);
                                        }

                                        while (!EventItem.DownloadK2FieldColl.Count.Equals(0))
                                        {
                                            EventItem.DownloadK2FieldColl.Remove(EventItem.DownloadK2FieldColl[0]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (selectedAction.Equals(_createFolderAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.CreateFolder;
                    // Actions without sub-types always record Document, so a sub-type left over
                    // from an earlier choice does not carry over.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                }
                else if (selectedAction.Equals(_createDocSetAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.CreateDocumentSet;
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                }
                else if (selectedAction.Equals(_copyAction) || selectedAction.Equals(_copyDocumentAction) || selectedAction.Equals(_copyPFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.Copy;
                    // Document is the default for both the advanced Copy item and the Document
                    // leaf. Only the process field leaf raises it to ProcessField. Unlike Upload
                    // and Download, no collections are cleared here.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_copyPFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }
                else if (selectedAction.Equals(_moveAction) || selectedAction.Equals(_moveDocumentAction) || selectedAction.Equals(_movePFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.Move;
                    // Same pattern as Copy: Document unless the process field leaf is selected.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_movePFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }
                else if (selectedAction.Equals(_updateMetaDataAction) || selectedAction.Equals(_updateMetaDataDocumentAction) || selectedAction.Equals(_updateMetaDataPFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.UpdateMetaData;
                    // Same pattern: Document unless the update-metadata process field leaf is
                    // selected.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_updateMetaDataPFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }
                else if (selectedAction.Equals(_loadMetaDataAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.LoadMetaData;
                    // Load metadata has no leaves and always records Document, in both modes.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;
                }
                else if (selectedAction.Equals(_checkInAction) || selectedAction.Equals(_checkInDocumentAction) || selectedAction.Equals(_checkInPFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.CheckIn;
                    // Same pattern: Document unless the check-in process field leaf is selected.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_checkInPFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }
                else if (selectedAction.Equals(_checkOutAction) || selectedAction.Equals(_checkOutDocumentAction) || selectedAction.Equals(_checkOutPFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.CheckOut;
                    // Same pattern: Document unless the check-out process field leaf is selected.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_checkOutPFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }
                else if (selectedAction.Equals(_undoCheckOutAction) || selectedAction.Equals(_undoCheckOutDocumentAction) || selectedAction.Equals(_undoCheckOutPFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.UndoCheckOut;
                    // Same pattern: Document unless the undo-check-out process field leaf is
                    // selected.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_undoCheckOutPFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }
                else if (selectedAction.Equals(_deleteAction) || selectedAction.Equals(_deleteDocumentAction) || selectedAction.Equals(_deletePFAction))
                {
                    _documentWizardDefinition.SelectedAction = ActionTypes.Delete;
                    // Same pattern: Document unless the delete process field leaf is selected.
                    _documentWizardDefinition.SubActionType = SubActionTypes.Document;

                    if (selectedAction.Equals(_deletePFAction))
                    {
                        _documentWizardDefinition.SubActionType = SubActionTypes.ProcessField;
                    }
                }

                // Update event item action field if possible
                if (EventItem != null)
                {
                    // The parts are replaced with exactly one value part holding the enum name,
                    // for example "Copy". Because SetSelectedAction only checks that parts exist,
                    // this single part marks the event as configured on later loads.
                    EventItem.SelectedAction.Parts.Clear();
                    EventItem.SelectedAction.Parts.Add(new ValueTypePart(_documentWizardDefinition.SelectedAction.ToString())); // do not localize
                }
            }
        }

        /// <summary>
        /// Changes the IsExpanded property on the non-selected treeview items to false.
        /// </summary>
        private void CollapsAllButSelected()
        {
            K2ActionItem selectedAction = _actionSelector.SelectedItem as K2ActionItem;

            if (selectedAction != null)
            {
                // Advanced mode has no categories, so nothing needs collapsing there.
                if (!_documentWizardDefinition.RunAdvancedMode)
                {
                    // Each category is handled the same way. It stays expanded if it is itself
                    // selected, is left as it is if one of its own leaves is selected, and is
                    // collapsed otherwise. For example, selecting _copyPFAction collapses every
                    // category except Copy, whose state is not changed.
                    if (selectedAction.Equals(_k2ActionItemUploadCategory))
                    {
                        _k2ActionItemUploadCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_uploadFileSystemAction) && !selectedAction.Equals(_uploadK2FieldAction))
                    {
                        _k2ActionItemUploadCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemDownloadCategory))
                    {
                        _k2ActionItemDownloadCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_downloadFileSystemAction) && !selectedAction.Equals(_downloadK2FieldAction))
                    {
                        _k2ActionItemDownloadCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemCopyCategory))
                    {
                        _k2ActionItemCopyCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_copyDocumentAction) && !selectedAction.Equals(_copyPFAction))
                    {
                        _k2ActionItemCopyCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemMoveCategory))
                    {
                        _k2ActionItemMoveCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_moveDocumentAction) && !selectedAction.Equals(_movePFAction))
                    {
                        _k2ActionItemMoveCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemUpdateMetaDataCategory))
                    {
                        _k2ActionItemUpdateMetaDataCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_updateMetaDataDocumentAction) && !selectedAction.Equals(_updateMetaDataPFAction))
                    {
                        _k2ActionItemUpdateMetaDataCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemCheckInCategory))
                    {
                        _k2ActionItemCheckInCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_checkInDocumentAction) && !selectedAction.Equals(_checkInPFAction))
                    {
                        _k2ActionItemCheckInCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemCheckOutCategory))
                    {
                        _k2ActionItemCheckOutCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_checkOutDocumentAction) && !selectedAction.Equals(_checkOutPFAction))
                    {
                        _k2ActionItemCheckOutCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemUndoCheckOutCategory))
                    {
                        _k2ActionItemUndoCheckOutCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_undoCheckOutDocumentAction) && !selectedAction.Equals(_undoCheckOutPFAction))
                    {
                        _k2ActionItemUndoCheckOutCategory.IsExpanded = false;
                    }

                    if (selectedAction.Equals(_k2ActionItemDeleteCategory))
                    {
                        _k2ActionItemDeleteCategory.IsExpanded = true;
                    }
                    else if (!selectedAction.Equals(_deleteDocumentAction) && !selectedAction.Equals(_deletePFAction))
                    {
                        _k2ActionItemDeleteCategory.IsExpanded = false;
                    }
                }
            }
        }

          /// <summary>
        /// Displays TreeViewItems depending on the wizard is advanced mode or not.
        /// </summary>
        public void ToggleActionSelectorItems()
        {
            // Clear all items
            _k2ActionItemUploadCategory.Items.Clear();
            _k2ActionItemDownloadCategory.Items.Clear();
            _k2ActionItemCopyCategory.Items.Clear();
            _k2ActionItemMoveCategory.Items.Clear();
            _k2ActionItemUpdateMetaDataCategory.Items.Clear();
            _k2ActionItemCheckInCategory.Items.Clear();
            _k2ActionItemCheckOutCategory.Items.Clear();
            _k2ActionItemUndoCheckOutCategory.Items.Clear();
            _k2ActionItemDeleteCategory.Items.Clear();
            _actionSelector.Items.Clear();

            // Advanced mode lists all twelve actions as top-level items with no nesting.
            if (_documentWizardDefinition.RunAdvancedMode)
            {
                _uploadAction.Text = Resource.actionUpload;
                _actionSelector.Items.Add(_uploadAction);
                _downloadAction.Text = Resource.actionDownload;
                _actionSelector.Items.Add(_downloadAction);
                _createFolderAction.Text = Resource.actionCreateFolder;
                _actionSelector.Items.Add(_createFolderAction);
                _createDocSetAction.Text = Resource.actionCreateDocSet;
                _actionSelector.Items.Add(_createDocSetAction);
                _copyAction.Text = Resource.actionCopy;
                _actionSelector.Items.Add(_copyAction);
                _moveAction.Text = Resource.actionMove;
                _actionSelector.Items.Add(_moveAction);
                _updateMetaDataAction.Text = Resource.actionUpdateMetaData;
                _actionSelector.Items.Add(_updateMetaDataAction);
                _loadMetaDataAction.Text = Resource.actionLoadMetaData;
                _actionSelector.Items.Add(_loadMetaDataAction);
                _checkInAction.Text = Resource.actionCheckIn;
                _actionSelector.Items.Add(_checkInAction);
                _checkOutAction.Text = Resource.actionCheckOut;
                _actionSelector.Items.Add(_checkOutAction);
                _undoCheckOutAction.Text = Resource.actionUndoCheckOut;
                _actionSelector.Items.Add(_undoCheckOutAction);
                _deleteAction.Text = Resource.actionDelete;
                _actionSelector.Items.Add(_deleteAction);
            }
            else
            {
                // Category Upload
                _k2ActionItemUploadCategory.Text = Resource.actionUpload;
                _k2ActionItemUploadCategory.IsExpanded = false;
                _uploadFileSystemAction.Text = Resource.actionUploadFileSystem;
                _uploadK2FieldAction.Text = Resource.actionUploadK2Field;
                _k2ActionItemUploadCategory.Items.Add(_uploadFileSystemAction);
                _k2ActionItemUploadCategory.Items.Add(_uploadK2FieldAction);
                _actionSelector.Items.Add(_k2ActionItemUploadCategory);
                // Category Download
                _k2ActionItemDownloadCategory.Text = Resource.actionDownload;
                _k2ActionItemDownloadCategory.IsExpanded = false;
                _downloadFileSystemAction.Text = Resource.actionDownloadFileSystem;
                _downloadK2FieldAction.Text = Resource.actionDownloadK2Field;
                _k2ActionItemDownloadCategory.Items.Add(_downloadFileSystemAction);
                _k2ActionItemDownloadCategory.Items.Add(_downloadK2FieldAction);
                _actionSelector.Items.Add(_k2ActionItemDownloadCategory);
                // Category Void
                _createFolderAction.Text = Resource.actionCreateFolder;
                _actionSelector.Items.Add(_createFolderAction);
                _createDocSetAction.Text = Resource.actionCreateDocSet;
                _actionSelector.Items.Add(_createDocSetAction);
                // Category Copy
                _k2ActionItemCopyCategory.Text = Resource.actionCopy;
                _k2ActionItemCopyCategory.IsExpanded = false;
                _copyDocumentAction.Text = Resource.actionDocument;
                _copyPFAction.Text = Resource.actionProcessField;
                _k2ActionItemCopyCategory.Items.Add(_copyDocumentAction);
                _k2ActionItemCopyCategory.Items.Add(_copyPFAction);
                _actionSelector.Items.Add(_k2ActionItemCopyCategory);
                // Category Move
                _k2ActionItemMoveCategory.Text = Resource.actionMove;
                _k2ActionItemMoveCategory.IsExpanded = false;
                _moveDocumentAction.Text = Resource.actionDocument;
                _movePFAction.Text = Resource.actionProcessField;
                _k2ActionItemMoveCategory.Items.Add(_moveDocumentAction);
                _k2ActionItemMoveCategory.Items.Add(_movePFAction);
                _actionSelector.Items.Add(_k2ActionItemMoveCategory);
                // Category Update Meta-Data
                _k2ActionItemUpdateMetaDataCategory.Text = Resource.actionUpdateMetaData;
                _k2ActionItemUpdateMetaDataCategory.IsExpanded = false;
                _updateMetaDataDocumentAction.Text = Resource.actionDocument;
                _updateMetaDataPFAction.Text = Resource.actionProcessField;
                _k2ActionItemUpdateMetaDataCategory.Items.Add(_updateMetaDataDocumentAction);
                _k2ActionItemUpdateMetaDataCategory.Items.Add(_updateMetaDataPFAction);
                _actionSelector.Items.Add(_k2ActionItemUpdateMetaDataCategory);
                // Category Void
                _loadMetaDataAction.Text = Resource.actionLoadMetaData;
                _actionSelector.Items.Add(_loadMetaDataAction);
                // Category Check-In
                _k2ActionItemCheckInCategory.Text = Resource.actionCheckIn;
                _k2ActionItemCheckInCategory.IsExpanded = false;
                _checkInDocumentAction.Text = Resource.actionDocument;
                _checkInPFAction.Text = Resource.actionProcessField;
                _k2ActionItemCheckInCategory.Items.Add(_checkInDocumentAction);
                _k2ActionItemCheckInCategory.Items.Add(_checkInPFAction);
                _actionSelector.Items.Add(_k2ActionItemCheckInCategory);
                // Category Check-Out
                _k2ActionItemCheckOutCategory.Text = Resource.actionCheckOut;
                _k2ActionItemCheckOutCategory.IsExpanded = false;
                _checkOutDocumentAction.Text = Resource.actionDocument;
                _checkOutPFAction.Text = Resource.actionProcessField;
                _k2ActionItemCheckOutCategory.Items.Add(_checkOutDocumentAction);
                _k2ActionItemCheckOutCategory.Items.Add(_checkOutPFAction);
                _actionSelector.Items.Add(_k2ActionItemCheckOutCategory);
                // Category Undo Check-Out
                _k2ActionItemUndoCheckOutCategory.Text = Resource.actionUndoCheckOut;
                _k2ActionItemUndoCheckOutCategory.IsExpanded = false;
                _undoCheckOutDocumentAction.Text = Resource.actionDocument;
                _undoCheckOutPFAction.Text = Resource.actionProcessField;
                _k2ActionItemUndoCheckOutCategory.Items.Add(_undoCheckOutDocumentAction);
                _k2ActionItemUndoCheckOutCategory.Items.Add(_undoCheckOutPFAction);
                _actionSelector.Items.Add(_k2ActionItemUndoCheckOutCategory);
                // Category Delete
                _k2ActionItemDeleteCategory.Text = Resource.actionDelete;
                _k2ActionItemDeleteCategory.IsExpanded = false;
                _deleteDocumentAction.Text = Resource.actionDocument;
                _deletePFAction.Text = Resource.actionProcessField;
                _k2ActionItemDeleteCategory.Items.Add(_deleteDocumentAction);
                _k2ActionItemDeleteCategory.Items.Add(_deletePFAction);
                _actionSelector.Items.Add(_k2ActionItemDeleteCategory);
            }

            // The stored selection is restored after every rebuild. This also expands the category
            // that holds it and writes the result back through StoreSelectedAction.
            SetSelectedAction();
        }
        #endregion
    }
}
