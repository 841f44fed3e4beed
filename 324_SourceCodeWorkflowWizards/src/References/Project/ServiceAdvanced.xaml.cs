/*
 * Backs a settings panel for generating a service client and turns its check boxes, radio buttons
 * and combo boxes into a SvcUtilParamsBuilder. Each read of ParamsBuilder rebuilds the builder's
 * reuse assembly list, async flag, collection types and message-contract flag from the current
 * control state. Assemblies offered for reuse are clones of the project's references and are
 * rebuilt whenever that reference collection changes. The panel also keeps one error popup per
 * control through ShowK2Error and HideK2Error, and it subscribes to the host modal window's OK
 * click when it loads.
 */
using SourceCode.ProjectSystem;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework.Controls;
using RefResources = SourceCode.Workflow.Wizards.References.Project.Resources.Resources;

namespace SourceCode.Workflow.Wizards.References.Project
{
    public partial class ServiceAdvanced : Grid, INotifyPropertyChanged
    {
        /// <summary>
        /// The project's live reference collection; its CollectionChanged event triggers
        /// BuildReferenceCollection.
        /// </summary>
        private ProjectReferenceCollection _projectReferences;

        /// <summary>
        /// Clones of the project references shown in lvCurrentReferences; when "reuse specified" is
        /// chosen, the CopyLocal flag on these entries decides which assemblies go into the reuse
        /// list.
        /// </summary>
        private ProjectReferenceCollection _temporaryCollection;

        /// <summary>
        /// Error popups created so far, at most one per placement control; ShowK2Error reuses them
        /// and HideK2Error closes them.
        /// </summary>
        private List<K2Error> _k2errList;

        /// <summary>
        /// Static, so the flag is shared by every instance: once any instance's OK handler runs,
        /// Loaded on any later instance skips subscribing.
        /// </summary>
        private static bool _eventRegistered = false;

        #region Attributes

        /// <summary>
        /// These properties raise PropertyChanged for bindings against this panel, but
        /// BuildParameters reads the controls directly, not these fields.
        /// </summary>
        private string _namespace;

        public string Namespace
        {
            get { return _namespace; }
            set
            {
                _namespace = value;
                NotifyPropertyChanged("Namespace");
            }
        }

        private bool? _asyncOperations;

        public bool? AsyncOperations
        {
            get { return _asyncOperations; }
            set
            {
                _asyncOperations = value;
                NotifyPropertyChanged("AsyncOperations");
            }
        }

        private bool? _messageContractsAlways;


        public bool? MessageContractsAlways
        {
            get { return _messageContractsAlways; }
            set
            {
                _messageContractsAlways = value;
                NotifyPropertyChanged("MessageContractsAlways");
            }
        }

        private string _collectionType;

        public string CollectionType
        {
            get { return _collectionType; }
            set
            {
                _collectionType = value;
                NotifyPropertyChanged("CollectionType");
            }
        }

        private string _dictionaryCollectionType;

        public string DictionaryCollectionType
        {
            get { return _dictionaryCollectionType; }
            set
            {
                _dictionaryCollectionType = value;
                NotifyPropertyChanged("DictionaryCollectionType");
            }
        }

        private string[] _reuseAssemblyList;

        public string[] ReuseAssemblyList
        {
            get { return _reuseAssemblyList; }
            set
            {
                _reuseAssemblyList = value;
                NotifyPropertyChanged("ReuseAssemblyList");
            }
        }
        #endregion

        public ServiceAdvanced(ProjectReferenceCollection projectReferences)
        {
            _k2errList = new List<K2Error>();
            _temporaryCollection = new ProjectReferenceCollection();
            _projectReferences = projectReferences;
            // Keeps the reuse list in step with the project's references whenever that collection
            // changes.
            _projectReferences.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ProjectReferences_CollectionChanged);

            Loaded += new RoutedEventHandler(ServiceAdvanced_Loaded);

            InitializeComponent();

