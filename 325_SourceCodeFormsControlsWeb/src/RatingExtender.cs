/*
 * Declares the rating extender's settings that go to the client. Each property reads and writes
 * its value through GetPropertyValue and SetPropertyValue under a key equal to its own name, and
 * the getter's fallback matches its DefaultValue attribute. ExtenderControlProperty marks a
 * property to be sent to the client, and ClientPropertyName names the field it fills on the
 * RatingBehavior object. Renaming either the key or the client name needs the same change in the
 * script. The class attributes name the client type and the embedded script file that defines it.
 */
namespace SourceCode.Forms.Controls.Web
{
  using SourceCode.Forms.Controls.Web.Shared;
  using TargetControlTypeAttribute = SourceCode.Forms.Controls.Web.Shared.TargetControlTypeAttribute;
  using System.ComponentModel;
  using System.Web.UI;

  /// <summary>
  /// Sends the rating control's stars and state to RatingBehavior, the script the rating control registers.
  /// </summary>
  [ClientScriptResource("SourceCode.Forms.Controls.Web.RatingBehavior", "SourceCode.Forms.Controls.Web.Rating.JS.RatingBehavior.js")]
  [TargetControlType(typeof(Control))]
  public class RatingExtender : ExtenderControlBase
  {
    /// <summary>
    /// The number of stars.
    /// </summary>
    [DefaultValue(5)]
    [ExtenderControlProperty]
    [ClientPropertyName("_maxRating")]
    public int MaxRating
    {
      // Both accessors must pass the same key string. With a typo, the setter would store under
      // one key and the getter would keep returning the fallback 5.
      get
      {
        return GetPropertyValue("MaxRating", 5);
      }
      set
      {
        SetPropertyValue("MaxRating", value);
      }
    }

    /// <summary>
    /// The setter stores any int without checking it against MaxRating, so a Rating of 7 with
    /// MaxRating 5 reaches the client unchanged.
    /// </summary>
    [DefaultValue(0)]
    [ExtenderControlProperty]
    [ClientPropertyName("_rating")]
    public int Rating
    {
      get
      {
        return GetPropertyValue("Rating", 0);
      }
      set
      {
        SetPropertyValue("Rating", value);
      }
    }

    /// <summary>
    /// The rating direction as its integer enum value.
    /// </summary>
    [DefaultValue(0)]
    [ExtenderControlProperty]
    [ClientPropertyName("_ratingDirection")]
    public int RatingDirection
    {
      // The value is stored as a plain int, so callers cast the enum when setting it, and its
      // numeric values must match those the script expects.
      get
      {
        return GetPropertyValue("RatingDirection", 0);
      }
      set
      {
        SetPropertyValue("RatingDirection", value);
      }
    }

    /// <summary>
    /// The CSS class strings fall back to an empty string rather than null, so an unset class
    /// reaches the client as an empty string.
    /// </summary>
    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_starCssClass")]
    public string StarCssClass
    {
      get
      {
        return GetPropertyValue("StarCssClass", "");
      }
      set
      {
        SetPropertyValue("StarCssClass", value);
      }
    }

    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_emptyStarCssClass")]
    public string EmptyStarCssClass
    {
      get
      {
        return GetPropertyValue("EmptyStarCssClass", "");
      }
      set
      {
        SetPropertyValue("EmptyStarCssClass", value);
      }
    }

    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_filledStarCssClass")]
    public string FilledStarCssClass
    {
      get
      {
        return GetPropertyValue("FilledStarCssClass", "");
      }
      set
      {
        SetPropertyValue("FilledStarCssClass", value);
      }
    }

    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_waitingStarCssClass")]
    public string WaitingStarCssClass
    {
      get
      {
        return GetPropertyValue("WaitingStarCssClass", "");
      }
      set
      {
        SetPropertyValue("WaitingStarCssClass", value);
      }
    }

    [DefaultValue("")]
    [ExtenderControlProperty]
    [ClientPropertyName("_hoveredStarCssClass")]
    public string HoveredStarCssClass
    {
      get
      {
        return GetPropertyValue("HoveredStarCssClass", "");
      }
      set
      {
        SetPropertyValue("HoveredStarCssClass", value);
      }
    }

    /// <summary>
    /// Own and parent states are sent as separate fields, as the other extenders do.
    /// </summary>
    [DefaultValue(true)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isVisible")]
    public bool IsVisible
    {
      get
      {
        return GetPropertyValue("IsVisible", true);
      }
      set
      {
        SetPropertyValue("IsVisible", value);
      }
    }

    [DefaultValue(true)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isParentVisible")]
    public bool IsParentVisible
    {
      get
      {
        return GetPropertyValue("IsParentVisible", true);
      }
      set
      {
        SetPropertyValue("IsParentVisible", value);
      }
    }

    /// <summary>
    /// The own and parent flags are separate stored values, and setting one never changes another
    /// here.
    /// </summary>
    [DefaultValue(true)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isEnabled")]
    public bool IsEnabled
    {
      get
      {
        return GetPropertyValue("IsEnabled", true);
      }
      set
      {
        SetPropertyValue("IsEnabled", value);
      }
    }

    [DefaultValue(true)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isParentEnabled")]
    public bool IsParentEnabled
    {
      get
      {
        return GetPropertyValue("IsParentEnabled", true);
      }
      set
      {
        SetPropertyValue("IsParentEnabled", value);
      }
    }

    [DefaultValue(false)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isReadOnly")]
    public bool IsReadOnly
    {
      get
      {
        return GetPropertyValue("IsReadOnly", false);
      }
      set
      {
        SetPropertyValue("IsReadOnly", value);
      }
    }

    [DefaultValue(false)]
    [ExtenderControlProperty]
    [ClientPropertyName("_isParentReadOnly")]
    public bool IsParentReadOnly
    {
      get
      {
        return GetPropertyValue("IsParentReadOnly", false);
      }
      set
      {
        SetPropertyValue("IsParentReadOnly", value);
      }
    }

    /// <summary>
    /// The (short) casts keep both the attribute value and the fallback of type short.
    /// DefaultValue(0) would box an int, and a boxed int 0 does not equal a boxed short 0, so the
    /// property would never count as being at its default.
    /// </summary>
    [DefaultValue((short)0)]
    [ExtenderControlProperty]
    [ClientPropertyName("_tabIndex")]
    public short TabIndex
    {
      get
      {
        return GetPropertyValue("TabIndex", (short)0);
      }
      set
      {
        SetPropertyValue("TabIndex", value);
      }
    }
  }
}
