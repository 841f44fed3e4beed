/*
 * Exposes the form's trust level and automatic trust setting by reading and writing them straight
 * through to the manifest, keeping no state beyond that reference. The parent FormOptions is set
 * before the manifest is stored, and Dispose drops the manifest reference.
 */
using System.ComponentModel;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options
{
  public class SecurityTrustOptions : DesignerObject
  {
    private ManifestFile _manifest;

    #region Constructors

    internal SecurityTrustOptions(ManifestFile manifest, FormOptions parent)
    {
      SetParent(parent);

      _manifest = manifest;
    }

    #endregion

    #region Public Properties

    public TrustLevels TrustLevel
    {
      get { return _manifest.TrustLevel; }
      set { _manifest.TrustLevel = value; }
    }

    public bool AutoTrustSetting
    {
      get { return _manifest.AutoTrustSetting; }
      set { _manifest.AutoTrustSetting = value; }
    }

    [Browsable(false)]
    internal FormOptions Parent
    {
      get { return base.Parent as FormOptions; }
    }

    #endregion

    #region Protected Methods

    protected override void Dispose(bool disposing)
    {
      _manifest = null;

      base.Dispose(disposing);
    }
    
    #endregion
  }
}
