/*
 * Turns a filter expression tree into a SQL Server WHERE fragment by visiting its nodes. The
 * whereclause constructors set the format strings that each kind of node is written with. Each
 * literal value becomes a uniquely named parameter, gathered in Parameters, and only its name goes
 * into the SQL text. The comparison visitors swap the Image, File and HyperLink formats for the
 * current node, visit both operands, then put the formats back. Contains escapes LIKE wildcard
 * characters in its literal through SqlFilter, as do StartsWith and EndsWith for Text and Memo,
 * and each writes the escaped text back into the value expression. Parameters fills up as a side
 * effect of rendering.
 */
using System;
using System.IO;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;


namespace SourceCode.SmartObjects.Services.SQL
{
    public class SqlServerFilter : FilterBase
    {
        /// <summary>
        /// Created when the first value is visited, so it stays null for a filter with no literal
        /// values. Each entry's name is the one the generated SQL refers to.
        /// </summary>
        private DacParameterCollection _parameters;
        /// <summary>
        /// Running count of visited values. It is shared by every visit on this instance and is not
        /// reset here, so position numbers keep rising from node to node.
        /// </summary>
        private int _pos;
        private const string filterParam = "@filterParamValue";
        internal DacParameterCollection Parameters { get { return _parameters; } }
        public SqlServerFilter()
            : base()
        {
        }

        public SqlServerFilter(FilterExp filter)
            : base(filter)
        {
        }

        public SqlServerFilter(string whereclause)
            : base(whereclause)
        {
            this.FilterFormat = "{0}";
            this.EqualFormat = "{0} = {1}";
            this.ContainsFormat = "{0} like N'%' + {1} + '%'";
            this.GreaterThanFormat = "{0} > {1}";
            this.LessThanFormat = "{0} < {1}";
            this.OrFormat = "({0} or {1})";
            this.OrFilterCollectionFilterFormat = "{0}";
            this.OrFilterCollectionPrefix = "(";
            this.OrFilterCollectionSuffix = ")";
            this.OrFilterCollectionOperator = " or ";
            this.NotFormat = "(NOT ({0}))";
            this.AndFormat = "({0} and {1})";
            this.AndFilterCollectionFilterFormat = "{0}";
            this.AndFilterCollectionPrefix = "(";
            this.AndFilterCollectionSuffix = ")";
            this.AndFilterCollectionOperator = " and ";
            this.StartsWithFormat = "{0} like {1} + '%'";
            this.PropertyFormat = "{0}";
            this.PropertyFormatProvider = new SqlProperty();
            this.ValueFormat = "{0}";
            this.IsNullFormat = "{0} IS NULL";
            this.EndsWithFormat = "{0} like N'%' + {1}";
            this.TextFormat = "N'{0}'";
            this.MemoFormat = "N'{0}'";
            this.NumberFormat = "{0}";
            this.DecimalFormat = "{0}";
            this.AutonumberFormat = "{0}";
            this.YesNoFormat = "{0}";
            this.YesNoFormatProvider = new SqlBoolean();
            this.DateTimeFormat = "'{0}'";
            this.DateTimeFormatProvider = new SqlDate();
            this.DateFormat = "'{0}'";
            this.DateFormatProvider = new SqlDatePart();
            this.TimeFormat = "'{0}'";
            this.TimeFormatProvider = new SqlTimePart();
            this.ImageFormat = "'{0}'";
            this.FileFormat = "'{0}'";
            this.MultiValueFormat = "'{0}'";
            this.AutoGuidFormat = "'{0}'";
            this.GuidFormat = "'{0}'";
        }

        /// <summary>
        /// Chains to the whereclause constructor, then replaces only the property provider that
        /// constructor installed.
        /// </summary>
        public SqlServerFilter(string whereclause, IFormatProvider propertyFormatProvider)
            : this(whereclause)
        {
            this.PropertyFormatProvider = propertyFormatProvider;
        }

