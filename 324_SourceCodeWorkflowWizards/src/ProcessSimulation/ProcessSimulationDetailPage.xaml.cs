/*
 * Code-behind for the process simulation detail page. On initialization it enables the page and
 * applies the shared localized resources. Any failure is shown in a message box owned by the
 * wizard host's window instead of being allowed to propagate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using WizFramework = SourceCode.Workflow.WizardFramework;
using Authoring = SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Wizards.ProcessSimulation
{
  /// <summary>
  /// Interaction logic for ProcessSimulationDetailPage.xaml
  /// </summary>
  public partial class ProcessSimulationDetailPage : WizFramework.WizardPage
  {
    public ProcessSimulationDetailPage()
    {
      // Required to initialize variables
      InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
      try
      {
        base.OnInitialized(e);
        this.Enabled = true;

        Common.InitializeResources(this);
      }
      catch (Exception ex)
      {
        // The exception is only displayed, not rethrown, so the page still finishes initializing
        // when resource setup fails.
        Common.ShowMessage(base.Wizard.Host.WindowHandle, ex.Message);
      }
    }

    /// <summary>
    /// Returns true unconditionally, so the page never blocks its own activation.
    /// </summary>
    protected override bool OnActivate()
    {
      return true;
    }

    protected override bool OnValidate()
    {
      return base.OnValidate();
    }
  }
}
