/*
 * Edits the ordered list of reference event steps on a wizard page. AllSteps is a bindable copy of
 * _event.EventItem.Steps filled in OnActivate, and every add, edit, remove and move applies the
 * same change to both lists so their indices stay equal. New steps are built by mini wizards
 * started from a context menu offering constructor, static method and instance calls, while an
 * edit runs a shorter wizard on a clone. A move is refused when it would swap a step with an
 * adjacent step it depends on or that depends on it, and RefreshButtons recomputes which buttons
 * are enabled after each change.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.ReferenceEvent.Pages.CallEditor;
using SourceCode.Workflow.ReferenceEvent.Properties;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.ReferenceEvent.Pages
{
    /// <summary>
    /// Interaction logic for StepsPage.xaml
    /// </summary>
    public partial class StepsPage : WizardPage
    {
        /// <summary>
        /// AllSteps Dependency Property
        /// </summary>
        public static readonly DependencyProperty AllStepsProperty =
            DependencyProperty.Register("AllSteps", typeof (ObservableCollection<ReferenceEventStep>), typeof (StepsPage), new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the AllSteps property.
        /// </summary>
        /// <value>The AllSteps property.</value>
        public ObservableCollection<ReferenceEventStep> AllSteps
        {
            get { return (ObservableCollection<ReferenceEventStep>)GetValue(AllStepsProperty); }
            set { SetValue(AllStepsProperty, value); }
        }

        private readonly ReferenceEvent _event;
        private K2ContextMenu _addContextMenu;
        private bool _hasActivated;
        /// <summary>
        /// Kept as a field because RefreshButtons enables it only once some step has outputs.
        /// </summary>
        private MenuItem _addCallMenuItem;

        public StepsPage(ReferenceEvent theEvent): base(theEvent)
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it attaches the menu to
            // addMethodCallButton, which the XAML creates.
            CreateContextMenu();
            _event = theEvent;
        }

        private void CreateContextMenu()
        {
            _addContextMenu = new K2ContextMenu();
            K2MenuItem constructorMenuItem = new K2MenuItem(Properties.Resources.ConstructorMenuItem);
            K2MenuItem staticMethodMenuItem = new K2MenuItem(Properties.Resources.StaticMethodMenuItem);
            _addCallMenuItem = new K2MenuItem(Properties.Resources.InstanceMenuItem);
            _addContextMenu.Items.Add(constructorMenuItem);
            _addContextMenu.Items.Add(staticMethodMenuItem);
            _addContextMenu.Items.Add(_addCallMenuItem);
            // Constructor and static method items share AddStaticMethod, told apart by its ctor
            // flag; the instance item runs AddInstanceMethod.
            constructorMenuItem.Click += addCtorMenuItem_Click;
            staticMethodMenuItem.Click += addStaticMenuItem_Click;
            _addCallMenuItem.Click += addCallMenuItem_Click;

            addMethodCallButton.SetContextMenu(_addContextMenu);
        }

        protected override bool OnActivate()
        {
            _hasActivated = true;
            // A new collection is built on each activation, so AllSteps reflects the event's Steps
            // as they are now rather than an earlier copy.
            AllSteps = new ObservableCollection<ReferenceEventStep>();
            foreach(ReferenceEventStep step in _event.EventItem.Steps)
            {
                AllSteps.Add(step);
            }
            RefreshButtons();
            return true;
        }

        protected override bool OnDeactivate()
        {
            return true;
        }

        protected override bool OnValidate()
        {
            // AllSteps stays null until OnActivate has run, so validating a page that was never
            // shown fills it first before Count is read.
            if(!_hasActivated)
            {
                OnActivate();
            }
            // A reference event needs at least one step; with an empty list, Error_NoSteps is
            // shown on the list box and validation returns false.
            if(AllSteps.Count == 0)
            {
                ShowK2Error(stepsListBox, Properties.Resources.Error_NoSteps);
                return false;
            }
            HideK2Error(stepsListBox);
            return true;
        }

        /// <summary>
        /// Runs the six-page wizard for a constructor (ctor true) or a static method (ctor false);
        /// the flag picks the title and is passed to StaticMethodSelectionPage. The
        /// PropertyMappingPage before the parameters maps BeforeProperties and the one after maps
        /// AfterProperties.
        /// </summary>
        void AddStaticMethod(bool ctor)
        {
            CallEditor.FinishPage finishPage = null;
            DialogResult result = DialogResult.Cancel;

            if(ctor)
            {
                // finishPage is assigned inside the argument list so that, after the wizard
                // closes, its ResultStep holds the finished step.
                result = Helpers.RunMiniWizard(Wizard.Host, Properties.Resources.ConstructorMenuItem, _event, true, false, new StaticMethodSelectionPage(_event, ctor),
                    new PropertyMappingPage(_event, x => x.BeforeProperties, true),
                    new ParameterMappingPage(_event),
                    new PropertyMappingPage(_event, x => x.AfterProperties, false),
                    new DescriptionPage(_event),
                    finishPage = new CallEditor.FinishPage(_event));

            }
            else
            {
                result = Helpers.RunMiniWizard(Wizard.Host, Properties.Resources.StaticMethodMenuItem, _event, true, false, new StaticMethodSelectionPage(_event, ctor),
                    new PropertyMappingPage(_event, x => x.BeforeProperties, true),
                    new ParameterMappingPage(_event),
                    new PropertyMappingPage(_event, x => x.AfterProperties, false),
                    new DescriptionPage(_event),
                    finishPage = new CallEditor.FinishPage(_event));
            }
            // On OK the step is appended to both lists, keeping their indices matched; on any
            // other result nothing changes.
            if(result == DialogResult.OK)
            {
                _event.EventItem.Steps.Add(finishPage.ResultStep);
                AllSteps.Add(finishPage.ResultStep);
            }
        }

        /// <summary>
        /// Same flow as AddStaticMethod for an instance call, with InstanceMethodSelectionPage as
        /// the first page.
        /// </summary>
        void AddInstanceMethod()
        {
            CallEditor.FinishPage finishPage = null;
            if (Helpers.RunMiniWizard(Wizard.Host, Properties.Resources.InstanceMenuItem, _event, true, false,  new InstanceMethodSelectionPage(_event),
                new PropertyMappingPage(_event, x => x.BeforeProperties, true),
                new ParameterMappingPage(_event),
                new PropertyMappingPage(_event, x => x.AfterProperties, false),
                new DescriptionPage(_event),
                finishPage = new CallEditor.FinishPage(_event)) == DialogResult.OK)
            {
                _event.EventItem.Steps.Add(finishPage.ResultStep);
                AllSteps.Add(finishPage.ResultStep);
            }
        }

        /// <summary>
        /// Recomputes enabled states from the selection and AllSteps. Example with three steps and
        /// the first selected: move up is off because 0 &gt; 0 is false, and move down is on
        /// because 0 &lt; 2.
        /// </summary>
        void RefreshButtons()
        {
            editMethodCallButton.IsEnabled = removeMethodCallButton.IsEnabled = (stepsListBox.SelectedItem != null);
            removeAllMethodCallsButton.IsEnabled = AllSteps.Count > 0;
            moveUpButton.IsEnabled = stepsListBox.SelectedIndex > 0;
            moveDownButton.IsEnabled = stepsListBox.SelectedIndex < AllSteps.Count - 1;
            // Instance calls need a step that produces an output, so the item is enabled only when
            // at least one step's GetOutputs has an item; the loop stops at the first such step.
            _addCallMenuItem.IsEnabled = false;
            foreach(ReferenceEventStep step in AllSteps)
            {
                if(step.GetOutputs().HasAtLeastOneItem())
                {
                    _addCallMenuItem.IsEnabled = true;
                    break;
                }
            }
        }

        #region Button and Context Menu Handlers
        /// <summary>
        /// The add button's own click starts the constructor wizard; the other kinds come from its
        /// context menu.
        /// </summary>
        void addMethodCallButton_Click(object sender, RoutedEventArgs e)
        {
            AddStaticMethod(true);
            RefreshButtons();
        }

        private void addCtorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddStaticMethod(true);
            RefreshButtons();
        }

        private void addStaticMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddStaticMethod(false);
            RefreshButtons();
        }

        void addCallMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddInstanceMethod();
            RefreshButtons();
        }

        void editMethodCallButton_Click(object sender, RoutedEventArgs e)
        {
            if(stepsListBox.SelectedItem != null)
            {
                ReferenceEventStep baseStep = (ReferenceEventStep) stepsListBox.SelectedItem;
                // The wizard edits a clone, so cancelling leaves the original step untouched; the
                // clone is disposed on cancel and the original on OK.
                ReferenceEventStep editStep = baseStep.Clone<ReferenceEventStep>();
                // The edit wizard has no method selection page and no FinishPage; the clone is
                // passed to the first PropertyMappingPage.
                if (Helpers.RunMiniWizard(Wizard.Host, Properties.Resources.EditCall, _event, true, false,  new PropertyMappingPage(_event, x => x.BeforeProperties, editStep, true),
                    new ParameterMappingPage(_event),
                    new PropertyMappingPage(_event, x => x.AfterProperties, false),
                    new DescriptionPage(_event)) == DialogResult.OK)
                {
                    // The index found in Steps is reused for AllSteps, which holds because both
                    // lists are kept in the same order.
                    int i = _event.EventItem.Steps.IndexOf(baseStep);
                    _event.EventItem.Steps[i] = editStep;
                    AllSteps[i] = editStep;
                    editStep.ApplyRenames();
                    baseStep.Dispose();
                }
                else
                {
                    editStep.Dispose();
                }
                RefreshButtons();
            }
        }

        void removeAllMethodCallsButton_Click(object sender, RoutedEventArgs e)
        {
            if(AllSteps.Count > 0)
            {
                // Both lists are cleared only on Yes; the buttons are refreshed either way.
                if(VisualDesigners.WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Question, Properties.Resources.DeleteAllSteps, Properties.Resources.DeleteAllStepsMessage, ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
                {
                    AllSteps.Clear();
                    _event.EventItem.Steps.Clear();
                }
                RefreshButtons();
            }
        }

        void removeMethodCallButton_Click(object sender, RoutedEventArgs e)
        {
            ReferenceEventStep step = stepsListBox.SelectedItem as ReferenceEventStep;
            // Dependants are removed together with the step, so the confirmation lists them first.
            // Example with dependants A and B: the DependantSteps line, then the lines " • A" and
            // " • B".
            var dependants = step.GatherDependants();
            var stepDependants = new System.Text.StringBuilder();
            if(dependants.Count == 0)
            {
                stepDependants.Append(Properties.Resources.NoDependantStepsMessage);
            }
            else
            {
                stepDependants.AppendLine(Properties.Resources.DependantSteps);
                foreach (ReferenceEventStep cStep in dependants.Values)
                {
                    stepDependants.Append(" ");
                    stepDependants.Append("• ");
                    stepDependants.AppendLine(cStep.Description);
                }
            }

            if(VisualDesigners.WizardHost.ModalWindow.ShowMessage(ModalWindowIconTypes.Question, Properties.Resources.DeleteStep, Properties.Resources.DeleteStepMessage, stepDependants.ToString(), ModalWindowButtonTypes.Yes, ModalWindowButtonTypes.No) == ModalWindowButtonTypes.Yes)
            {
                AllSteps.Remove(step);
                _event.EventItem.Steps.Remove(step);
                foreach (ReferenceEventStep cStep in dependants.Values)
                {
                    AllSteps.Remove(cStep);
                    _event.EventItem.Steps.Remove(cStep);
                }
                RefreshButtons();
            }
        }

        void moveUpButton_Click(object sender, RoutedEventArgs e)
        {
            ReferenceEventStep step = stepsListBox.SelectedItem as ReferenceEventStep;
            if(step != null)
            {
                int index = _event.EventItem.Steps.IndexOf(step);
                if(index == 0)
                {
                    return;
                }
                // Only the step directly above is checked: if the selected step depends on it,
                // moving up would place the step before its dependency, so the move is refused
                // with MoveUpError.
                var dependacies = step.GatherDependancies();
                int newIndex = index - 1;
                if(dependacies.ContainsValue(_event.EventItem.Steps[newIndex]))
                {
                    ShowK2Error(stepsListBox, Properties.Resources.MoveUpError);
                    return;
                }
                HideK2Error(stepsListBox);
                // Example with [S0, S1, S2] and S1 selected: RemoveAt(1) then Insert(0, S1) gives
                // [S1, S0, S2] in both lists, and the selection follows to index 0.
                _event.EventItem.Steps.RemoveAt(index);
                _event.EventItem.Steps.Insert(newIndex, step);
                AllSteps.RemoveAt(index);
                AllSteps.Insert(newIndex, step);
                stepsListBox.SelectedIndex = newIndex;
                RefreshButtons();
            }
        }

        void moveDownButton_Click(object sender, RoutedEventArgs e)
        {
            ReferenceEventStep step = stepsListBox.SelectedItem as ReferenceEventStep;
            if(step != null)
            {
                int index = _event.EventItem.Steps.IndexOf(step);
                if(index == _event.EventItem.Steps.Count - 1)
                {
                    return;
                }
                // Mirrors the move-up check: if the step directly below depends on the selected
                // step, moving down would put that dependant first, so MoveDownError is shown.
                var dependants = step.GatherDependants();
                int newIndex = index + 1;
                if(newIndex != _event.EventItem.Steps.Count && dependants.ContainsValue(_event.EventItem.Steps[newIndex]))
                {
                    ShowK2Error(stepsListBox, Properties.Resources.MoveDownError);
                    return;
                }
                HideK2Error(stepsListBox);
                _event.EventItem.Steps.RemoveAt(index);
                _event.EventItem.Steps.Insert(newIndex, step);
                AllSteps.RemoveAt(index);
                AllSteps.Insert(newIndex, step);
                stepsListBox.SelectedIndex = newIndex;
                RefreshButtons();
            }
        }
        #endregion

        /// <summary>
        /// Enabled states depend on the selection, so each selection change recomputes them.
        /// </summary>
        void stepsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RefreshButtons();
        }
    }
}
