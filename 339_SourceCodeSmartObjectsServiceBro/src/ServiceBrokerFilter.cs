using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.ServiceBroker
{
  /// <summary>
  /// The class that creates a usable filter collection for the ServiceSDK
  /// </summary>
  public class ServiceBrokerFilter : SourceCode.SmartObjects.Services.Service.Filters.FilterBase
  {
    #region Fields

    /// <summary>
    /// The parameters passed to the command object
    /// </summary>
    private DacParameterCollection _parameters;

    /// <summary>
    /// The ordinal number of the paramter added
    /// </summary>
    private Int32 _pos;

    /// <summary>
    /// THe string value to denote the parameter
    /// </summary>
    private const string filterParam = "@filterParamValue";

    #endregion Fields

    #region Properties

    /// <summary>
    /// The parameters passed to the ADO command at time of execute.
    /// </summary>
    internal DacParameterCollection Parameters
    {
      get { return _parameters; }
    }

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Default construcotr for the service broker filters.
    /// </summary>
    public ServiceBrokerFilter()
    {
    }

    /// <summary>
    /// Override the management filter expression formats
    /// </summary>
    /// <param name="filter">The filter in the form of a filterbase</param>
    public ServiceBrokerFilter(SourceCode.SmartObjects.Services.Service.Filters.FilterExp filter)
      : base(filter)
    {
    }

    /// <summary>
    /// Override the management filter expression formats
    /// </summary>
    /// <param name="whereclause">The where clause to be converted to xml</param>
    public ServiceBrokerFilter(string whereclause)
      : base(whereclause)
    {
      // Only this constructor sets the SQL formats; the parameterless and FilterExp constructors
      // keep whatever the base class sets. Each {0} and {1} is filled with the rendered property
      // and value, so EqualFormat gives, for example, [Name] = @filterParamValue1.
      FilterFormat = "{0}";
      EqualFormat = "{0} = {1}";
      ContainsFormat = "{0} like N'%' + {1} + '%'";
      GreaterThanFormat = "{0} > {1}";
      LessThanFormat = "{0} < {1}";
      OrFormat = "({0} or {1})";
      OrFilterCollectionFilterFormat = "{0}";
      OrFilterCollectionPrefix = "(";
      OrFilterCollectionSuffix = ")";
      OrFilterCollectionOperator = " or ";
      NotFormat = "(NOT ({0}))";
      AndFormat = "({0} and {1})";
      AndFilterCollectionFilterFormat = "{0}";
      AndFilterCollectionPrefix = "(";
      AndFilterCollectionSuffix = ")";
      AndFilterCollectionOperator = " and ";
      StartsWithFormat = "{0} like {1} + '%'";
      PropertyFormat = "{0}";
      PropertyFormatProvider = new SqlProperty();
      ValueFormat = "{0}";
      IsNullFormat = "{0} IS NULL";
      EndsWithFormat = "{0} like N'%' + {1}";
      TextFormat = "N'{0}'";
      MemoFormat = "N'{0}'";
      NumberFormat = "{0}";
      DecimalFormat = "{0}";
      AutonumberFormat = "{0}";
      YesNoFormat = "{0}";
      YesNoFormatProvider = new SqlBoolean();
      DateTimeFormat = "'{0}'";
      DateTimeFormatProvider = new SqlDate();
      DateFormat = "'{0}'";
      DateFormatProvider = new SqlDatePart();
      TimeFormat = "'{0}'";
      TimeFormatProvider = new SqlTimePart();
      ImageFormat = "'{0}'";
      FileFormat = "'{0}'";
      HyperLinkFormat = "{0}";
      MultiValueFormat = "'{0}'";
      AutoGuidFormat = "'{0}'";
      GuidFormat = "'{0}'";
    }

    /// <summary>
    /// Override the management filter expression formats
    /// </summary>
    /// <param name="whereclause">The where clause to be converted to xml</param>
    /// <param name="propertyFormatProvider">The format provider</param>
    public ServiceBrokerFilter(string whereclause, IFormatProvider propertyFormatProvider)
      : this(whereclause)
    {
      // pass propertyFormatProvider to avoid overwrite in contructor
      PropertyFormatProvider = propertyFormatProvider;
    }

    #endregion Constructpors

    #region Methods

    /// <summary>
    /// Processes the value expression and replaces the value with a where parameter
    /// </summary>
    /// <param name="value">A valuexp in the format strucutre</param>
    /// <returns>The string to replace into the where clause</returns>
    public override string visit(SourceCode.SmartObjects.Services.Service.Filters.ValueExp value)
    {
      // Incremented before the name is built, so the first value of an instance becomes
      // @filterParamValue1 and the next @filterParamValue2. The counter and the collection live as
      // long as the instance, so names stay unique within it, and a second pass over the filter
      // keeps counting and adding.
      _pos++;
      // Setup the parameter array for the request
      if (_parameters == null)
      {
        // Created lazily, so Parameters stays null until the first value has been visited. A
        // filter with no values therefore hands back null rather than an empty collection.
        _parameters = new DacParameterCollection();
      }
      string parameter = filterParam + _pos;

      switch (value.SoType)
      {
        // Image, file and link values go through their own converters. The comparison visits below
        // swap ImageFormat, FileFormat and HyperLinkFormat to match patterns around this call.
        case SoType.Image:
          _parameters.AddWithValue(parameter, Image(value));
          break;

        case SoType.File:
          _parameters.AddWithValue(parameter, File(value));
          break;

        case SoType.HyperLink:
          _parameters.AddWithValue(parameter, HyperLink(value));
          break;

        case SoType.YesNo:
          // The text is lowered first, so "Yes", "TRUE" and "1" all become true. Any other text,
          // including an empty string, falls through to false. Value is replaced by a bool before
          // Default converts it.
          switch (value.Value.ToString().ToLower())
          {
            case "0":
              value.Value = false;
              break;

            case "1":
              value.Value = true;
              break;

            case "no":
              value.Value = false;
              break;

            case "yes":
              value.Value = true;
              break;

            case "false":
              value.Value = false;
              break;

            case "true":
              value.Value = true;
              break;

            default:
              value.Value = false;
              break;
          }

          _parameters.AddWithValue(parameter, Default(value));
          break;

        case SoType.Autonumber:
        case SoType.Guid:
        case SoType.Number:
        case SoType.Memo:
        case SoType.MultiValue:
        case SoType.Text:
        case SoType.Decimal:
        case SoType.Date:
        case SoType.Time:
        case SoType.DateTime:
        default:
          _parameters.AddWithValue(parameter, Default(value));
          break;
      }
      // Only the parameter name goes into the SQL text. The converted value travels in the
      // collection under the same name.
      return parameter;
    }

    /// <summary>
    /// Processes the property expression and replaces the value with a the name in a column format
    /// </summary>
    /// <param name="property">A propertyexp in the format strucutre</param>
    /// <returns>The string to replace into the where clause</returns>
    public override string visit(SourceCode.SmartObjects.Services.Service.Filters.PropertyExp property)
    {
      // A name made only of bracket-quoted parts is taken as quoted and left as it is, for example
      // [t].[Name]. A bare Name becomes [Name].
      string result = base.visit(property);
      if (Regex.IsMatch(result, @"^\[(?:[^\]]|\]\])*\](?:\.\[(?:[^\]]|\]\])*\])*$"))
        return result;
      else
        return string.Format("[{0}]", result.Replace("]", "]]"));
    }

    /// <summary>
    /// Processes the Equal expression and replaces the value with a case formatted based on the type of values
    /// </summary>
    /// <param name="equalsTo">A Equal in the format strucutre</param>
    /// <returns>The string to replace into the where clause</returns>
    public override string visit(SourceCode.SmartObjects.Services.Service.Filters.Equals equalsTo)
    {
      string tempFileFormat = FileFormat;
      string tempImageFormat = ImageFormat;
      string tempHyperLinkFormat = HyperLinkFormat;
      string tempEqualsFormat = EqualFormat;
      SourceCode.SmartObjects.Services.Service.Filters.ValueExp soType = null;

      // The value side is looked for on the left first, then on the right, so either operand order
      // picks up the file, image or link rule.
      if (equalsTo.Left is SourceCode.SmartObjects.Services.Service.Filters.ValueExp)
      {
        soType = equalsTo.Left as SourceCode.SmartObjects.Services.Service.Filters.ValueExp;
      }
      else if (equalsTo.Right is SourceCode.SmartObjects.Services.Service.Filters.ValueExp)
      {
        soType = equalsTo.Right as SourceCode.SmartObjects.Services.Service.Filters.ValueExp;
      }

      if (soType != null)
      {
        switch (soType.SoType)
        {
          case SoType.Autonumber:
          case SoType.Date:
          case SoType.DateTime:
          case SoType.Decimal:
          case SoType.Guid:
          case SoType.MultiValue:
          case SoType.Memo:
          case SoType.Number:
          case SoType.Text:
          case SoType.Time:
          case SoType.YesNo:
            break;

          case SoType.Image:
          case SoType.File:
          case SoType.HyperLink:
            // File, image and link fields are compared by pattern rather than by equality. With
            // FileFormat "%<name>{0}</name>%", a value a.pdf becomes %<name>a.pdf</name>% and is
            // matched with LIKE.
            ImageFormat = "%<name>{0}</name>%";
            FileFormat = "%<name>{0}</name>%";
            HyperLinkFormat = "%<link>{0}</link>%";
            // Only the local copy changes and EqualFormat itself is never modified, so it needs no
            // restore.
            tempEqualsFormat = "{0} LIKE {1}";
            break;

          default:
            break;
        }
      }
      string result;
      if (!string.IsNullOrEmpty(tempEqualsFormat))
      {
        // Both operands are visited inside the Format call, so the swapped formats must already be
        // in place here. Each accept on a value also adds one parameter.
        result = (EqualFormatProvider == null)
          ? string.Format(tempEqualsFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this))
          : string.Format(EqualFormatProvider, tempEqualsFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this));
      }
      else result = String.Empty;
      // Restored only after both operands are rendered, so that later nodes of the same filter use
      // the default formats again.
      FileFormat = tempFileFormat;
      ImageFormat = tempImageFormat;
      HyperLinkFormat = tempHyperLinkFormat;

      return result;
    }

    /// <summary>
    /// Processes the Contains expression and replaces the value with a case formatted based on the type of values
    /// </summary>
    /// <param name="contains">A Contains in the format strucutre</param>
    /// <returns>The string to replace into the where clause</returns>
    public override string visit(SourceCode.SmartObjects.Services.Service.Filters.Contains contains)
    {
      string tempFileFormat = FileFormat;
      string tempImageFormat = ImageFormat;
      string result = String.Empty;

      // Set for every Contains, whatever the value type, and the link format is left as it is.
      // ContainsFormat adds % at both ends, giving for example [Files] like N'%' +
      // @filterParamValue1 + '%' with a parameter such as <name>%x%</name>.
      ImageFormat = "<name>%{0}%</name>";
      FileFormat = "<name>%{0}%</name>";
      if (ContainsFormat != null && ContainsFormat != String.Empty)
      {
        result = (ContainsFormatProvider == null)
          ? string.Format(ContainsFormat, contains.Left.accept(this), contains.Right.accept(this))
          : string.Format(ContainsFormatProvider, ContainsFormat, contains.Left.accept(this), contains.Right.accept(this));
      }
      FileFormat = tempFileFormat;
      ImageFormat = tempImageFormat;
      return result;
    }

    /// <summary>
    /// Processes the EndsWith expression and replaces the value with a case formatted based on the type of values
    /// </summary>
    /// <param name="endsWith">A EndsWith in the format strucutre</param>
    /// <returns>The string to replace into the where clause</returns>
    public override string visit(SourceCode.SmartObjects.Services.Service.Filters.EndsWith endsWith)
    {
      string tempFileFormat = FileFormat;
      string tempImageFormat = ImageFormat;
      string tempHyperLinkFormat = HyperLinkFormat;
      string tempEndsWithFormat = EndsWithFormat;
      SourceCode.SmartObjects.Services.Service.Filters.ValueExp soType = null;

      // Only the right operand is checked for the value type here, unlike Equals, which checks
      // both.
      if (endsWith.Right is SourceCode.SmartObjects.Services.Service.Filters.ValueExp)
      {
        soType = endsWith.Right as SourceCode.SmartObjects.Services.Service.Filters.ValueExp;
      }

      if (soType != null)
      {
        switch (soType.SoType)
        {
          case SoType.Autonumber:
          case SoType.Date:
          case SoType.DateTime:
          case SoType.Decimal:
          case SoType.Guid:
          case SoType.MultiValue:
          case SoType.Memo:
          case SoType.Number:
          case SoType.Text:
          case SoType.Time:
          case SoType.YesNo:
            break;

          case SoType.Image:
          case SoType.File:
          case SoType.HyperLink:
            // The % right after <name> lets the stored name end with the value. A value .pdf gives
            // %<name>%.pdf</name>%.
            ImageFormat = "%<name>%{0}</name>%";
            FileFormat = "%<name>%{0}</name>%";
            HyperLinkFormat = "%<link>%{0}</link>%";
            tempEndsWithFormat = "{0} LIKE {1}";
            break;

          default:
            break;
        }
      }
      string result;
      if (!string.IsNullOrEmpty(tempEndsWithFormat))
      {
        result = (EndsWithFormatProvider == null)
          ? string.Format(tempEndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this))
          : string.Format(EndsWithFormatProvider, tempEndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this));
      }
      else result = String.Empty;
      FileFormat = tempFileFormat;
      ImageFormat = tempImageFormat;
      HyperLinkFormat = tempHyperLinkFormat;

      return result;
    }

    /// <summary>
    /// Processes the StartsWith expression and replaces the value with a case formatted based on the type of values
    /// </summary>
    /// <param name="startsWith">A StartsWith in the format strucutre</param>
    /// <returns>The string to replace into the where clause</returns>
    public override string visit(SourceCode.SmartObjects.Services.Service.Filters.StartsWith startsWith)
    {
      string tempFileFormat = FileFormat;
      string tempImageFormat = ImageFormat;
      string tempHyperLinkFormat = HyperLinkFormat;
      string tempStartswithFormat = StartsWithFormat;
      SourceCode.SmartObjects.Services.Service.Filters.ValueExp soType = null;

      // As with EndsWith, only the right operand decides the type.
      if (startsWith.Right is SourceCode.SmartObjects.Services.Service.Filters.ValueExp)
      {
        soType = startsWith.Right as SourceCode.SmartObjects.Services.Service.Filters.ValueExp;
      }

      if (soType != null)
      {
        switch (soType.SoType)
        {
          case SoType.Autonumber:
          case SoType.Date:
          case SoType.DateTime:
          case SoType.Decimal:
          case SoType.Guid:
          case SoType.MultiValue:
          case SoType.Memo:
          case SoType.Number:
          case SoType.Text:
          case SoType.Time:
          case SoType.YesNo:
            break;

          case SoType.Image:
          case SoType.File:
          case SoType.HyperLink:
            // The % before </name> lets the stored name start with the value. A value rep gives
            // %<name>rep%</name>%.
            ImageFormat = "%<name>{0}%</name>%";
            FileFormat = "%<name>{0}%</name>%";
            HyperLinkFormat = "%<link>{0}%</link>%";
            tempStartswithFormat = "{0} LIKE {1}";
            break;

          default:
            break;
        }
      }
      string result;
      if (!string.IsNullOrEmpty(tempStartswithFormat))
      {
        result = (StartsWithFormatProvider == null)
          ? string.Format(tempStartswithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this))
          : string.Format(StartsWithFormatProvider, tempStartswithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this));
      }
      else result = String.Empty;
      FileFormat = tempFileFormat;
      ImageFormat = tempImageFormat;
      HyperLinkFormat = tempHyperLinkFormat;

      return result;
    }

    #endregion Methods
  }
}