        public override string visit(ValueExp value)
        {
            _pos++;
            string guid = System.Guid.NewGuid().ToString().Replace("-", string.Empty);
            if (_parameters == null)
            {
                _parameters = new DacParameterCollection();
            }
            string param = $"{filterParam}{_pos}{guid}";
            // Image, File and HyperLink values go through their own type-specific helpers; every
            // other type uses Default.
            switch (value.SoType)
            {
                case SoType.Image:
                    _parameters.AddWithValue(param, Image(value));
                    break;
                case SoType.File:
                    _parameters.AddWithValue(param, File(value));
                    break;
                case SoType.HyperLink:
                    _parameters.AddWithValue(param, HyperLink(value));
                    break;
                case SoType.YesNo:
                    // Turns the yes/no text into a bool before it is stored, comparing after
                    // lowercasing. 0, no and false give false; 1, yes and true give true; any
                    // other text also gives false. So Yes becomes true and maybe becomes false.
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
                    _parameters.AddWithValue(param, Default(value));
                    break;
                default:
                    _parameters.AddWithValue(param, Default(value));
                    break;
            }
            return param;
        }

        /// <summary>
        /// Takes the literal from the left operand first, else from the right. If neither side is a
        /// literal, the default equal format is used. For Image, File and HyperLink the comparison
        /// becomes LIKE against a pattern around a name or link element. With the format
        /// %&lt;name&gt;{0}&lt;/name&gt;%, a.png fills in as %&lt;name&gt;a.png&lt;/name&gt;%.
        /// EqualFormat itself is never changed, because the override is kept in a local.
        /// </summary>
        public override string visit(Equals equalsTo)
        {
            string tmpFileFormat = this.FileFormat;
            string tmpImageFormat = this.ImageFormat;
            string tmpHyperLinkFormat = this.HyperLinkFormat;
            string tmpEqualFormat = this.EqualFormat;
            ValueExp val = null;
            if (equalsTo.Left is ValueExp)
            {
                val = equalsTo.Left as ValueExp;
            }
            else if (equalsTo.Right is ValueExp)
            {
                val = equalsTo.Right as ValueExp;
            }
            if (val != null)
            {
                switch (val.SoType)
                {
                    case SoType.Text:
                    case SoType.Number:
                    case SoType.Date:
                    case SoType.DateTime:
                    case SoType.Memo:
                    case SoType.YesNo:
                    case SoType.Time:
                    case SoType.MultiValue:
                    case SoType.Autonumber:
                        break;
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        this.ImageFormat = "%<name>{0}</name>%";
                        this.FileFormat = "%<name>{0}</name>%";
                        this.HyperLinkFormat = "%<link>{0}</link>%";
                        tmpEqualFormat = "{0} LIKE {1}";
                        break;
                    case SoType.AutoGuid:
                    case SoType.Guid:
                        break;
                    default:
                        break;
                }
            }
            string result;
            // An empty equal format gives an empty fragment. Left is visited before Right, so a
            // literal on the left gets the lower parameter position.
            if (!string.IsNullOrEmpty(tmpEqualFormat))
            {
                result = EqualFormatProvider == null ? string.Format(tmpEqualFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this)) : string.Format(EqualFormatProvider, tmpEqualFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            // Restoring the formats here keeps the widened ones from reaching sibling nodes that
            // are visited later.
            FileFormat = tmpFileFormat;
            ImageFormat = tmpImageFormat;
            HyperLinkFormat = tmpHyperLinkFormat;

            return result;
        }


        /// <summary>
        /// Escapes LIKE wildcards in the right-hand literal before rendering. The Image and File
        /// formats place the text between percent signs inside the name element. This visitor does
        /// not check the value type, so the escape is applied to every type.
        /// </summary>
        public override string visit(Contains contains)
        {
            string tmpFileFormat = this.FileFormat;
            string tmpImageFormat = this.ImageFormat;
            string tmpMultiFormat = string.Empty;
            string val;
            ValueExp value = contains.Right as ValueExp;
            SqlFilter.EscapeLikeWildCardCharacters(value, out val);
            this.ImageFormat = "<name>%{0}%</name>";
            this.FileFormat = "<name>%{0}%</name>";

            if (!string.IsNullOrEmpty(ContainsFormat))
            {
                // Renders with ContainsFormat; tmpMultiFormat stays empty when that format is
                // empty.
                tmpMultiFormat = ContainsFormatProvider == null ? string.Format(this.ContainsFormat, contains.Left.accept(this), contains.Right.accept(this)) : string.Format(ContainsFormatProvider, this.ContainsFormat, contains.Left.accept(this), contains.Right.accept(this));
            }

            this.FileFormat = tmpFileFormat;
            this.ImageFormat = tmpImageFormat;
            // The escaped text is written back only after rendering, and only when the escape gave
            // a string and the right operand was a literal.
            if (val != null && value != null)
            {
                value.Value = val;
            }
            return tmpMultiFormat;
        }

        /// <summary>
        /// Looks for a literal only in the right operand. File-like values switch to a LIKE that
        /// matches the end of the name or link element. Text and Memo have their wildcards escaped
        /// into tmpFileName, which is written back after rendering. Other types keep the default
        /// format.
        /// </summary>
        public override string visit(EndsWith endsWith)
        {
            string tmpFileFormat = this.FileFormat;
            string tmpImageFormat = this.ImageFormat;
            string tmpHyperLinkFormat = this.HyperLinkFormat;
            string tmpEndsWithFormat = this.EndsWithFormat;
            string tmpFileName = null;
            ValueExp val = null;
            if (endsWith.Right is ValueExp)
            {
                val = endsWith.Right as ValueExp;
            }
            // do not apply this string for guid and autoguid
            if (val != null)
            {
                switch (val.SoType)
                {
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        this.ImageFormat = "%<name>%{0}</name>%";
                        this.FileFormat = "%<name>%{0}</name>%";
                        this.HyperLinkFormat = "%<link>%{0}</link>%";
                        tmpEndsWithFormat = "{0} LIKE {1}";
                        break;
                    case SoType.Text:
                    case SoType.Memo:
                        SqlFilter.EscapeLikeWildCardCharacters(val, out tmpFileName);
                        break;
                    default:
                        break;
                }
            }
            string result;
            // An empty ends-with format gives an empty fragment.
            if (!string.IsNullOrEmpty(tmpEndsWithFormat))
            {
                result = this.EndsWithFormatProvider == null ? string.Format(this.EndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this)) : string.Format(this.EndsWithFormatProvider, this.EndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            // Puts back the formats that were saved at entry, so later nodes render with the
            // defaults.
            this.FileFormat = tmpFileFormat;
            this.ImageFormat = tmpImageFormat;
            this.HyperLinkFormat = tmpHyperLinkFormat;
            if (tmpFileName != null && val != null)
            {
                val.Value = tmpFileName;
            }
            return result;
        }

        /// <summary>
        /// Works like the ends-with visitor, but the percent sign comes after the value. File-like
        /// values therefore match names or links that start with it, using the format
        /// %&lt;name&gt;{0}%&lt;/name&gt;%.
        /// </summary>
        public override string visit(StartsWith startsWith)
        {
            string tmpFileFormat = this.FileFormat;
            string tmpImageFormat = this.ImageFormat;
            string tmpHyperLinkFormat = this.HyperLinkFormat;
            string tmpStartsWithFormat = this.StartsWithFormat;
            string tmpFileName = null;
            ValueExp val = null;
            if (startsWith.Right is ValueExp)
            {
                val = startsWith.Right as ValueExp;
            }
            // do not apply this string for guid and autoguid
            if (val != null)
            {
                switch (val.SoType)
                {
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        this.ImageFormat = "%<name>{0}%</name>%";
                        this.FileFormat = "%<name>{0}%</name>%";
                        this.HyperLinkFormat = "%<link>{0}%</link>%";
                        tmpStartsWithFormat = "{0} LIKE {1}";
                        break;
                    case SoType.Text:
                    case SoType.Memo:
                        SqlFilter.EscapeLikeWildCardCharacters(val, out tmpFileName);
                        break;
                    default:
                        break;
                }
            }
            string result;
            // An empty starts-with format gives an empty fragment.
            if (!string.IsNullOrEmpty(tmpStartsWithFormat))
            {
                result = this.StartsWithFormatProvider == null ? string.Format(tmpStartsWithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this)) : string.Format(this.StartsWithFormatProvider, tmpStartsWithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            // Puts back the formats saved at entry before the escaped text is written back.
            this.FileFormat = tmpFileFormat;
            this.ImageFormat = tmpImageFormat;
            this.HyperLinkFormat = tmpHyperLinkFormat;
            if (tmpFileName != null && val != null)
            {
                val.Value = tmpFileName;
            }
            return result;
        }
    }
}
