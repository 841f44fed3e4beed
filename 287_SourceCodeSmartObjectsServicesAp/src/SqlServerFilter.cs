/*
 * Turns a filter expression tree into the text of a SQL Server where clause, acting as a
 * FilterBase visitor whose format strings the string constructor fills in. Each literal value
 * reached by the walk is kept out of the text: visit(ValueExp) records it in a parameter
 * collection and returns a generated parameter name for the surrounding format to embed. The
 * Equals, Contains, EndsWith and StartsWith visitors swap some formats while their operands are
 * visited so that Image, File and HyperLink values are matched with LIKE against tagged markup,
 * then put the previous formats back. Parameters is filled as the tree is walked, so it should be
 * read only after visiting.
 */
namespace SourceCode.SmartObjects.Services.AppWizard
{
    using System;
    using SourceCode.Data.DacClient;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.Service.Filters;

    // ReSharper disable RedundantBaseQualifier
    public class SqlServerFilter : FilterBase
    {
        /// <summary>
        /// Created lazily by the first visited value, so it stays null for a filter that contains
        /// no values.
        /// </summary>
        private DacParameterCollection _parameters;
        /// <summary>
        /// Counts the values visited so far on this instance; it is never reset, so names keep
        /// increasing across later visits.
        /// </summary>
        private int _pos;

        /// <summary>
        /// Exposes the values collected by visit(ValueExp), keyed by the parameter names that
        /// appear in the generated clause.
        /// </summary>
        internal DacParameterCollection Parameters
        {
            get { return _parameters; }
        }

        // ReSharper disable once UnusedMember.Global
        public SqlServerFilter()
        {
        }

        // ReSharper disable once UnusedMember.Global
        public SqlServerFilter(FilterExp filter)
            : base(filter)
        {
        }

        // ReSharper disable once UnusedMember.Global
        public SqlServerFilter(string whereclause)
            : base(whereclause)
        {
            // Only this constructor assigns the format strings; the parameterless and FilterExp
            // constructors leave them as FilterBase sets them.
            FilterFormat = "{0}";
            EqualFormat = "{0} = {1}";
            // Because {1} receives a parameter name rather than the literal, the wildcards are
            // concatenated in SQL, giving for example Name like N'%' + @filterParamValue1… + '%'.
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
            // Same idea as ContainsFormat with a wildcard only after the parameter, so the column
            // must begin with the value.
            StartsWithFormat = "{0} like {1} + '%'";
            PropertyFormat = "{0}";
            PropertyFormatProvider = new SqlProperty();
            ValueFormat = "{0}";
            IsNullFormat = "{0} IS NULL";
            // Wildcard only before the parameter, so the column must end with the value.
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
            MultiValueFormat = "'{0}'";
            AutoGuidFormat = "'{0}'";
            GuidFormat = "'{0}'";
        }

        // ReSharper disable once UnusedMember.Global
        public SqlServerFilter(string whereclause, IFormatProvider propertyFormatProvider)
            : this(whereclause)
        {
            // Runs after the chained constructor, so this provider replaces the SqlProperty
            // provider assigned there.
            PropertyFormatProvider = propertyFormatProvider;
        }
        /// <summary>
        /// Prefix of every generated parameter name; visit(ValueExp) appends the running position
        /// and a GUID.
        /// </summary>
        private const string filterParam = @"@filterParamValue";

