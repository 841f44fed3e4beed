namespace SourceCode.Management.Controls
{
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Forms;

  using SourceCode.ComponentModel;

  /// <summary>
  /// Class used for representing a complex type from the metadata which is not a reference to some other type.
  /// </summary>
  internal class StyleProfileNode : ComplexTypeNode
  {
    #region Constructor

    /// <summary>
    /// Initializes a new instance of the StyleProfileNode class.
    /// </summary>
    /// <param name="type">underlying model item</param>
    public StyleProfileNode(ComplexType type)
      : base(type)
    {
    }

    #endregion

    #region AutoResolve override

    /// <summary>
    /// Implementation specific comparison result auto resolve.
    /// </summary>
    /// <param name="comparisonResult">underlying xml-model comparison result</param>
    internal override void AutoResolve(ComparisonResult comparisonResult)
    {
      // This specific result code resolves to the target side; only-in-source results take the
      // source; everything else falls back to the base rule.
      if (comparisonResult.Code == 202)
      {
        // Assume the published model is what we want
        UseTarget(comparisonResult.Target);
      }
      else if (comparisonResult.ComparisonStatus == ComparisonStatus.SourceOnly)
      {
        UseSource(comparisonResult.Source);
      }
      else
      {
        base.AutoResolve(comparisonResult);
      }
    }

    #endregion

    #region CheckVisibility override

    /// <summary>
    /// Class specific visibility decision.
    /// </summary>
    protected internal override void CheckVisibility()
    {
      // Do NOT show this anywhere if the Model has nothing under it!
      if (this.Model != null)
      {
        // A style profile is shown only when it has validation errors, so users see just the
        // profiles that need attention.
        if (this.ValidationResults != null && this.ValidationResults.ErrorCount > 0)
        {
          this.Visible = true;
        }
        else
        {
          this.Visible = false;
        }
      }
      else
      {
        // Without a model nothing can be validated, so the node stays hidden.
        this.Visible = false;
      }
    }

    #endregion

    #region ResolveProperties override

    /// <summary>
    /// Resolve node properties (using underlying type), catches non INamedItem underlying items.
    /// </summary>
    protected internal override void ResolveProperties()
    {
      // Base properties are resolved first so that the default node's type text can replace the
      // one the base set.
      base.ResolveProperties();

      // Assumes a model is present; a null model throws here.
      if (this.Equals(this.Model.DefaultNode))
      {
        // The default node's type text is the item type formatted into the default page pattern.
        this.Type = string.Format(Resources.PageTypeDefault, UIModelConstants.GetItemType(this.UnderlyingItem));
      }

    }

    #endregion
  }
}
