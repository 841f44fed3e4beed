using System.Linq;
using SourceCode.Configuration;
using DesignAuthoring = SourceCode.Workflow.Design.SimpleRules;

namespace SourceCode.Workflow.Wizards.SimpleRules
{
  /// <summary>
  /// The wizard used to edit the SimpleLineRule rule. All this wizard does is open
  /// the simple rules editor and set the rule (which in the end is set on the line rule).
  /// </summary>
  [ConfigurationName("E050F697-C765-4b55-A7BA-E9E0F05CBF32")]
  public class SimpleLineRulePropertyWizard 
    : SourceCode.Workflow.WizardFramework.PropertyWizard
  {
    private DesignAuthoring.SimpleLineRule _lineRule;
    private SimpleRulesEditorPage _rulesPage;

  #region Constructors

    public SimpleLineRulePropertyWizard()
    {
      this.Definition = new DesignAuthoring.SimpleLineRulePropertyWizardDefinition();
    }

  #endregion

  #region Overrides

    public override void Initialize(SourceCode.Framework.WizardInitializeArgs e)
    {
      base.Initialize(e);

      //Check that the parent is a Line
      if (e.Parent is SourceCode.Workflow.Authoring.Line)
      {
        SourceCode.Workflow.Authoring.Line line = e.Parent as SourceCode.Workflow.Authoring.Line;

        //If the Line doesn't have a rule, create a new simpleRule
        //else use the Line's rule
        if (line.LineRule == null)
        {
          // The new rule is attached to the line here in Initialize, not in OnFinish.
          line.LineRule = new SourceCode.Workflow.Design.SimpleRules.SimpleLineRule();
          _lineRule = line.LineRule as DesignAuthoring.SimpleLineRule;
        }
        else if (line.LineRule is DesignAuthoring.SimpleLineRule)
        {
          this._lineRule = line.LineRule as DesignAuthoring.SimpleLineRule;
        }
      }
      
      // _lineRule stays null when the parent is not a Line or its rule is of another type; then no
      // page is added and OnFinish changes nothing.
      if(_lineRule != null)
      {
        SourceCode.Workflow.Authoring.Line line = e.Parent as SourceCode.Workflow.Authoring.Line;
        // line.LineRule is the same object as _lineRule at this point; the page gets both the
        // whole rule and its inner Rule.
        _rulesPage = new SimpleRulesEditorPage(line.LineRule, _lineRule.Rule);
        _rulesPage.TitleBarContent = Resources.LineRuleEditorPageTitleBar;
        _rulesPage.InfoBarContent = Resources.LineRuleEditorPageInfoBar;
        _rulesPage.PageHelpIndex = "52000"; //HelpIndex

        this.Pages.Add(_rulesPage);
      }

    }

    public override void Execute(SourceCode.Framework.IWizardHostService host)
    {
      base.Execute(host);
    }

    protected override bool OnFinish(SourceCode.Framework.IWizardHostService host)
    {
      //set the _lineRule's rule to the rule from the editor
      if (_rulesPage != null)
      {
        // _rulesPage is only created when _lineRule is set, so _lineRule is non-null here.
        _lineRule.Rule = _rulesPage.GetRule();
      }


      return base.OnFinish(host);
    }

  #endregion

  }
} //namespace SourceCode.Workflow.Wizards.SimpleRules
