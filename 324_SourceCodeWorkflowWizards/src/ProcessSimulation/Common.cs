/*
 * Shared helpers for the process simulation wizard pages. InitializeResources builds a resource
 * manager over one fixed resource base name and applies it to a given page. Four ShowMessage
 * overloads open a modal message box whose owner is either a WPF window or a native window handle.
 * The two-argument overloads supply a lone OK button and forward to the three-argument ones, which
 * pass a fixed caption to the wizard host's modal window and return whichever button it reports.
 */
using System;
using WizFramework = SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.Wizards.ProcessSimulation
{
  public static class Common
  {
    /// <summary>
    /// Base name of the compiled resource set; LocalizationResourcesBaseName exposes only this
    /// value, so every page initialized through this class reads the same resources.
    /// </summary>
    private const string _localizationResourcesBaseName = "SourceCode.Workflow.Wizards.ProcessSimulation.Resources.Resource";

    public static string LocalizationResourcesBaseName
    {
      get { return _localizationResourcesBaseName; }
    }

    /// <summary>
    /// A new ResManager is created on each call, so no manager instance is shared between pages.
    /// </summary>
    public static void InitializeResources(WizFramework.WizardPage page)
    {
      //We will initialize the resource initialization in the WizfardPage code behind. This avoids having to type on each page.
      WizFramework.Localization.ResManager localizationManager = new WizFramework.Localization.ResManager(LocalizationResourcesBaseName);
      localizationManager.InitializeResources(page);
    }

    /// <summary>
    /// Used by callers that hold a WPF Window; the result is always the button the user chose,
    /// which here can only be OK.
    /// </summary>
    public static SourceCode.Framework.ModalWindowButtonTypes ShowMessage(System.Windows.Window parent, string message)
    {
      return ShowMessage(parent, message, new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
    }

    public static SourceCode.Framework.ModalWindowButtonTypes ShowMessage(System.Windows.Window parent, string message, SourceCode.Framework.ModalWindowButtonTypes[] buttons)
    {
      return VisualDesigners.WizardHost.ModalWindow.ShowMessage(parent, "K2.net", message, buttons);
    }

    /// <summary>
    /// Handle-based variant for callers without a WPF Window, such as a page reporting through the
    /// wizard host's window handle.
    /// </summary>
    public static SourceCode.Framework.ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, string message)
    {
      return ShowMessage(parentWindowHandle, message, new SourceCode.Framework.ModalWindowButtonTypes[] { SourceCode.Framework.ModalWindowButtonTypes.OK });
    }

    public static SourceCode.Framework.ModalWindowButtonTypes ShowMessage(IntPtr parentWindowHandle, string message, SourceCode.Framework.ModalWindowButtonTypes[] buttons)
    {
      return VisualDesigners.WizardHost.ModalWindow.ShowMessage(parentWindowHandle, "K2.net", message, buttons);
    }
  }
}
