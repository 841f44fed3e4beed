/*
 * Turns a filter expression tree into a SQL WHERE fragment, moving each literal value into a
 * parameter on a DacCommand. The where-clause constructor fills the base visitor's format strings
 * with SQL Server syntax. Each value visit adds @paramN to Command and returns that name in place
 * of the literal. The equals, contains, starts-with and ends-with visits temporarily replace the
 * Image, File and HyperLink formats with LIKE patterns over stored XML, format both sides, then
 * restore the saved formats.
 */
using System;
using System.Data.SqlClient;
using SourceCode.Data;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.SmartBox
{
    /// <summary>
    /// This class is the same as the one in ServiceSDK but has added functionality
    /// to solve a problem with querying for fields with a Type of Image or File
    /// </summary>
    internal class SmartBoxFilter : FilterBase
    {
        public SmartBoxFilter() { }
        public SmartBoxFilter(FilterExp filter) : base(filter) { }

        public SmartBoxFilter(string whereclause) : base(whereclause) 
        {
            FilterFormat = "{0}";
            EqualFormat = "{0} = {1}";
            // The wildcards are concatenated in SQL around the right-hand side, which is a
            // parameter name. For example, contains on Name gives [Name] like N'%' + @param1 +
            // '%'.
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

            // Column names are wrapped in brackets, with SqlEscapeProperty as the format provider.
            PropertyFormat = "[{0}]";
            PropertyFormatProvider = new SqlEscapeProperty();
            ValueFormat = "{0}";

            EndsWithFormat = "{0} like N'%' + {1}";

            // Text and memo literals use N'' for Unicode, while Image, File and MultiValue use
            // plain quotes. The comparison visits below swap out the Image, File and HyperLink
            // defaults.
            TextFormat = "N'{0}'";
            TextFormatProvider = new SqlEscapeText();

            MemoFormat = "N'{0}'";
            MemoFormatProvider = new SqlEscapeText();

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
            ImageFormatProvider = new SqlEscapeText();

            FileFormat = "'{0}'";
            FileFormatProvider = new SqlEscapeText();

            HyperLinkFormat = "{0}";

            MultiValueFormat = "'{0}'";
            MultiValueFormatProvider = new SqlEscapeText();

            IsNullFormat = "{0} IS NULL";
        }

        /// <summary>
        /// Receives one parameter per visited value. It must be set before any value is visited, or
        /// the first AddWithValue throws a NullReferenceException.
        /// </summary>
        internal DacCommand Command { get; set; }

        int _pos = 0;

        public override string visit(ValueExp value)
        {
            _pos++;
            switch (value.SoType)
            {
                case SoType.Image:
                    Command.Parameters.AddWithValue("@param" + _pos, Image(value));
                    break;
                case SoType.File:
                    Command.Parameters.AddWithValue("@param" + _pos, File(value));
                    break;
                case SoType.HyperLink:
                    Command.Parameters.AddWithValue("@param" + _pos, HyperLink(value));
                    break;
                case SoType.YesNo:
                    // switch the vaue
                    switch (value.Value.ToString().ToLower())
                    {
                        // The text is lower-cased first. Anything other than 0, 1, no, yes, false
                        // or true becomes false, and the expression's own Value is overwritten
                        // before Default formats it. A null Value would throw on ToString.
                        case "0": value.Value = false; break;
                        case "1": value.Value = true; break;
                        case "no": value.Value = false; break;
                        case "yes": value.Value = true; break;
                        case "false": value.Value = false; break;
                        case "true": value.Value = true; break;
                        default: value.Value = false; break;
                    }
                    Command.Parameters.AddWithValue("@param" + _pos, Default(value));
                    break;
                default:
                    Command.Parameters.AddWithValue("@param" + _pos, Default(value));
                    break;
            }

            return "@param" + _pos;
        }

        /// <summary>
        /// Looks for the literal on the left first, then the right. The current formats are saved
        /// so they can be restored after both sides are visited.
        /// </summary>
        public override string visit(Equals equalsTo)
        {
            var tempFileFormat = FileFormat;
            var tempFileFormatProvider = FileFormatProvider;
            var tempImageFormat = ImageFormat;
            var tempImageFormatProvider = ImageFormatProvider;
            var tempHyperLinkFormat = this.HyperLinkFormat;
            var tempEqualFormat = this.EqualFormat;

            ValueExp valueExp = null;
            if (equalsTo.Left is ValueExp)
            {
                valueExp = equalsTo.Left as ValueExp;
            }
            else if (equalsTo.Right is ValueExp)
            {
                valueExp = equalsTo.Right as ValueExp;
            }

            if (valueExp != null)
            {
                switch (valueExp.SoType)
                {
                    // For Image, File and HyperLink values the comparison becomes LIKE, and the
                    // replacement formats stay in effect while both sides are visited. With {0} as
                    // a.txt the file pattern reads %<name>a.txt</name>%. The providers are
                    // cleared, and only the local copy of EqualFormat changes.
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        // wrap the left and right side of the filter so the field
                        // can be checked in the returned XML
                        this.ImageFormat = "%<name>{0}</name>%";
                        this.FileFormat = "%<name>{0}</name>%";
                        this.HyperLinkFormat = "%<link>{0}</link>%";

                        this.ImageFormatProvider = null;
                        this.FileFormatProvider = null;

                        tempEqualFormat = "{0} LIKE {1}";
                        break;
                }
            }

            string result;
            if (!String.IsNullOrEmpty(tempEqualFormat))
            {
                // The format arguments are evaluated in order, so Left is visited before Right and
                // a value on the left gets the lower parameter number. An empty format yields an
                // empty result.
                result = EqualFormatProvider == null
                    ? String.Format(tempEqualFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this))
                    : String.Format(EqualFormatProvider, tempEqualFormat, equalsTo.Left.accept(this), equalsTo.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            // Restoring stops the temporary XML formats from leaking into later visits;
            // EqualFormat needs no restore because only a local copy changed.
            this.FileFormat = tempFileFormat;
            this.FileFormatProvider = tempFileFormatProvider;
            this.ImageFormat = tempImageFormat;
            this.ImageFormatProvider = tempImageFormatProvider;
            this.HyperLinkFormat = tempHyperLinkFormat;

            return result;
        }

        /// <summary>
        /// Here the Image and File formats are replaced for every value type, while HyperLink keeps
        /// its default. The wildcards sit inside the element, so with report the pattern reads
        /// &lt;name&gt;%report%&lt;/name&gt;.
        /// </summary>
        public override string visit(Contains contains)
        {
            var tempFileFormat = FileFormat;
            var tempFileFormatProvider = FileFormatProvider;
            var tempImageFormat = ImageFormat;
            var tempImageFormatProvider = ImageFormatProvider;
            string result = string.Empty;

            ImageFormat = "<name>%{0}%</name>";
            ImageFormatProvider = null;

            FileFormat = "<name>%{0}%</name>";
            FileFormatProvider = null;

            // With no ContainsFormat the result stays empty, but the formats are still restored.
            if (this.ContainsFormat != null && this.ContainsFormat != string.Empty)
            {
                result = this.ContainsFormatProvider == null
                    ? String.Format(this.ContainsFormat, contains.Left.accept(this), contains.Right.accept(this))
                    : String.Format(this.ContainsFormatProvider, this.ContainsFormat, contains.Left.accept(this), contains.Right.accept(this));
            }

            this.FileFormat = tempFileFormat;
            this.FileFormatProvider = tempFileFormatProvider;
            this.ImageFormat = tempImageFormat;
            this.ImageFormatProvider = tempImageFormatProvider;

            return result;
        }

        /// <summary>
        /// Only the right side is checked for a literal, so a value on the left keeps the plain
        /// EndsWith formatting.
        /// </summary>
        public override string visit(EndsWith endsWith)
        {
            var tempFileFormat = FileFormat;
            var tempFileFormatProvider = FileFormatProvider;
            var tempImageFormat = ImageFormat;
            var tempImageFormatProvider = ImageFormatProvider;
            var temHyperLinkFormat = this.HyperLinkFormat;
            var tempEndsWithFormat = this.EndsWithFormat;

            ValueExp valueExp = null;
            if (endsWith.Right is ValueExp)
            {
                valueExp = endsWith.Right as ValueExp;
            }

            if (valueExp != null)
            {
                switch (valueExp.SoType)
                {
                    // The % inside the element matches any text before the value: with {0} as .pdf
                    // the pattern reads %<name>%.pdf</name>%. The comparison switches to LIKE
                    // because the wildcards now sit inside the pattern.
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        // wrap the left and right side of the filter so the field
                        // can be checked in the returned XML
                        this.ImageFormat = "%<name>%{0}</name>%";
                        this.ImageFormatProvider = null;

                        this.FileFormat = "%<name>%{0}</name>%";
                        this.FileFormatProvider = null;

                        this.HyperLinkFormat = "%<link>%{0}</link>%";

                        tempEndsWithFormat = "{0} LIKE {1}";
                        break;
                }
            }


            string result;
            if (!String.IsNullOrEmpty(tempEndsWithFormat))
            {
                result = EndsWithFormatProvider == null
                    ? String.Format(tempEndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this))
                    : String.Format(
                        EndsWithFormatProvider, tempEndsWithFormat, endsWith.Left.accept(this), endsWith.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            this.FileFormat = tempFileFormat;
            this.FileFormatProvider = tempFileFormatProvider;
            this.ImageFormat = tempImageFormat;
            this.ImageFormatProvider = tempImageFormatProvider;
            this.HyperLinkFormat = temHyperLinkFormat;

            return result;
        }

        /// <summary>
        /// Mirrors the ends-with visit and checks only the right side, but puts the wildcard after
        /// the value inside the element.
        /// </summary>
        public override string visit(StartsWith startsWith)
        {
            var tempFileFormat = FileFormat;
            var tempFileFormatProvider = FileFormatProvider;
            var tempImageFormat = ImageFormat;
            var tempImageFormatProvider = ImageFormatProvider;
            var temHyperLinkFormat = this.HyperLinkFormat;
            var tempStartsWithFormat = this.StartsWithFormat;

            ValueExp valueExp = null;
            if (startsWith.Right is ValueExp)
            {
                valueExp = startsWith.Right as ValueExp;
            }

            if (valueExp != null)
            {
                switch (valueExp.SoType)
                {
                    // With {0} as inv the pattern reads %<name>inv%</name>%, matching element text
                    // that begins with inv; the link pattern works the same way inside <link>.
                    case SoType.Image:
                    case SoType.File:
                    case SoType.HyperLink:
                        // wrap the left and right side of the filter so the field
                        // can be checked in the returned XML
                        this.ImageFormat = "%<name>{0}%</name>%";
                        this.ImageFormatProvider = null;

                        this.FileFormat = "%<name>{0}%</name>%";
                        this.FileFormatProvider = null;

                        this.HyperLinkFormat = "%<link>{0}%</link>%";

                        tempStartsWithFormat = "{0} LIKE {1}";
                        break;
                }
            }

            string result;
            if (!String.IsNullOrEmpty(tempStartsWithFormat))
            {
                result = StartsWithFormatProvider == null
                    ? String.Format(tempStartsWithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this))
                    : String.Format(
                        StartsWithFormatProvider, tempStartsWithFormat, startsWith.Left.accept(this), startsWith.Right.accept(this));
            }
            else
            {
                result = string.Empty;
            }

            // Restoring matters because one instance visits every comparison in a filter tree.
            this.FileFormat = tempFileFormat;
            this.FileFormatProvider = tempFileFormatProvider;
            this.ImageFormat = tempImageFormat;
            this.ImageFormatProvider = tempImageFormatProvider;
            this.HyperLinkFormat = temHyperLinkFormat;

            return result;
        }
    }
}
