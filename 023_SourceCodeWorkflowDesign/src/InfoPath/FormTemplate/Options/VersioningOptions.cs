/*
 * Exposes the solution version stored in the manifest and lets the form advance it. After an
 * increment, the new version is copied into the template file so both hold the same value.
 */
using System;
using System.ComponentModel;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataSource;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options
{
  public class VersioningOptions : DesignerObject
  {
    private ManifestFile _manifest;
    private TemplateFile _template;

    #region Constructors

    internal VersioningOptions(ManifestFile manifest, TemplateFile template, FormOptions parent)
    {
      SetParent(parent);

      _manifest = manifest;
      _template = template;
    }

    #endregion

    #region Public Properties

    public Version SolutionVersion
    {
      get { return _manifest.SolutionVersion; }
      // Setting the version directly updates only the manifest, not the template file.
      set { _manifest.SolutionVersion = value; }
    }
    
    [Browsable(false)]
    internal FormOptions Parent
    {
      get { return base.Parent as FormOptions; }
    }

    #endregion

    #region Public Methods

    internal void IncrementSolutionVersion()
    {
      // The manifest produces the new version first, and the template then receives that same
      // value.
      Version newVersion = _manifest.IncrementVersion();

      _template.SetSolutionVersion(newVersion);
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      _manifest = null;
      _template = null;

      base.Dispose(disposing);
    }
    
    #endregion
  }
}