            // Wired after InitializeComponent because the radio button field is assigned only
            // during that call.
            rdoReuseSpecified.Checked += new RoutedEventHandler(ReuseSpecified_Checked);
            rdoReuseSpecified.Unchecked += new RoutedEventHandler(ReuseSpecified_Unchecked);
        }

        #region SvcUtilParamsBuilder
        private SvcUtilParamsBuilder _paramsBuilder;
        /// <summary>
        /// Every read rebuilds the builder from the controls, so the result reflects the panel at
        /// the moment of the read; the same instance is returned each time.
        /// </summary>
        public SvcUtilParamsBuilder ParamsBuilder
        {
            get
            {
                if (_paramsBuilder == null)
                {
                    _paramsBuilder = new SvcUtilParamsBuilder();
                }
                BuildParameters();
                return _paramsBuilder;
            }
        }
        #endregion
        /// <summary>
        /// OnInitialized
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            grpClient.Header = RefResources.grpClient;
            lblNamespace.Text = RefResources.lblNamespace;
            cbAsynchronousOperations.Content = RefResources.cbAsynchronousOperations;
            grpDataType.Header = RefResources.grpDataType;
            cbGenerateMessageContracts.Content = RefResources.cbGenerateMessageContracts;
            lblCollectionType.Text = RefResources.lblCollectionType;
            lblDictionaryCollectionType.Text = RefResources.lblDictionaryCollectionType;
            
            cbReuseTypes.Content = RefResources.cbReuseTypes;
            rdoReuseAll.Content = RefResources.rdoReuseAll;
            rdoReuseSpecified.Content = RefResources.rdoReuseSpecified;

            //sort it first time based on name
            if (lvCurrentReferences.Items.SortDescriptions.Count <= 0)
            {
                lvCurrentReferences.Items.SortDescriptions.Clear();
                lvCurrentReferences.Items.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            }
            
            // The reuse radio buttons start disabled and are enabled only when the reuse check box
            // is ticked.
            ToggleReuseControls(false);
            
