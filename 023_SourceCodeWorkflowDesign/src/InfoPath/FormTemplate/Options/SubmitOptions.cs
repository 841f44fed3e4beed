/*
 * Presents the form's submit configuration on top of the manifest. The submit type, single
 * destination adapter, submit rules and several flags all read from or write to the manifest. The
 * constructor caches the current single adapter and, when the format version supports rules, the
 * existing submit rule set. The two Configure methods switch the manifest between adapter-based
 * and rule-based submission, then refresh the data connections and the cached adapter.
 */
using System;
using System.ComponentModel;

using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Manifest;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Options
{
  public class SubmitOptions : DesignerObject
  {
    private ManifestFile _manifest;
    private FeatureNotSupportedException _rulesEx;

    private DataAdapter _singleDestination;
    private RuleSet _ruleSet;

    #region Constructors

    public SubmitOptions(ManifestFile manifest, FormOptions parent)
    {
      // Must come before the rule lookup below, which reaches the rule sets through Parent.Parent.
      SetParent(parent);

      _manifest = manifest;

      _singleDestination = _manifest.GetSingleSubmitAdapter(this);

      // A null result means rules are supported; otherwise the exception is kept and thrown from
      // Rules.
      _rulesEx = Utilities.IsFeatureSupported(_manifest.FormatVersion, Features.Rules);
      if (_rulesEx == null)
      {
        _ruleSet = _manifest.GetSubmitRuleSet(Parent.Parent.GetRuleSets());
      }
    }

    #endregion

    #region Public Properties

    public SubmitTypes Type
    {
      get { return _manifest.SubmitType; }
    }

    public DataAdapter SingleDestination
    {
      get { return _singleDestination; }
    }

    public RuleCollection Rules
    {
      get
      {
        if (_rulesEx != null)
        {
          throw _rulesEx;
        }

        // Created lazily on first access when the manifest had no submit rule set.
        if (_ruleSet == null)
        {
          _ruleSet = _manifest.AddSubmitRuleSet(Parent.Parent.RuleSets);
        }

        return _ruleSet.Rules;
      }
    }

    public bool DisableSubmitButton
    {
      get { return _manifest.DisableSubmitMenuItem; }
      set { _manifest.DisableSubmitMenuItem = value; }
    }

    public String SubmitButtonCaption
    {
      // Always empty, and assignments are ignored.
      get { return String.Empty; }
      set {/* Not used in Workflow */}
    }

    public bool ShowSubmitStatusDialog
    {
      get { return _manifest.ShowSubmitStatusDialog; }
      set { _manifest.ShowSubmitStatusDialog = value; }
    }

    public AfterSubmitOptions OnAfterSubmit
    {
      get { return _manifest.OnAfterSubmit; }
      set { _manifest.OnAfterSubmit = value; }
    }

    [Browsable(false)]
    internal FormOptions Parent
    {
      get { return base.Parent as FormOptions; }
    }

    #endregion

    #region Public Methods

    public void ConfigureSingleDestinationSubmit(DataAdapter adapter)
    {
      ValidateArgument(ValidateThat.IsNotNull, "adapter", adapter);

      // Passing the adapter that is already the single destination, matched by name, changes
      // nothing and skips validation.
      if (_singleDestination != null &&
          _singleDestination.Name.CompareTo(adapter.Name) == 0)
      {
        // Do nothing.
        return;
      }

      ValidateArgument("IsCorrectAdapter", "adapter", adapter);

      _manifest.ConfigureSubmit(adapter);

      // After the manifest changes, the data connections are refreshed. The cached destination is
      // then read back from the manifest rather than set to the argument.
      Parent.Parent.RefreshDataConnections();

      _singleDestination = _manifest.GetSingleSubmitAdapter(this);
    }

    public void ConfigureSubmitUsingRules()
    {
      // Requires a rule set with at least one rule, so Rules must have been read and filled first;
      // otherwise a plain Exception is thrown.
      ValidateArgument("HasRules", "Rules", _ruleSet);

      _manifest.ConfigureSubmit(_ruleSet);

      Parent.Parent.RefreshDataConnections();

      _singleDestination = _manifest.GetSingleSubmitAdapter(this);
    }

    #endregion

    #region Protected Methods

    protected override void ValidateArgument(string key, string name, object value)
    {
      if (key.CompareTo("IsCorrectAdapter") == 0)
      {
        if ((value as DataAdapter).Option != AdapterOptions.SubmitData)
        {
          throw new ArgumentException("Only a submit adapter is allowed.", name);
        }
      }
      else if (key.CompareTo("HasRules") == 0)
      {
        if (value == null ||
            (value as RuleSet).Rules.Count < 1)
        {
          throw new Exception("No rules have been specified.");
        }
      }

      base.ValidateArgument(key, name, value);
    }

    protected override void Dispose(bool disposing)
    {
      _manifest = null;
      _rulesEx = null;
      _singleDestination = null;
      _ruleSet = null;

      base.Dispose(disposing);
    }

    #endregion
  }
}
