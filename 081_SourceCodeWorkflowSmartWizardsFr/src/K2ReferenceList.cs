/*
 * Combo box of K2 references that also carries service type names.
 */
using System;

namespace SourceCode.Workflow.SmartWizards.Framework
{
  public class K2ReferenceList : SourceCode.Workflow.WizardFramework.Controls.K2ReferencesComboBox
  {
    private bool _isEnabled = true;

    public K2ReferenceList() : base()
    {
    }

    public String ServiceType
    {
      get;
      set;
    }

    public String ServiceObjectType
    {
      get;
      set;
    }

    /// <summary>
    /// Hides the inherited IsEnabled. Reads return the stored flag, and writes also update the base
    /// control.
    /// </summary>
    new public Boolean IsEnabled
    {
      get
      {
        return _isEnabled;
      }
      set
      {
        _isEnabled = value;
        base.IsEnabled = value;
      }
    }
  }
}
