namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins {
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using SourceCode.WebDesigner.Designer.ObjectModel;
    using System.Xml.Linq;
    using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
    using C1.Silverlight.RichTextBox;
    using Sourcecode.WebDesigner.Designer.DragDrop;


    public partial class DataBindings : UserControl, Sourcecode.WebDesigner.Designer.MVC.IWizardControl, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop , IActivityContextParameter {
        bool windowClosed = false;
        /// <summary>
        /// Backs ShowDataFieldsInContextBrowser. It is true while the first tab is selected and
        /// false on any other tab, as set by GetTabControlContextBrowserSettings.
        /// </summary>
        private bool showDataFields = true;

        public bool Applied;
        private string _heading = string.Empty;
        private string _formId = string.Empty;
        private string _formName = string.Empty;
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;
        private XElement _datafieldElement;
        private XElement _loadFormElement;
        private XElement _referenceElement;

        /// <summary>
        /// Holds every value the page is built from. It is kept in ConstructorProperties so that
        /// Init(null) can rebuild the page from the same values.
        /// </summary>
        public class ConstructorInfo {
            public string Heading {get; set;}
            public Sourcecode.WebDesigner.Designer.WizardContainer WizardContainer {get; set;}
            public XElement DatafieldElement {get; set;}
            public string FormId {get; set;}
            public string FormName {get; set;}
            public XElement LoadFormElement {get; set;}
            public XElement ReferenceElement {get; set;}
        }

        public ConstructorInfo ConstructorProperties {get; private set;}


        public XElement CurrentItemReferenceElement {get {return _referenceElement;}set {_referenceElement = value;} }
        public XElement CurrentFormDetails { get {return pfControl.GetResultXml();}}
        public XElement CurrentDataSettings { get {return dfControl.GetDataFields();}}


        /// <summary>
        /// The fields are copied before Init runs, because Init reads them to fill both tabs.
        /// ConstructorProperties is set here too, so a later Init(null) has values to fall back on.
        /// </summary>
        public DataBindings (DataBindings.ConstructorInfo constructorInfo) {

            InitializeComponent ();

            ConstructorProperties = constructorInfo;

            _heading = constructorInfo.Heading;
            _formId = constructorInfo.FormId;
            _formName = constructorInfo.FormName;
            _datafieldElement = constructorInfo.DatafieldElement;
            _wizardContainer = constructorInfo.WizardContainer;
            _loadFormElement = constructorInfo.LoadFormElement;
            _referenceElement = constructorInfo.ReferenceElement;
            this.tabLoadForm.Header = Resources.BindingsTabLoadForm;
            this.tabActionTask.Header = Resources.BindingsTabActionTask;
            this.dfControl.Header = Resources.DataBindings_UpdateDataFieldsWithFormData;
            Init ();
        }

        /// <summary>
        /// Called to apply changes to the process from this Wizard.
        /// </summary>
        public void ApplyToActivity (Activity activity) {
        }

        /// <summary>
        /// This is called before Moving past this page to the previous page.
        /// </summary>
        public bool BeforeBack () {
            return true;
        }

        /// <summary>
        /// This is called before Moving past this page to the next page.
        /// </summary>
        public bool BeforeNext () {
            return true;
        }

        /// <summary>
        /// This is called once the wizard has been closed in the run window.
        /// </summary>
        public void BeginAsynchronousIsComplete (bool showMessages, Sourcecode.WebDesigner.Designer.WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod) {
        }

        /// <summary>
        /// Return the title of the Context Browser
        /// </summary>
        public string ContextBrowserHeading {
            get {
                return string.Empty;
            }
        }

        /// <summary>
        /// Return the type of context browser (executed in Process|All|Visual Studio)
        /// </summary>
        public string ContextBrowserType {
            get {
                return "NoContextBrowserType";
            }
        }

        /// <summary>
        /// Allows the context browser to operate seamlessly between 
        /// the SL based process designer and the current .net DataTree.
        /// </summary>		
        public bool ContextBrowserUsesSilverlightDragDrop {
            get {
                return true;
            }

        }

        /// <summary>
        /// Allows the wizard to override the back button enabled state.
        /// </summary>
        public bool ForceAllowBackButton () {
            return false;
        }

        /// <summary>
        /// Allows the wizard to override the next button enabled state.
        /// </summary>
        public bool ForceAllowNextButton () {
            return false;
        }

        /// <summary>
        /// Gets the help ID that links to the appropriate help topic.
        /// </summary>
        public int HelpId {
            get {
                return 10164;
            }
        }

        /// <summary>
        /// This page determinse whether this item passed the validation or not.
        /// </summary>
        public bool IsComplete (bool showMessages) {
            return true;
        }

        /// <summary>
        /// True if the Minimizing/Maximizing button should be displayed and enabled on
        /// this page.
        /// </summary>
        public bool IsMinMaxButtonEnabled {
            get {
                return false;
            }
            set {
                value = false;
            }
        }

        /// <summary>
        /// Current location of the window.
        /// </summary>
        public Point Location {
            get {
                return new Point ();
            }
            set {
            }
        }

        /// <summary>
        /// Called before first displaying this page.
        /// </summary>
        public void NotifyHostWhenInitialized (Sourcecode.WebDesigner.Designer.WizardContainer.PageInitializationCompleted onInitializationCompleted) {
            // The callback is invoked at once; nothing started by Init is awaited before the host
            // is told the page is ready.
            onInitializationCompleted.Invoke (this);
        }

        /// <summary>
        /// This method is called when an item is activated on the process.
        /// </summary>
        public void OnActivated () {
            // Each activation reloads the context browser for whichever tab is selected, so the
            // browser matches the visible tab.
            GetTabControlContextBrowserSettings ();
        }

        /// <summary>
        /// Called when the user has clicked on OK to close the ObjectPaletteView.
        /// </summary>
        public void OnClose () {
            this.windowClosed = true;
        }

        /// <summary>
        /// This method is called when an item is deactivated on the process.
        /// </summary>
        public void OnDeactivated () {
        }

        /// <summary>
        /// Called when the screen is maximized.
        /// </summary>
        public void OnPageSizeMaximized (Size newSize) {
        }

        /// <summary>
        /// Called when the screen is restored.
        /// </summary>
        public void OnPageSizeRestored () {
        }

        /// <summary>
        /// The title of the page. May be run after NotifyHostWhenInitialized.
        /// </summary>
        public string PageTitle {
            get {
                return Resources.Databindings;
            }
        }

        public string PageHeading {
            get {
                return _heading;
            }
        }

        /// <summary>
        /// Current height of the plugin in pixels. If it does not fit,
        /// the parent window will resize as needed.
        /// </summary>
        public double RequiredHeight {
            get {
                // Reports 15 less than the control's height; a control 600 high asks for 585.
                return this.Height - 15;
            }
        }

        /// <summary>
        /// Current width of the plugin in pixels. If it does not fit,
        /// the parent window will resize as needed.
        /// </summary>
        public double RequiredWidth {
            get {
                // Reports 9 more than the control's width; a control 700 wide asks for 709.
                return this.Width + 9;
            }
        }

        /// <summary>
        /// Called to determine if the context browser should be shown,
        /// and the context browser data is required to be updated from
        /// this plugin. If true, the ContextBrowser control is above
        /// this IWizardControl in the UI.
        /// </summary>
        public bool RequiresContextBrowser => true;

        public bool RequiresIcon {
            get {
                return true;
            }
        }

        /// <summary>
        /// Gets whether the current control is supportive of a users search.
        /// </summary>
        public bool RequiresUsersSearch => false;


        /// <summary>
        /// Allows smartly setting the panel based on content type or location.
        /// </summary>
        /// <param name="panel">The panel that contains both the ContextBrowser and this IWizard control.</param>
        public void SetDragPanel (Panel panel) {
        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer) {
            _wizardContainer = wizardContainer;
        }

        /// <summary>
        /// Should the datafields be shown in the context for drag-and-drop
        /// </summary>
        public bool ShowDataFieldsInContextBrowser {
            get {
                return this.showDataFields;
            }
        }

        /// <summary>
        /// Should reference fields be shown in the context for drag-and-drop
        /// </summary>
        public bool ShowReferenceFieldsInContextBrowser {
            get {
                return false;
            }
        }

        /// <summary>
        /// Called when the user has clicked OK/Finish button.
        /// </summary>
        public bool TryFinish () {
            // This class sets Applied only here, so it becomes true only once the user finishes
            // the wizard.
            this.Applied = true;
            return true;
        }

        /// <summary>
        /// This methoed is called when the wizard has been closed in the run window.
        /// </summary>
        public bool WaitForAsynchronousIsComplete () {
            return false;
        }

        private bool _isDisposed = false;
        public void Dispose () {
            dfControl.Dispose();
            _isDisposed = true;
        }

        public bool IsDisposed {
            get {
                return _isDisposed;
            }
        }

        public void OnDragLeave (object dragdata, System.Windows.Input.MouseEventArgs e) {
        }

        /// <summary>
        /// Routes a drag to the child that can take it, and returns null when neither can, which
        /// leaves no drop target. The pointer position is taken relative to each child but checked
        /// against this control's own size. So the test only asks that the pointer lie right of and
        /// below the child's origin, within that span. The data-fields check comes first, so when
        /// both tests pass for a drag, dfControl gets it.
        /// </summary>
        public IDragDrop OnDragOver (object dragData, System.Windows.Input.MouseEventArgs e) {
            if ((e.GetPosition (dfControl).X > 0 && e.GetPosition (dfControl).X < this.ActualWidth) &&
                (e.GetPosition (dfControl).Y > 0 && e.GetPosition (dfControl).Y <= this.ActualHeight) &&
                dragData is ContextRuleTemplate) {

                // ExtraData is split on '|' and only the first segment is matched, ignoring case;
                // "control|abc" is accepted just like "Control".
                if (string.Equals (((ContextRuleTemplate)dragData).ExtraData.Split ('|')[0], "ViewField", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals (((ContextRuleTemplate)dragData).ExtraData.Split ('|')[0], "Control", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals (((ContextRuleTemplate)dragData).ExtraData.Split ('|')[0], "Param", StringComparison.OrdinalIgnoreCase)) {
                    return dfControl.OnDragOver (dragData, e);
                }
            }
            
            if ((e.GetPosition (pfControl).X > 0 && e.GetPosition (pfControl).X < this.ActualWidth) &&
                (e.GetPosition (pfControl).Y > 0 && e.GetPosition (pfControl).Y <= this.ActualHeight) &&
                dragData is ContextRuleTemplate) {
                // ResolverClass is matched exactly, including case, unlike the ExtraData test
                // above.
                if (string.Equals (((ContextRuleTemplate)dragData).ResolverClass, "DataFieldContext") ||
                    string.Equals (((ContextRuleTemplate)dragData).ResolverClass, "SmartObjectItemDynamic")) {
                        return pfControl.OnDragOver (dragData, e);
                }
            }

            return null;


        }

        public void OnDrop (object dragData, System.Windows.Input.MouseEventArgs e) {
        }


        /// <summary>
        /// Pass null to rebuild from the values already held. All fields are recopied and both
        /// controls repopulated either way.
        /// </summary>
        public void Init (ConstructorInfo constructorInfo) {
            if (constructorInfo != null) {
                ConstructorProperties = constructorInfo; // Only reinit the properties if any are provided, otherwise just redo the init from existing values.
            }

            _heading = ConstructorProperties.Heading;
            _formId = ConstructorProperties.FormId;
            _formName = ConstructorProperties.FormName;
            _datafieldElement = ConstructorProperties.DatafieldElement;
            _wizardContainer = ConstructorProperties.WizardContainer;
            _loadFormElement = ConstructorProperties.LoadFormElement;
            _referenceElement = ConstructorProperties.ReferenceElement;

            Init();
        }
        /// <summary>
        /// The loader is switched on before the data fields are requested. The form tree is cleared
        /// before it is repopulated so that a repeated Init does not keep nodes from the previous
        /// run.
        /// </summary>
        public void Init () {

            dfControl.ObjectListBoxMetaData.ShowLoader = true;
            dfControl.PopulateDataFields(_wizardContainer, _datafieldElement);
            pfControl.treeView.Clear();
            pfControl.PopulateFormDetails(_formId, _formName, _loadFormElement, _referenceElement);
        }




        /// <summary>
        /// Builds a DataBindingsSettings element whose children are the data-field settings
        /// followed by the form details. These are the same two pieces exposed by
        /// CurrentDataSettings and CurrentFormDetails.
        /// </summary>
        public XElement GetResultXml () {
            XElement settingsElement = new XElement ("DataBindingsSettings");
            settingsElement.Add (dfControl.GetDataFields ());
            settingsElement.Add (pfControl.GetResultXml ());
            return settingsElement;
        }

        /// <summary>
        /// The same form id is passed to the SelectedForm context browser when the second tab is
        /// shown.
        /// </summary>
        public string ContextBrowserParameter => _formId;

        private void dfControl_Loaded (object sender, RoutedEventArgs e) {

        }

        private void TabControl_SelectionChanged (object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            GetTabControlContextBrowserSettings ();
        }


        /// <summary>
        /// Per the XAML, tab 0 holds the form fields (pfControl), which take data-field drags, so
        /// data fields are shown and no context browser type is loaded. The other tab holds
        /// dfControl, which takes form items, so the SelectedForm browser is loaded for _formId and
        /// data fields are hidden.
        /// </summary>
        private void GetTabControlContextBrowserSettings () {
            // tabControl is null until InitializeComponent assigns it, so a selection change
            // raised while the XAML is still loading is ignored.
            if (tabControl != null) {
                if (tabControl.SelectedIndex == 0) {
                    showDataFields = true;
                    _wizardContainer.ContextBrowser.LoadContextBrowser ("NoContextBrowserType", true, false);
                }
                else {
                    showDataFields = false;
                    _wizardContainer.ContextBrowser.LoadContextBrowser ("SelectedForm", false, false, _formId);
                }
            }
        }
    }
}