            // Makes this panel the binding source for its own child controls.
            this.DataContext = this;
        }

        #region Radio Buttons
        private void ReuseTypes_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleReuseControls(false);
            
            lvCurrentReferences.IsEnabled = false;
        }

        private void ReuseTypes_Checked(object sender, RoutedEventArgs e)
        {
            //Enable radio buttons
            ToggleReuseControls(true);

            //fill list of assemblies
            if (_temporaryCollection.Count == 0)
            {
                BuildReferenceCollection();
            }

            // IsChecked is nullable, and GetValueOrDefault treats the indeterminate state as
            // unchecked.
            if (rdoReuseSpecified.IsChecked.GetValueOrDefault())
            {
                lvCurrentReferences.IsEnabled = true;
            }
            else
            {
                lvCurrentReferences.IsEnabled = false;
            }
        }

        void ReuseSpecified_Unchecked(object sender, RoutedEventArgs e)
        {
            lvCurrentReferences.IsEnabled = false;
        }

        void ReuseSpecified_Checked(object sender, RoutedEventArgs e)
        {
            lvCurrentReferences.IsEnabled = true;
        }
        #endregion

        private void ServiceAdvanced_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_eventRegistered)
            {
                // Walks up through the parent Canvas to the hosting modal window canvas to reach
                // its window's OK event.
                IModalWindowCanvas windowCanvas = (this.Parent as Canvas).Parent as IModalWindowCanvas;
                windowCanvas.ModalWindow.OKClicked +=new EventHandler<SourceCode.Framework.ModalWindowButtonClickEventArgs>(ModalWindow_OKClicked);
            }
        }

        /// <summary>
        /// Disable this event so it is only handled once.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ModalWindow_OKClicked(object sender, ModalWindowButtonClickEventArgs e)
        {
            // Handlers that are already attached stay attached; only later Loaded events stop
            // adding new ones.
            _eventRegistered = true;
        }

        private void ProjectReferences_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            BuildReferenceCollection();
        }

        /// <summary>
        /// Example: with "reuse types" ticked and "reuse specified" chosen, and clones A (CopyLocal
        /// true) and B (CopyLocal false), the list holds only A's path. With "reuse all" it holds
        /// both paths. With "reuse types" unticked, an existing list is emptied but kept.
        /// </summary>
        private void BuildParameters()
        {
            if (_paramsBuilder == null)
            {
                _paramsBuilder = new SvcUtilParamsBuilder();
            }

            // When reuse is unchecked, the builder's ReuseAssemblyList is emptied.
            if (cbReuseTypes.IsChecked.GetValueOrDefault())
            {
                _paramsBuilder.ReuseAssemblyList = new List<string>();
                // When reuse is ticked but neither radio button is checked, the new list stays
                // empty.
                if (rdoReuseAll.IsChecked.GetValueOrDefault())
                {
                    foreach (Reference ass in _temporaryCollection)
                    {
                        _paramsBuilder.ReuseAssemblyList.Add(ass.Path);
                    }
                }
                else if (rdoReuseSpecified.IsChecked.GetValueOrDefault())
                {
                    _paramsBuilder.ReuseAssemblyList = new List<string>();
                    foreach (Reference ass in _temporaryCollection)
                    {
                        if (ass.CopyLocal)
                        {
                            _paramsBuilder.ReuseAssemblyList.Add(ass.Path);
                        }
                    }
                }

            }
            else if (_paramsBuilder.ReuseAssemblyList != null)
            {
                _paramsBuilder.ReuseAssemblyList.Clear();
            }
            _paramsBuilder.AsyncOperations = cbAsynchronousOperations.IsChecked.GetValueOrDefault();

            // The combo box text is passed as it stands, whether typed or selected.
            _paramsBuilder.CollectionType = cboCollectionType.Text;
            _paramsBuilder.DictionaryCollectionType = cboDictionaryCollectionType.Text;
            _paramsBuilder.MessageContractAlways = cbGenerateMessageContracts.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Clears the clones and refills them from the project's references, then rebinds the list,
        /// so CopyLocal values changed on the earlier clones are replaced by the project's values.
        /// </summary>
        public void BuildReferenceCollection()
        {
            _temporaryCollection.Clear();

            foreach (Reference r in _projectReferences)
            {
                _temporaryCollection.Add(((PersistableObject)r).Clone<Reference>());
            }
            lvCurrentReferences.DataContext = _temporaryCollection;
        }

        public void ShowK2Error(object applyToControl, string ErrorMessage)
        {
            bool wasFound = false;
            foreach (K2Error k2err in _k2errList)
            {
                // Matches the placement control by reference, so showing an error again for the
                // same control updates and reshows its existing popup instead of adding another.
                if (k2err.PlacementControl == applyToControl)
                {
                    k2err.ErrorMessage = ErrorMessage;
                    k2err.Header = "Error";
                    k2err.Show();
                    wasFound = true;
                    break;
                }
            }
            if (!wasFound)
            {
                K2Error k2err = new K2Error(applyToControl as Control);
                k2err.ErrorMessage = ErrorMessage;
                k2err.Header = "Error";
                k2err.Show();
                _k2errList.Add(k2err);
            }
        }

        public void HideK2Error(object applyToControl)
        {
            foreach (K2Error k2err in _k2errList)
            {
                if (k2err.PlacementControl == applyToControl)
                {
                    // Closes the popup without removing it from the list, so a later ShowK2Error
                    // for the same control reuses it.
                    k2err.Close();
                    break;
                }
            }
        }

        private bool ValidateInput()
        {
            bool valid = true;

            return valid;
        }

        private void ToggleReuseControls(bool isEnabled)
        {
            // Only the radio panel is toggled here; the check and radio handlers set the list's
            // enabled state separately.
            spReuseRadio.IsEnabled = isEnabled;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
