/*
 * Wizard page where the user picks a stored object instance and one of its public instance
 * methods, producing the ReferenceEventStep that later pages edit. Activating the page refreshes
 * the instance list, and changing the selected instance reflects over its type to fill the method
 * list. Leaving the page turns the selection into ResultStep, rebuilding the step only when the
 * method or the type changed. Validation requires both an instance and a method.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;

namespace SourceCode.Workflow.ReferenceEvent.Pages.CallEditor
{
  /// <summary>
  ///   Interaction logic for InstanceMethodSelectionPage.xaml
  /// </summary>
  public partial class InstanceMethodSelectionPage : IHasResultStep, IPageAwareWizardPage
  {
    private ReferenceEvent _refEvent;
    /// <summary>
    /// Holds the signature the current ResultStep was built from; OnDeactivate compares against it
    /// to decide whether the step must be recreated.
    /// </summary>
    private string _previousMethod;

    public ReferenceEventStep ResultStep { get; private set; }

    public IWizardPage[] WizardPages { get; set; }
    public IWizardHostService WizardHost { get; set; }

    public ObservableCollection<RuntimeMethodInformation> AllMethods
    {
      get { return (ObservableCollection<RuntimeMethodInformation>)GetValue(AllMethodsProperty); }
      set { this.SetValue(AllMethodsProperty, value); }
    }
    public static readonly DependencyProperty AllMethodsProperty =
      DependencyProperty.Register("AllMethods", typeof(ObservableCollection<RuntimeMethodInformation>),
      typeof(InstanceMethodSelectionPage), new UIPropertyMetadata(null));

    public ObservableCollection<InstanceStorageInfo> Instances
    {
      get { return (ObservableCollection<InstanceStorageInfo>)GetValue(InstancesProperty); }
      set { this.SetValue(InstancesProperty, value); }
    }
    public static readonly DependencyProperty InstancesProperty =
      DependencyProperty.Register("Instances", typeof(ObservableCollection<InstanceStorageInfo>),
      typeof(InstanceMethodSelectionPage), new UIPropertyMetadata(null));

    public int Index { get; set; }

    public InstanceMethodSelectionPage(ReferenceEvent refEvent) : base(refEvent)
    {
      _refEvent = refEvent;

      this.InitializeComponent();
    }

    protected override bool OnActivate()
    {
      // Instances are rediscovered on every activation, so the list reflects the current
      // ResultStep and event each time the page is shown.
      Instances = new ObservableCollection<InstanceStorageInfo>(Helpers.DiscoverInstances(ResultStep, _refEvent));

      Helpers.ResizeColumns(mappingsGridView, methodsListView, new[] { false, true });

      return base.OnActivate();
    }

    protected override bool OnDeactivate()
    {
      // Both selections must be present; otherwise false is returned without calling
      // base.OnDeactivate, and ResultStep keeps its previous value.
      InstanceStorageInfo instance = instancesComboBox.SelectedItem as InstanceStorageInfo;
      RuntimeMethodInformation method = methodsListView.SelectedItem as RuntimeMethodInformation;

      if (method != null && instance != null)
      {
        // The step is rebuilt only when the method signature or the instance's type changes. Going
        // back and forward with the same method keeps the existing ResultStep and any mappings made
        // on it, also when a different instance of the same type is chosen.
        if (_previousMethod != method.MethodSignature || ResultStep.InstanceType.TypeName != instance.RuntimeTypeInformation.TypeName)
        {
          _previousMethod = method.MethodSignature;

          // The step is created from the chosen instance's type.
          ResultStep = method.CreateStep(instance.RuntimeTypeInformation);
        }

        // InstanceCall links the step to the chosen stored instance by its StoreName.
        ResultStep.InstanceCall = instance.StoreName;

        return base.OnDeactivate();
      }
      return false;
    }

    protected override bool OnValidate()
    {
      InstanceStorageInfo instance = instancesComboBox.SelectedItem as InstanceStorageInfo;
      RuntimeMethodInformation method = methodsListView.SelectedItem as RuntimeMethodInformation;

      // Both checks run before returning, so a missing instance and a missing method are flagged
      // together; base.OnValidate runs only when both are present because of the && short-circuit.
      bool success = true;

      if (instance == null)
      {
        ShowK2Error(instancesComboBox, Properties.Resources.Error_InstanceNotSelected);
        success = false;
      }
      else
      {
        HideK2Error(instancesComboBox);
      }

      if (method == null)
      {
        ShowK2Error(methodsListView, Properties.Resources.Error_MethodNotSelected);
        success = false;
      }
      else
      {
        HideK2Error(methodsListView);
      }

      return success && base.OnValidate();
    }

    private void K2ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      InstanceStorageInfo instance = instancesComboBox.SelectedItem as InstanceStorageInfo;

      if (instance != null)
      {
        // A null type means no methods can be listed, so the error is shown on the method list and
        // AllMethods is cleared instead of reflecting.
        Type type = instance.RuntimeTypeInformation.CreateType();
        if (type == null)
        {
          ShowK2Error(methodsListView, Properties.Resources.MissingInstanceType);
          AllMethods = null;
          return;
        }

        HideK2Error(methodsListView);

        // Only public instance methods that pass the shared filter from StaticMethodSelectionPage
        // and are neither special-name (such as property accessors and operators) nor abstract are
        // offered, each wrapped through RuntimeMethodInformation.FromMethodBase.
        var methods =
          new ObservableCollection<RuntimeMethodInformation>(
            type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(x => StaticMethodSelectionPage.GeneralMethodFilter(x) && !x.IsSpecialName && !x.IsAbstract)
            .Select(y => RuntimeMethodInformation.FromMethodBase(y)));

        AllMethods = methods;
      }
      else
      {
        // Clearing the instance selection also empties the method list.
        AllMethods = null;
      }
    }

    private void methodsListView_LayoutUpdated(object sender, EventArgs e)
    {
    }

    protected override void OnAfterPageDisplayed()
    {
      base.OnAfterPageDisplayed();

    }

    private void methodsListView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Column widths are recomputed whenever the list resizes, with the same layout flags used in
      // OnActivate.
      Helpers.ResizeColumns(mappingsGridView, methodsListView,
        new[] { false, true });
    }

    public void OnWizardClosed()
    {
    }
  }
}