        /// <summary>
        /// Returns the param name for the value being visited
        /// </summary>
        /// <param name="value">The value being visited</param>
        public override string visit(ValueExp value)
        {
            // Incremented before use, so the first value gets position 1.
            _pos++;
            // The GUID is formatted as 32 hex digits without dashes, so the third value becomes
            // @filterParamValue3 followed by those digits, unique even if positions repeat across
            // instances.
            string guid = (System.Guid.NewGuid()).ToString().Replace("-", string.Empty);

            if (_parameters == null)
            {
                _parameters = new DacParameterCollection();
            }
            string s = filterParam + _pos + guid;
            // Image, File and HyperLink values go through their own base conversions, whose
            // formats the comparison visitors below may have swapped for the duration of the
            // visit.
            switch (value.SoType)
            {
                case SoType.Image:
                    _parameters.AddWithValue(@s, Image(value));
                    break;
                case SoType.File:
                    _parameters.AddWithValue(@s, File(value));
                    break;
                case SoType.HyperLink:
                    _parameters.AddWithValue(@s, HyperLink(value));
                    break;
                // YesNo text is normalised to a bool before being stored; Value must not be null
                // here because ToString is called on it.
                case SoType.YesNo:
                    // Case-insensitive: "1", "yes" and "true" become true, while "0", "no",
                    // "false" and any other text, such as "Y", become false.
                    switch (value.Value.ToString().ToLower())
                    {
                        case "0":
                            // The conversion overwrites Value on the expression node itself, so
                            // the caller's tree holds the bool afterwards.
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
                    _parameters.AddWithValue(@s, Default(value));
                    break;
                default:
                    _parameters.AddWithValue(@s, Default(value));
                    break;
            }
            // The name, not the value, is what the enclosing format places into the SQL text.
            return s;
        }

        /// <summary>
        /// Visits an EqualsTo expression used for searching within File, Image and HyperLink Properties.
        /// </summary>
        /// <param name="equalsTo">An EqualsTo expression</param>
        public override string visit(Equals equalsTo)
        {
            // Saved so the temporary LIKE formats set below affect only this comparison and not
            // later nodes.
            string originalFileFormat = FileFormat;
            string originalImageFormat = ImageFormat;
            string originalHyperlinkFormat = HyperLinkFormat;
            string originalEqualFormat = EqualFormat;
            ValueExp value = null;
            // The left operand is checked first; when both sides are values, only the left one's
            // type decides the formats.
            if (equalsTo.Left is ValueExp)
            {
                value = equalsTo.Left as ValueExp;
            }
            else if (equalsTo.Right is ValueExp)
            {
                value = equalsTo.Right as ValueExp;
            }

            if (value != null)
            {
                switch (value.SoType)
                {
                    case (SoType.Image):
                    case (SoType.File):
                    case (SoType.HyperLink):
                        // The file or image value is matched inside its name tags and the
                        // hyperlink inside its link tags, with % on both ends, so equality becomes
                        // a LIKE search within the stored markup.
                        ImageFormat = "%<name>{0}</name>%";
                        FileFormat = "%<name>{0}</name>%";
                        HyperLinkFormat = "%<link>{0}</link>%";
                        EqualFormat = "{0} LIKE {1}";
                        break;
                    default:
                        // Do Nothing
                        break;
                }
            }

            string result;
            if (!string.IsNullOrEmpty(EqualFormat))
            {
                // Both operands are visited while the swapped formats are in effect, so visiting a
                // value also adds it to Parameters.
                result = (EqualFormatProvider == null)
                             ? string.Format(EqualFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this))
                             : string.Format(EqualFormatProvider, EqualFormat, equalsTo.Left.accept(this),
                                             equalsTo.Right.accept(this));
            }
            else
            {
                // An empty EqualFormat yields no clause text, and neither operand is visited, so
                // no parameter is added.
                result = string.Empty;
            }

            // Restored unconditionally, including when no swap took place.
            FileFormat = originalFileFormat;
            ImageFormat = originalImageFormat;
            HyperLinkFormat = originalHyperlinkFormat;
            EqualFormat = originalEqualFormat;

            return result;
        }

