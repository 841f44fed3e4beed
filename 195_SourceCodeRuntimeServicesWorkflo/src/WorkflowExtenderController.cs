/*
 * Exports through MEF a controller that collects every IPoExtender published under the workflow
 * contract name. It passes these to the persistable-object controller base as lazy imports that
 * carry their type-handling metadata. WorkflowExtenderExportAttribute supplies that same contract
 * name, so classes marked with it are picked up here.
 */
using System;
using System.Collections.Generic;
using SourceCode.Runtime.Services.PersistableObjects;
using System.ComponentModel.Composition;
using SourceCode.Data;
using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.Workflow
{
  [Export(typeof(WorkflowExtenderController))]
  sealed class WorkflowExtenderController : PoExtenderControllerBase
  {
    #region MEF Imports

    /// <summary>
    /// This contract string must match the one the export attribute below passes to its base, or no
    /// extenders are imported.
    /// </summary>
    [ImportMany("SourceCode.Runtime.Workflow", typeof(IPoExtender))]
    IEnumerable<Lazy<IPoExtender, IHandlesPoTypeMetadata>> _extenderImports;

    protected override IEnumerable<Lazy<IPoExtender, IHandlesPoTypeMetadata>> ExtenderImports
    {
      get { return _extenderImports; }
    }

    protected override void DefaultShred(PoShredInformation info)
    {
      base.DefaultShred(info);
    }

    #endregion

  }

  #region Workflow Export Attribute
  /// <summary>
  /// Used as an attribute to decorate extender classes for the WorkflowExtenderController
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
  public sealed class WorkflowExtenderExportAttribute : PoExtenderExportAttribute
  {
    public WorkflowExtenderExportAttribute()
      : base("SourceCode.Runtime.Workflow")
    {
    }
  }
  #endregion
}
