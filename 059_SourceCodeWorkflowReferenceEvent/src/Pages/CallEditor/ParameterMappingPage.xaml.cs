/*
 * Lets the user review and edit the parameter mappings of a reference event step inside a wizard.
 * On activation the page takes its step from GetLastPageResultStep and copies that step's
 * Parameters into a local observable list shown in the list view. Edits made through the mapping
 * editor dialog replace entries in that list, and on deactivation the list is written back into
 * the step. Validation requires each input parameter to have either a retrieve field value or a
 * retrieve instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.Authoring;
using System.Windows.Controls;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
    public partial class ParameterMappingPage : WizardPage, IHasResultStep, IPageAwareWizardPage
    {
        /// <summary>
        /// Working list shown by the list view; it is created once and refilled on every
        /// activation, so ItemsSource is assigned only the first time.
        /// </summary>
        private ObservableCollection<ReferenceEventParameter> _parameters;
        private ReferenceEvent _event;

        public ReferenceEventStep ResultStep { get; private set; }

        public SourceCode.Framework.IWizardPage[] WizardPages { get; set; }

        public SourceCode.Framework.IWizardHostService WizardHost { get; set; }

        public int Index { get; set; }

        public ParameterMappingPage(ReferenceEvent referenceEvent)
            : base(referenceEvent)
        {
            InitializeComponent();
            _event = referenceEvent;
        }

        protected override bool OnActivate()
        {
            // ResultStep must be set before CreateItemCollection runs, because that method reads
            // its Parameters.
            ResultStep = this.GetLastPageResultStep();
            CreateItemCollection();
            mappingsGridView.ResizeColumns(parameterMappingsListView, false, true, true, true, true);
            return base.OnActivate();
        }

        protected override bool OnValidate()
        {
            var valid = true;
            foreach (var parm in _parameters)
            {
                // Only input parameters are checked; any other parameter always falls through to
                // HideK2Error.
                if (parm.IsIn)
                {
                    // A field counts as empty when it is missing, or has no parts and no
                    // design-time value; a field with zero parts but a DesignTimeValue of "x"
                    // passes.
                    if (parm.RetrieveField == null || (parm.RetrieveField.Parts.Count == 0 && String.IsNullOrEmpty(parm.RetrieveField.DesignTimeValue)))
                    {
                        if (String.IsNullOrEmpty(parm.RetrieveInstance))
                        {

                            ShowK2Error(parameterMappingsListView, Properties.Resources.ErrorInputValueEmpty);
                            valid = false;
                            // Skipping HideK2Error leaves the error shown, and the loop goes on so
                            // every parameter is still checked.
                            continue;
                        }
                    }
                }
                HideK2Error(parm);
            }

            // Because of the short-circuit, base validation runs only when every parameter passed.
            return valid && base.OnValidate();
        }

        protected override bool OnDeactivate()
        {
            // Cleared first so the step ends up holding exactly the list's entries, in list order,
            // with no duplicates from earlier activations.
            ResultStep.Parameters.Clear();

            foreach (ReferenceEventParameter parameter in _parameters)
            {
                ResultStep.Parameters.Add(parameter);
            }

            return base.OnDeactivate();
        }

        void CreateItemCollection()
        {
            if (_parameters == null)
            {
                _parameters = new ObservableCollection<ReferenceEventParameter>();
                parameterMappingsListView.ItemsSource = _parameters;
            }
            else
            {
                _parameters.Clear();
            }

            foreach (ReferenceEventParameter p in ResultStep.Parameters)
            {
                _parameters.Add(p);
            }
            parameterMappingsListView.UpdateLayout();
        }

        private void editMappingButton_Click(object sender, RoutedEventArgs e)
        {
            var parameter = parameterMappingsListView.SelectedItem as ReferenceEventParameter;
            if (parameter != null)
            {
                // The dialog works on the object returned by Clone, and the list entry changes
                // only on OK, so cancelling leaves the original in place.
                var newParameter = parameter.Clone<ReferenceEventParameter>();
                if (Helpers.RunMiniWizard(this.WizardHost, Properties.Resources.EditMapping, _event, false, true,
                                          new MappingEditorDialogWindow(_event, newParameter, ResultStep)) == DialogResult.OK)
                {
                    // Replacing by index keeps the entry's position and raises a replace
                    // notification for the list view.
                    _parameters[_parameters.IndexOf(parameter)] = newParameter;
                    parameterMappingsListView.SelectedItem = newParameter;
                }
            }
        }

        private void parameterMappingsListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mappingsGridView.ResizeColumns(parameterMappingsListView, false, true, true, true, true);
        }

        public void OnWizardClosed()
        {
        }

        private void parameterMappingsListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the edit handler, which does nothing when no item is selected.
            editMappingButton_Click(sender, e);
        }
    }
}
