using System;
using System.Windows;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.WizardFramework
{

  /// <summary>
  /// This class defines a wizard that can be executed against a particular 
  /// list field type.
  /// </summary>
  public abstract class K2FieldPartWizard : Wizard, IK2FieldPartWizard
  {
     /// <summary>
     /// Initializes a new instance of the F:K2FieldPartWizard class.
     /// </summary>
     public K2FieldPartWizard()
     {
     }

     /// <summary>
     /// Prepares the wizard for running against a list field part on which it is applied.
     /// </summary>
     /// <param name="part">The K2FieldPart to apply the wizard to.</param>
     public virtual void InitializeFieldPart(K2FieldPart part)
     {
        // FieldPart stays null until this is called. A null part is stored as given.
        this.FieldPart = part;
     }

     /// <summary>
     /// Runs the IWizard configuration wizard.
     /// </summary>
     /// <param name="provider"></param>
     /// <param name="context">An object representing the context in which the wizard runs.</param>
     /// <param name="window">The WPF window over which the wizard will form a modal relationship.</param>
     public bool Run(IServiceProvider provider, object context, Window window) 
     {
        // With no provider, or no IWizardService from it, nothing is shown. The result then rests
        // on Cancelled alone. That is false unless a derived class set it, so Run returns true.
        if (provider != null)
        {
           IWizardService service = provider.GetService(typeof(IWizardService)) as IWizardService;
           if (service != null)
           {
              // Cancelled is read as soon as this returns, so the wizard must have set it by then.
              service.RunWizard(
                    window,
                    this,
                    new WizardInitializeArgs(context, false, 0),
                    provider, 
                    false,
                    null,
                    WizardHostDisplayStates.ControlBox);
           }
        }
        return !this.Cancelled;
     }
    
     /// <summary>
     /// Runs the IWizard configuration wizard.
     /// </summary>
     /// <param name="provider"></param>
     /// <param name="context">An object representing the context in which the wizard runs.</param>
     /// <param name="windowHandle">The win32 window handle for the WPF frame over which the wizard will form a modal relationship.</param>
     public bool Run(IServiceProvider provider, object context, IntPtr windowHandle) 
     {
        // Same rules as the Window overload. Only the owner is passed as a raw handle.
        if (provider != null)
        {
           IWizardService service = provider.GetService(typeof(IWizardService)) as IWizardService;
           if (service != null)
           {
              service.RunWizard(
                    windowHandle,
                    this,
                    new WizardInitializeArgs(context, false, 0),
                    provider, 
                    false,
                    null,
                    WizardHostDisplayStates.ControlBox);
           }
        }
        return !this.Cancelled;
     }

     /// <summary>
     /// Gets the field part that the wizard was initialized with.
     /// </summary>
     public K2FieldPart FieldPart
     {
        get;
        protected set;
     }

     /// <summary>
     /// Gets a value indicating whether the dialog was cancelled or completed successfully.
     /// </summary>
     public bool Cancelled
     {
        get;
        // Nothing in this class sets Cancelled. A derived wizard must set it on cancel, or Run
        // reports success.
        protected set;
     }
  }
}
