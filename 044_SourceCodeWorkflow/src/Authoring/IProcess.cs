using System;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;

namespace SourceCode.Workflow.Authoring
{
  /// <summary>
  /// Defines a K2 workflow
  /// </summary>
  public interface IProcess : IK2Object, INamedObject, ISupportName, ISupportDisplayName,
    IWizardConfigurable, IRequireReferences, IExecutableItemContainer, IDeployable,
    IProjectFileContent, IServiceProvider, IValidationContainer, IDeploymentContainer,
    IRepairValidationError, ICloneable, IUnloadableFileContent, ISubProjectContainer, IReferenceContainer

  {
    #region .: Properties :.

    /// <summary>
    /// Gets an <see cref="Activity"/> collection.
    /// </summary>
    ActivityCollection Activities
    {
      // Get-only, like the other collections here. Besides these members, a process exposes
      // GetService through IServiceProvider and Clone through ICloneable. ICloneable does not fix
      // whether Clone is deep or shallow.
      get;
    }

    /// <summary>
    /// Gets or sets the business owner.
    /// </summary>
    string BusinessOwner
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the <see cref="DataFieldCollection"/> of the Process.
    /// </summary>
    DataFieldCollection DataFields
    {
      get;
    }

    /// <summary>
	  /// Gets or sets the default language for the Process.
	  /// </summary>
    SupportedLanguages DefaultLanguage
    {
      // Typed as SupportedLanguages, so only that enumeration's values can be set.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the <see cref="ExceptionRule"/>.
    /// </summary>
    ExceptionRule Exception
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the ExpectedDuration for the Process.
    /// </summary>
    int ExpectedDuration
    {
      // No unit or range is declared for ExpectedDuration or Priority in this contract.
      get;
      set;
    }

    /// <summary>
    /// Gets the <see cref="LineCollection"/> of the Process.
    /// </summary>
    LineCollection Lines
    {
      // Get-only. Lines are added and removed through the collection.
      get;
    }

    /// <summary>
    /// Gets or sets the priority of the Process.
    /// </summary>
    int Priority
    {
      get;
      set;
    }

    /// <summary>
    /// Saves the Process to file
    /// </summary>
    /// <param name="fileName">the path of the file</param>
    void Save(string fileName);

    /// <summary>
    /// Gets the StartActivity of the Process.
    /// </summary>
    StartActivity StartActivity
    {
      // Get-only and typed as StartActivity. The start point cannot be replaced through this
      // interface.
      get;
    }

    /// <summary>
    /// Gets or sets the <see cref="ProcessFinishRule"/>.
    /// </summary>
    ProcessFinishRule FinishRule
    {
      // Finish and start rules have their own process-level types, separate from the activity rule
      // types.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the <see cref="ProcessStartRule"/>.
    /// </summary>
    ProcessStartRule StartRule
    {
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the technical owner.
    /// </summary>
    string TechnicalOwner
    {
      get;
      set;
    }

    /// <summary>
    /// Gets the <see cref="WorkingHours" />.
    /// </summary>
    WorkingHours WorkingHours
    {
      // Get-only. Process working hours are edited on the returned object.
      get;
    }

    /// <summary>
    /// Gets an <see cref="XmlFieldCollection"/> of the process.
    /// </summary>
    XmlFieldCollection XmlFields
    {
      get;
    }
    #endregion
  }
}
