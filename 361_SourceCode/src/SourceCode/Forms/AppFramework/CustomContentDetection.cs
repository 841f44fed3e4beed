using System.Text.RegularExpressions;

namespace SourceCode.Forms.AppFramework
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Authoring.Eventing;

  /// <summary>
  /// Checks a view for custom script and other injected content.
  /// </summary>
  public class CustomContentDetection
  {
    /// <summary>
    /// Only one instance exists; the constructor is private and callers use Instance.
    /// </summary>
    private static readonly CustomContentDetection instance = new CustomContentDetection();
    private static Regex _scriptRegexChecker;
    private static Regex _styleRegexChecker;

    static CustomContentDetection()
    {
      // Both patterns also match the HTML-encoded "&lt;" form, so escaped tags are flagged as
      // well.
      _scriptRegexChecker = new Regex("(<|&lt;)script", RegexOptions.Compiled);
      _styleRegexChecker = new Regex("(<|&lt;)style", RegexOptions.Compiled);
    }

    private CustomContentDetection()
    {
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static CustomContentDetection Instance => instance;

    /// <summary>
    /// Has custom content.
    /// </summary>
    /// <param name="view">The view.</param>
    public bool HasCustomContent(View view)
    {
      var hasCustomContent = false;

      // The checks stop at the first one that finds content, so the expression preview is only
      // generated when the earlier checks find nothing.
      if (ControlPropertyContainingInjectedContentDetection(view) ||
          ViewParameterHasCustomCode(view.Parameters) ||
          ExpressionHasCustomCode(view.Expressions) ||
          RulesHaveCustomCode(view))
      {
        hasCustomContent = true;
      }

      return hasCustomContent;
    }


    /// <summary>
    /// Returns booleon of the view custom theme if any controls or rules have injected content
    /// </summary>
    /// <param name="form">The form.</param>
    public bool HasCustomContent(Form form)
    {
      var hasCustomContent = false;

      // A theme outside the built-in list is enough to mark the form, before any control or rule
      // is examined.
      if (CustomThemeDetection(form) ||
          ControlPropertyContainingInjectedContentDetection(form) ||
          FormParameterHasCustomCode(form.Parameters) ||
          ExpressionHasCustomCode(form.Expressions) ||
          RulesHaveCustomCode(form))
      {
        hasCustomContent = true;
      }

      return hasCustomContent;
    }

    /// <summary>
    /// Determines if this contol, which gets inserted into view property has injected content
    /// </summary>
    public bool ControlPropertyContainingInjectedContentDetection(View view)
    {
      var controls = view.Controls;
      var hasInjectedContent = false;

      foreach (Control control in controls)
      {
        if (ControlIsLiteral(control))
        {
          if (ControlTextHasCustomContent(control))
          {
            return true;
          }
        }
      }

      return hasInjectedContent;
    }

    /// <summary>
    /// Determines if if this Control is a Control Item at the Form level that can contain Injected Content
    /// </summary>
    public bool ControlPropertyContainingInjectedContentDetection(Form form)
    {
      var controls = form.Controls;
      var hasInjectedContent = false;

      foreach (Control control in controls)
      {
        if (ControlIsLiteral(control))
        {
          //Now check text
          if (ControlTextHasCustomContent(control))
          {
            return true;
          }
        }
      }

      return hasInjectedContent;
    }

    /// <summary>
    /// Determines if the property: "LiteralVal" == TRUE
    /// </summary>
    public bool ControlIsLiteral(Control control)
    {
      var isLiteral = false;

      // Only Label and DataLabel controls can render literal text, so other control types are
      // never inspected.
      if (control.Type.Equals("DataLabel", StringComparison.InvariantCultureIgnoreCase)
          || control.Type.Equals("Label", StringComparison.InvariantCultureIgnoreCase))
      {
        if (control.Properties.Contains("LiteralVal"))
        {
          // Convert.ToBoolean throws on a value that is not a recognised boolean string.
          isLiteral = Convert.ToBoolean(control.Properties.Get("LiteralVal").Value);
        }
      }

      return isLiteral;
    }

    /// <summary>
    /// Determines if the property: "Text" contains injected JS or CSS.
    /// Check by passing the string to the method, HasInjectedScriptOrStyle
    /// </summary>
    public bool ControlTextHasCustomContent(Control control)
    {
      var textProperty = false;

      if (control.Properties.Contains("Text"))
      {
        Property ctrlText = control.Properties.Get("Text");
        textProperty = HasInjectedScriptOrStyle(Convert.ToString(ctrlText.Value));
      }

      return textProperty;
    }

    /// <summary>
    /// Quick check to see if the disk based theme names match. If not then it is custom!
    /// </summary>
    /// <param name="form"></param>
    private bool CustomThemeDetection(Form form)
    {
      var customTheme = false;

      // The match is exact and case-sensitive, and a null theme is not in the list, so it counts
      // as custom.
      if (!new[]{ "Blue Void", "Burgundy", "Granite", "Grey Void", "Leaf", "Lithium", "Platinum", "SharePoint 2010", "SharePoint 2013", "Sky", "Sun", "Twilight" }.Contains(form.Theme))
        {
          customTheme = true;
        }
      return customTheme;
    }

    /// <summary>
    /// Checks the field for Script and Style tags that may contain
    /// malicious JavaScript or a Style declaration that can negitivly impact
    /// the user as they interact.
    /// </summary>
    /// <param name="SearchString">The Search String that will be checked that will return true if found</param>
    /// <returns>true/false</returns>
    public bool HasInjectedScriptOrStyle(string SearchString)
    {
      if (SearchString == null)
      {
        return false;
      }

      var hasInjectedContent = false;

      // The patterns have no IgnoreCase option, so the input is lower-cased first; "<SCRIPT" and
      // "&LT;style" are caught this way.
      SearchString = SearchString.ToLower();
      if (_scriptRegexChecker.IsMatch(SearchString) ||
          _styleRegexChecker.IsMatch(SearchString))
      {
          return true;
      }

      return hasInjectedContent;
    }

    /// <summary>
    /// Determines if state contribers may have injected content.
    /// </summary>
    public bool RulesHaveCustomCode(IStateContainer stateContainer)
    {
      // Walks every handler breadth-first through a queue, so handlers nested in conditional
      // actions are scanned without recursion.
      foreach (State state in stateContainer.States)
      {
        foreach (Event evt in state.Events)
        {
          var evHandlers = new Queue<Handler>();

          foreach (Handler handler in evt.Handlers)
          {
            evHandlers.Enqueue(handler);
          }

          while (evHandlers.Count > 0)
          {
            var handler = evHandlers.Dequeue();

            foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
            {
              if (action.Parameters.Count > 0)
              {
                foreach (Mapping mapp in action.Parameters)
                {
                  if (HasInjectedScriptOrStyle(mapp.SourceValue))
                  {
                    return true;
                  }
                }
              }

              if (action.Results.Count > 0)
              {
                foreach (Mapping mapp in action.Results)
                {
                  if (HasInjectedScriptOrStyle(mapp.SourceValue))
                  {
                    return true;
                  }
                }
              }

              // Only conditional actions contribute nested handlers; their handlers join the same
              // queue and are checked by the same loop.
              if (action.ActionType == ActionType.Conditional && action.Handlers != null)
              {
                foreach (Handler condition in action.Handlers)
                {
                  evHandlers.Enqueue(condition);
                }
              }
            }
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Expressions have customCode for view
    /// </summary>
    /// <param name="expressionCollection">The expression collection.</param>
    public bool ExpressionHasCustomCode(ControlExpressionCollection expressionCollection)
    {
      var hasInjectedContent = false;

      if (expressionCollection.Count > 0)
      {
        foreach (ControlExpression ctrlExpression in expressionCollection)
        {
          // The expression is checked in the form its preview generates, not as stored, so markup
          // produced by the preview is also detected.
          var JSExpression = ConnectionClass.GetExpressionHelper().GeneratePreview(ctrlExpression.Expression);

          if (HasInjectedScriptOrStyle(JSExpression))
          {
            return true;
          }
        }
      }

      return hasInjectedContent;
    }

    /// <summary>
    /// Querys the params for a view to see if there is injected content.
    /// </summary>
    public bool ViewParameterHasCustomCode(ViewParameterCollection parameterCollection)
    {
      var hasParameters = false;

      if (parameterCollection.Count > 0)
      {
        foreach (ViewParameter viewParameter in parameterCollection)
        {
          // Only text parameters are scanned; defaults of other data types cannot hold markup.
          if(viewParameter.DataType != ParameterDataType.Text)
          {
            continue;
          }

          if (HasInjectedScriptOrStyle(viewParameter.DefaultValue))
          {
            return true;
          }
        }
      }

      return hasParameters;
    }

    /// <summary>
    /// Querys the params for a form to see if there is injected content.
    /// </summary>
    public bool FormParameterHasCustomCode(FormParameterCollection parameterCollection)
    {
      var hasParameters = false;

      if (parameterCollection.Count > 0)
      {
        foreach (FormParameter formParameter in parameterCollection)
        {
          if (formParameter.DataType != ParameterDataType.Text)
          {
            continue;
          }

          if (HasInjectedScriptOrStyle(formParameter.DefaultValue))
          {
            return true;
          }
        }
      }

      return hasParameters;
    }
  }
}