        /// <summary>
        /// Visits a Contains expression used for searching within File Properties.
        /// </summary>
        /// <param name="contains">A Contains expression</param>
        public override string visit(Contains contains)
        {
            string originalFileFormat = FileFormat;
            string originalImageFormat = ImageFormat;
            string result = string.Empty;

            // Set for every Contains, whatever the value type, and the hyperlink format is left
            // unchanged here.
            ImageFormat = "<name>%{0}%</name>";
            FileFormat = "<name>%{0}%</name>";

            // The operands are visited only when a Contains format exists; otherwise the result
            // stays empty and no parameter is recorded.
            if ((ContainsFormat != null) && (ContainsFormat != string.Empty))
            {
                result = (ContainsFormatProvider == null)
                             ? string.Format(ContainsFormat, contains.Left.accept(this), contains.Right.accept(this))
                             : string.Format(ContainsFormatProvider, ContainsFormat, contains.Left.accept(this),
                                             contains.Right.accept(this));
            }

            FileFormat = originalFileFormat;
            ImageFormat = originalImageFormat;

            return result;
        }

        /// <summary>
        /// Visits a EndsWith expression used for searching within File Properties.
        /// </summary>
        /// <param name="endsWith">A EndsWith expression</param>
        public override string visit(EndsWith endsWith)
        {
            string originalFileFormat = FileFormat;
            string originalImageFormat = ImageFormat;
            string originalHyperlinkFormat = HyperLinkFormat;
            string originalEndsWithFormat = EndsWithFormat;
            ValueExp value = null;
            // Only the right operand is examined, so a value on the left never switches to the
            // LIKE formats.
            if (endsWith.Right is ValueExp)
            {
                value = endsWith.Right as ValueExp;
            }

            if (value != null)
            {
                switch (value.SoType)
                {
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        // The % before {0} inside the tags anchors the value at the end of the
                        // name or link, while the outer % allow the surrounding markup.
                        ImageFormat = "%<name>%{0}</name>%";
                        FileFormat = "%<name>%{0}</name>%";
                        HyperLinkFormat = "%<link>%{0}</link>%";
                        EndsWithFormat = "{0} LIKE {1}";
                        break;
                    default:
                        // Do Nothing
                        break;
                }
            }

            string result;
            if (!string.IsNullOrEmpty(EndsWithFormat))
            {
                result = (EndsWithFormatProvider == null)
                             ? string.Format(EndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this))
                             : string.Format(EndsWithFormatProvider, EndsWithFormat, endsWith.Left.accept(this),
                                             endsWith.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            FileFormat = originalFileFormat;
            ImageFormat = originalImageFormat;
            HyperLinkFormat = originalHyperlinkFormat;
            EndsWithFormat = originalEndsWithFormat;

            return result;
        }

        /// <summary>
        /// Visits a StartsWith expression used for searching within File Properties.
        /// </summary>
        /// <param name="startsWith">A StartsWith expression</param>
        public override string visit(StartsWith startsWith)
        {
            string originalFileFormat = FileFormat;
            string originalImageFormat = ImageFormat;
            string originalHyperlinkFormat = HyperLinkFormat;
            string originalStartsWithFormat = StartsWithFormat;
            ValueExp value = null;
            // As with EndsWith, only the right operand selects the formats.
            if (startsWith.Right is ValueExp)
            {
                value = startsWith.Right as ValueExp;
            }

            if (value != null)
            {
                switch (value.SoType)
                {
                    case (SoType.Image):
                    case (SoType.File):
                    case (SoType.HyperLink):
                        // Here the % goes after {0} inside the tags, so the name or link must
                        // start with the value.
                        ImageFormat = "%<name>{0}%</name>%";
                        FileFormat = "%<name>{0}%</name>%";
                        HyperLinkFormat = "%<link>{0}%</link>%";
                        StartsWithFormat = "{0} LIKE {1}";
                        break;
                    default:
                        // Do Nothing
                        break;
                }
            }

            string result;
            if (!string.IsNullOrEmpty(StartsWithFormat))
            {
                result = (StartsWithFormatProvider == null)
                             ? string.Format(StartsWithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this))
                             : string.Format(StartsWithFormatProvider, StartsWithFormat, startsWith.Left.accept(this),
                                             startsWith.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            FileFormat = originalFileFormat;
            ImageFormat = originalImageFormat;
            HyperLinkFormat = originalHyperlinkFormat;
            StartsWithFormat = originalStartsWithFormat;

            return result;
        }
    }
}
