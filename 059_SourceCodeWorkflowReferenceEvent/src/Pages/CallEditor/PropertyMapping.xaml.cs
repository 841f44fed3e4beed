/*
 * Lets the user edit one property collection of a reference event step, with the before flag
 * choosing the before-call or after-call wording and help. The constructor receives a getter that
 * picks the collection from a step. On activation the page resolves the step, using the one passed
 * for editing or else GetLastPageResultStep, and copies that collection into AllProperties for the
 * list. On deactivation it writes AllProperties back into the same collection. Edits go through a
 * mapping editor dialog and replace list entries only on OK.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
    public partial class PropertyMappingPage : WizardPage, IHasResultStep, IPageAwareWizardPage
    {
        private ReferenceEventPropertyCollection _targetCollection;
        /// <summary>
        /// Picks which collection of a step this page edits, so one page class can serve different
        /// collections; it is called on each activation against the current ResultStep.
        /// </summary>
        private Func<ReferenceEventStep, ReferenceEventPropertyCollection> _targetCollectionGetter;
        private ReferenceEvent _event;
        /// <summary>
        /// Set only by the second constructor; when it is null, the step comes from the earlier
        /// pages.
        /// </summary>
        private ReferenceEventStep _editStep;
        private bool _before;

        public ReferenceEventStep ResultStep { get; private set; }

        public SourceCode.Framework.IWizardPage[] WizardPages { get; set; }

        public SourceCode.Framework.IWizardHostService WizardHost { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Registered with a null default, so CreateItemCollection creates the collection on the
        /// first activation and afterwards only clears and refills it.
        /// </summary>
        public static readonly DependencyProperty AllPropertiesProperty =
            DependencyProperty.Register("AllProperties", typeof(ObservableCollection<ReferenceEventProperty>), typeof(PropertyMappingPage), new UIPropertyMetadata(null));

        public ObservableCollection<ReferenceEventProperty> AllProperties
        {
            get { return (ObservableCollection<ReferenceEventProperty>)GetValue(AllPropertiesProperty); }
            set { SetValue(AllPropertiesProperty, value); }
        }

        public PropertyMappingPage(ReferenceEvent referenceEvent, Func<ReferenceEventStep, ReferenceEventPropertyCollection> targetCollectionGetter, bool before)
            : base(referenceEvent)
        {
            InitializeComponent();
            _event = referenceEvent;
            _targetCollectionGetter = targetCollectionGetter;
            _before = before;
        }

        public PropertyMappingPage(ReferenceEvent referenceEvent, Func<ReferenceEventStep, ReferenceEventPropertyCollection> targetCollectionGetter, ReferenceEventStep editStep, bool before)
            : this(referenceEvent, targetCollectionGetter, before)
        {
            _editStep = editStep;
        }

        protected override bool OnActivate()
        {
            string infoBarMessage;
            // The flag picks both the info bar text and the help index; for example, before=true
            // gives PropertyMapping_InfoBarBefore and "57004".
            if (_before)
            {
                infoBarMessage = Properties.Resources.PropertyMapping_InfoBarBefore;
                PageHelpIndex = "57004";
            }
            else
            {
                infoBarMessage = Properties.Resources.PropertyMapping_InfoBarAfter;
                PageHelpIndex = "57007";
            }

            // An explicit edit step takes precedence over the step from earlier pages.
            ResultStep = _editStep ?? this.GetLastPageResultStep();
            _targetCollection = _targetCollectionGetter(ResultStep);

            // With an empty collection, the NoProperties resource is formatted with the chosen
            // message and the step's CreateMethodName result.
            if (_targetCollection.Count == 0)
            {
                infoBarMessage = String.Format(Properties.Resources.NoProperties, infoBarMessage, ResultStep.CreateMethodName());
            }

            InfoBarContent = infoBarMessage;

            CreateItemCollection();
            mappingsGridView.ResizeColumns(parameterMappingsListView, false, true, true, true, true);
            return base.OnActivate();
        }

        protected override bool OnDeactivate()
        {
            // Clearing first leaves the target holding exactly AllProperties' entries; this relies
            // on OnActivate having already set _targetCollection.
            _targetCollection.Clear();

            foreach (var property in AllProperties)
            {
                _targetCollection.Add(property);
            }

            return base.OnDeactivate();
        }

        void CreateItemCollection()
        {
            if (AllProperties == null)
            {
                AllProperties = new ObservableCollection<ReferenceEventProperty>();
            }
            else
            {
                AllProperties.Clear();
            }

            // This reads _targetCollection, so OnActivate must resolve it before calling this
            // method.
            foreach (ReferenceEventProperty p in _targetCollection)
            {
                AllProperties.Add(p);
            }

            parameterMappingsListView.UpdateLayout();
        }

        private void editMappingButton_Click(object sender, RoutedEventArgs e)
        {
            var property = parameterMappingsListView.SelectedItem as ReferenceEventProperty;
            if (property != null)
            {
                // The dialog edits the object returned by Clone; AllProperties changes only when
                // the dialog returns OK.
                var newProperty = property.Clone<ReferenceEventProperty>();
                if (Helpers.RunMiniWizard(this.WizardHost, Properties.Resources.EditMapping, _event, false, true,
                                          new MappingEditorDialogWindow(_event, newProperty, ResultStep)) == DialogResult.OK)
                {
                    // The entry is replaced at the original's index, so its position in the list
                    // stays the same.
                    AllProperties[AllProperties.IndexOf(property)] = newProperty;
                    parameterMappingsListView.SelectedItem = newProperty;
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
            // Double-click is routed to the edit handler, which ignores the click when nothing is
            // selected.
            editMappingButton_Click(sender, e);
        }
    }
}
