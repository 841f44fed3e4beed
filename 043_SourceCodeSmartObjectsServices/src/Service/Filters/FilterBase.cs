using System;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.Service.Filters
{
    /// <summary>
    /// This class is used as the visitor to a FilterExp object. When this happens, the string formats are used to determine what the string representation of a filter should be.
    /// </summary>
    public class FilterBase
    {
        /// <summary>
        /// IFormatProvider for the FilterFormat.
        /// </summary>
        public IFormatProvider FilterFormatProvider;
        
        /// <summary>
        /// String formatter for the given Filter (it has one placeholder: filter)
        /// </summary>
        public string FilterFormat = ServiceResource.FilterFormat;

        /// <summary>
        /// IFormatProvider for the EqualFormat.
        /// </summary>
        public IFormatProvider EqualFormatProvider;

        /// <summary>
        /// String formatter for the given Equals type (it has two placeholders: left and right).
        /// </summary>
        public string EqualFormat = ServiceResource.EqualFormat;

        /// <summary>
        /// IFormatProvider for the ContainsFormat.
        /// </summary>
        public IFormatProvider ContainsFormatProvider;

        /// <summary>
        /// String formatter for the given Contains type (it has two placeholders: left and right).
        /// </summary>
        public string ContainsFormat = ServiceResource.ContainsFormat;

        /// <summary>
        /// IFormatProvider for the GreaterThanFormat.
        /// </summary>
        public IFormatProvider GreaterThanFormatProvider;

        /// <summary>
        /// String formatter for the given GreaterThan type (it has two placeholders: left and right).
        /// </summary>
        public string GreaterThanFormat = ServiceResource.GreaterThanFormat;

        /// <summary>
        /// IFormatProvider for the LessThanFormat.
        /// </summary>
        public IFormatProvider LessThanFormatProvider;

        /// <summary>
        /// String formatter for the given LessThan type (it has two placeholders: left and right).
        /// </summary>
        public string LessThanFormat = ServiceResource.LessThanFormat;

        /// <summary>
        /// IFormatProvider for the OrFormat.
        /// </summary>
        public IFormatProvider OrFormatProvider;

        /// <summary>
        /// String formatter for the given Or type (it has two placeholders: left and right).
        /// </summary>
        public string OrFormat = ServiceResource.OrFormat;

        /// <summary>
        /// IFormatProvider for the OrFilterCollectionFilterFormat.
        /// </summary>
        public IFormatProvider OrFilterCollectionFilterFormatProvider;

        /// <summary>
        /// String formatter for the each entry in an OrFilterCollection.
        /// <see cref="OrFilterCollectionOperator"/> is the operator that is placed in between each formatted entry.
        /// </summary>
        public string OrFilterCollectionFilterFormat = ServiceResource.OrFilterCollectionFilterFormat;

        /// <summary>
        /// String formatting character at the end of the formatted filter collection.
        /// </summary>
        public string OrFilterCollectionSuffix = ServiceResource.OrFilterCollectionSuffix;

        /// <summary>
        /// String formatting character at the start of the formatted filter collection.
        /// </summary>
        public string OrFilterCollectionPrefix = ServiceResource.OrFilterCollectionPrefix;

        /// <summary>
        /// String formatting to be used when placing an OrFilterCollection operator in between filter entries.
        /// </summary>
        public string OrFilterCollectionOperator = ServiceResource.OrFilterCollectionOperator;

        /// <summary>
        /// IFormatProvider for the NotFormat.
        /// </summary>
        public IFormatProvider NotFormatProvider;

        /// <summary>
        /// String formatter for the given Not type (it has one placeholder: predicate).
        /// </summary>
        public string NotFormat = ServiceResource.NotFormat;

        /// <summary>
        /// IFormatProvider for the AndFormat.
        /// </summary>
        public IFormatProvider AndFormatProvider;

        /// <summary>
        /// String formatter for the given And type (it has two placeholders: left and right).
        /// </summary>
        public string AndFormat = ServiceResource.AndFormat;

        /// <summary>
        /// IFormatProvider for the IsNullFormat.
        /// </summary>
        public IFormatProvider IsNullFormatProvider;

        /// <summary>
        /// String formatter for the given IsNull type (it has one placeholders: property).
        /// </summary>
        public string IsNullFormat = ServiceResource.IsNullFormat;

        /// <summary>
        /// IFormatProvider for the AndFilterCollectionFilterFormat.
        /// </summary>
        public IFormatProvider AndFilterCollectionFilterFormatProvider;

        /// <summary>
        /// String formatter for the each entry in an AndFilterCollection.
        /// <see cref="AndFilterCollectionOperator"/> is the operator that is placed in between each formatted entry.
        /// </summary>
        public string AndFilterCollectionFilterFormat = ServiceResource.AndFilterCollectionFilterFormat;

        /// <summary>
        /// String formatting character at the end of the formatted filter collection.
        /// </summary>
        public string AndFilterCollectionSuffix = ServiceResource.AndFilterCollectionSuffix;

        /// <summary>
        /// String formatting character at the start of the formatted filter collection.
        /// </summary>
        public string AndFilterCollectionPrefix = ServiceResource.AndFilterCollectionPrefix;

        /// <summary>
        /// String formatting to be used when placing an AndFilterCollection operator in between filter entries.
        /// </summary>
        public string AndFilterCollectionOperator = ServiceResource.AndFilterCollectionOperator;

        /// <summary>
        /// IFormatProvider for the StartsWithFormat.
        /// </summary>
        public IFormatProvider StartsWithFormatProvider;

        /// <summary>
        /// String formatter for the given StartsWith type (it has two placeholders: left and right).
        /// </summary>
        public string StartsWithFormat = ServiceResource.StartsWithFormat;

        /// <summary>
        /// IFormatProvider for the PropertyFormat.
        /// </summary>
        public IFormatProvider PropertyFormatProvider;

        /// <summary>
        /// String formatter for the given PropertyExp type (it has one placeholder: name).
        /// </summary>
        public string PropertyFormat = ServiceResource.PropertyFormat;

        /// <summary>
        /// IFormatProvider for the ValueFormat.
        /// </summary>
        public IFormatProvider ValueFormatProvider;
        
        /// <summary>
        /// String formatter for the given ValueExp type (it has one placeholder: value).
        /// </summary>
        public string ValueFormat = ServiceResource.ValueFormat;

        /// <summary>
        /// IFormatProvider for the EndsWithFormat.
        /// </summary>
        public IFormatProvider EndsWithFormatProvider;
        
        /// <summary>
        /// String formatter for the given EndsWith type (it has two placeholders: left and right).
        /// </summary>
        public string EndsWithFormat = ServiceResource.EndsWithFormat;

        /// <summary>
        /// IFormatProvider for the TextFormat.
        /// </summary>
        public IFormatProvider TextFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Text type (it has one placeholder: value).
        /// </summary>
        public string TextFormat = ServiceResource.TextFormat;

        /// <summary>
        /// IFormatProvider for the MemoFormat.
        /// </summary>
        public IFormatProvider MemoFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Memo type (it has one placeholder: value).
        /// </summary>
        public string MemoFormat = ServiceResource.MemoFormat;

        /// <summary>
        /// IFormatProvider for the NumberFormat.
        /// </summary>
        public IFormatProvider NumberFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Number type (it has one placeholder: value).
        /// </summary>
        public string NumberFormat = ServiceResource.NumberFormat;

        /// <summary>
        /// IFormatProvider for the DecimalFormat.
        /// </summary>
        public IFormatProvider DecimalFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Decimal type (it has one placeholder: value).
        /// </summary>
        public string DecimalFormat = ServiceResource.DecimalFormat;

        /// <summary>
        /// IFormatProvider for the AutonumberFormat.
        /// </summary>
        public IFormatProvider AutonumberFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Autonumber type (it has one placeholder: value).
        /// </summary>
        public string AutonumberFormat = ServiceResource.AutonumberFormat;

        /// <summary>
        /// IFormatProvider for the YesNoFormat.
        /// </summary>
        public IFormatProvider YesNoFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.YesNo type (it has one placeholder: value).
        /// </summary>
        public string YesNoFormat = ServiceResource.YesNoFormat;

        /// <summary>
        /// IFormatProvider for the DateTimeFormat.
        /// </summary>
        public IFormatProvider DateTimeFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.DateTime type (it has one placeholder: value).
        /// </summary>
        public string DateTimeFormat = ServiceResource.DateTimeFormat;

        /// <summary>
        /// IFormatProvider for the DateFormat.
        /// </summary>
        public IFormatProvider DateFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Date type (it has one placeholder: value).
        /// </summary>
        public string DateFormat = ServiceResource.DateFormat;

        /// <summary>
        /// IFormatProvider for the TimeFormat.
        /// </summary>
        public IFormatProvider TimeFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Time type (it has one placeholder: value).
        /// </summary>
        public string TimeFormat = ServiceResource.TimeFormat;

        /// <summary>
        /// IFormatProvider for the ImageFormat.
        /// </summary>
        public IFormatProvider ImageFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Image type (it has one placeholder: value).
        /// </summary>
        public string ImageFormat = ServiceResource.ImageFormat;

        /// <summary>
        /// IFormatProvider for the FileFormat.
        /// </summary>
        public IFormatProvider FileFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.File type (it has one placeholder: value).
        /// </summary>
        public string FileFormat = ServiceResource.FileFormat;

        /// <summary>
        /// IFormatProvider for the MultiValueFormat.
        /// </summary>
        public IFormatProvider MultiValueFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.MultiValue type (it has one placeholder: value).
        /// </summary>
        public string MultiValueFormat = ServiceResource.MultiValueFormat;

        /// <summary>
        /// IFormatProvider for the AutoGuidFormat.
        /// </summary>
        public IFormatProvider AutoGuidFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.AutoGuid type (it has one placeholder: value).
        /// </summary>
        public string AutoGuidFormat = ServiceResource.AutoGuidFormat;

        /// <summary>
        /// IFormatProvider for the GuidFormat.
        /// </summary>
        public IFormatProvider GuidFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.Guid type (it has one placeholder: value).
        /// </summary>
        public string GuidFormat = ServiceResource.GuidFormat;

        /// <summary>
        /// IFormatProvider for the HyperLinkFormat.
        /// </summary>
        public IFormatProvider HyperLinkFormatProvider;
        
        /// <summary>
        /// String formatter for the given SoType.HyperLink type (it has one placeholder: value).
        /// </summary>
        public string HyperLinkFormat = ServiceResource.ValueFormat;

        /// <summary>
        /// If this is true, the <see cref="ValueFormat"/> will be used when applying it on ValueExp types to determine formatting.
        /// </summary>
        public bool UseValueFormat = true;

        /// <summary>
        /// The XML text last assigned through Filter; null until a value is assigned.
        /// </summary>
        string _filterStr = null;

        /// <summary>
        /// The parsed expression tree that ToString visits; null means ToString yields an empty
        /// string.
        /// </summary>
        internal FilterExp _filter = null;

        /// <summary>
        /// Chains to the string constructor with an empty string, which leaves _filter null because
        /// the setter skips parsing on empty input.
        /// </summary>
        protected FilterBase()
            : this(string.Empty)
        {
        }
        
        /// <summary>
        /// Uses an already built tree, so _filterStr stays null and Filter returns null.
        /// </summary>
        protected FilterBase(FilterExp filter)
        {
            _filter = filter;
        }

        /// <summary>
        /// Assigning through the property makes the XML parse happen during construction, so
        /// malformed XML throws from the constructor.
        /// </summary>
        protected FilterBase(string filterStr)
        {
            Filter = filterStr;
        }

        /// <summary>
        /// The Filter as xml form.
        /// </summary>
        public string Filter
        {
            get { return _filterStr; }
            // Setting null or empty stores the text but keeps any tree parsed earlier, so ToString
            // can still format an older filter.
            set
            {
                _filterStr = value;

                // Parsing runs only for non-empty text; the root element must deserialize as
                // FilterExp.
                if (! string.IsNullOrEmpty(_filterStr))
                {
                    using (XmlReader xmlReader = _filterStr.CreateXmlReader(false))
                    {
                        // let the cache do it's work:
                        XmlSerializer xs = SerializerCache.Instance.GetSerializer<FilterExp>();

                        // The "as" cast gives null for any other root type, and ToString then
                        // yields an empty string.
                        _filter = xs.Deserialize(xmlReader) as FilterExp;
                    }
                }
            }
        }

        #region visiting methods

        /// <summary>
        /// Formats a filter expression as to the format specified in <see cref="FilterFormat"/>.
        /// </summary>
        /// <param name="exp">The filter to format.</param>
        /// <returns>The formatted result from passing the filter through <see cref="FilterFormat"/>.</returns>
        public virtual string visit(FilterExp exp)
        {
            // With no FilterFormat the inner text is returned unwrapped; exp.Filter must be
            // non-null or this throws.
            if (! string.IsNullOrEmpty(FilterFormat))
            {
                if (FilterFormatProvider != null)
                    return string.Format(FilterFormatProvider, FilterFormat, exp.Filter.accept(this));
                else
                    return string.Format(FilterFormat, exp.Filter.accept(this));
            }
            else
                return exp.Filter.accept(this);
        }
        
        /// <summary>
        /// Formats an equals expression as to the format specified in <see cref="EqualFormat"/>.
        /// </summary>
        /// <param name="equals">The equals expression to format.</param>
        /// <returns>The formatted result from passing the equals expression through <see cref="EqualFormat"/>.</returns>
        public virtual string visit(Equals equals)
        {
            // Both sides are visited and fill {0} and {1}; an empty format drops the whole
            // comparison and returns empty text.
            if (! string.IsNullOrEmpty(EqualFormat))
            {
                if (EqualFormatProvider != null)
                    return string.Format(EqualFormatProvider, EqualFormat, equals.Left.accept(this), equals.Right.accept(this));
                else
                    return string.Format(EqualFormat, equals.Left.accept(this), equals.Right.accept(this));
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an and expression as to the format specified in <see cref="AndFormat"/>.
        /// </summary>
        /// <param name="and">The and expression to format.</param>
        /// <returns>The formatted result from passing the and expression through <see cref="AndFormat"/>.</returns>
        public virtual string visit(And and)
        {
            // An empty AndFormat makes the whole conjunction, both branches included, vanish from
            // the output.
            if (! string.IsNullOrEmpty(AndFormat))
            {
                if (AndFormatProvider != null)
                    return string.Format(AndFormatProvider, AndFormat, and.Left.accept(this), and.Right.accept(this));
                else
                    return string.Format(AndFormat, and.Left.accept(this), and.Right.accept(this));
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an isnull expression as to the format specified in <see cref="IsNullFormat"/>.
        /// </summary>
        /// <param name="isnull">The isnull expression to format.</param>
        /// <returns>The formatted result from passing the isnull expression through <see cref="IsNullFormat"/>.</returns>
        public virtual string visit(IsNull isnull)
        {
            // The property is visited through PropertyFormat before it fills the single
            // placeholder.
            if (! string.IsNullOrEmpty(IsNullFormat))
            {
                if (IsNullFormatProvider != null)
                    return string.Format(IsNullFormatProvider, IsNullFormat, isnull.Property.accept(this));
                else
                    return string.Format(IsNullFormat, isnull.Property.accept(this));
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Formats an andfiltercollection expression as to the format specified in <see cref="AndFilterCollectionFilterFormat"/>, <see cref="AndFilterCollectionSuffix"/>, <see cref="AndFilterCollectionPrefix"/> and <see cref="AndFilterCollectionOperator"/>.
        /// </summary>
        /// <param name="filtercollection">The andfiltercollection expression to format.</param>
        /// <returns>The formatted result from passing the andfiltercollection expression through the expressions mentioned above.</returns>
        public virtual string visit(AndFilterCollection filtercollection)
        {
            // An empty array yields an empty string, with neither prefix nor suffix.
            FilterExp[] filters = filtercollection.Filters;
            var result = new StringBuilder();

            for (int i = 0; i < filters.Length; i++)
            {
                // The prefix is written only before the first entry.
                if (i == 0 && !string.IsNullOrEmpty(AndFilterCollectionPrefix))
                    result.Append(AndFilterCollectionPrefix);

                // Each entry is visited then wrapped in the per-entry format; without a format the
                // visited text is used as is.
                if (! string.IsNullOrEmpty(AndFilterCollectionFilterFormat))
                    result.Append((AndFilterCollectionFilterFormatProvider == null) ? string.Format(AndFilterCollectionFilterFormat, filters[i].accept(this)) : string.Format(AndFilterCollectionFilterFormatProvider, AndFilterCollectionFilterFormat, filters[i].accept(this)));
                else
                    result.Append(filters[i].accept(this));

                // The last entry gets the suffix and every other entry gets the operator, so for
                // three entries the output is prefix, e1, op, e2, op, e3, suffix.
                if (i + 1 == filters.Length)
                {
                    if (! string.IsNullOrEmpty(AndFilterCollectionSuffix))
                        result.Append(AndFilterCollectionSuffix);
                }
                else
                {
                    if (! string.IsNullOrEmpty(AndFilterCollectionOperator))
                        result.Append(AndFilterCollectionOperator);
                }
            }

            return result.ToString();
        }
        
        /// <summary>
        /// Formats an orfiltercollection expression as to the format specified in <see cref="OrFilterCollectionFilterFormat"/>, <see cref="OrFilterCollectionSuffix"/>, <see cref="OrFilterCollectionPrefix"/> and <see cref="OrFilterCollectionOperator"/>.
        /// </summary>
        /// <param name="filtercollection">The orfiltercollection expression to format.</param>
        /// <returns>The formatted result from passing the orfiltercollection expression through the expressions mentioned above.</returns>
        public virtual string visit(OrFilterCollection filtercollection)
        {
            // Same layout as the And collection, using the Or prefix, suffix, per-entry format and
            // operator.
            var filters = filtercollection.Filters;
            var result = new StringBuilder();

            for (int i = 0; i < filters.Length; i++)
            {
                if (i == 0 && !string.IsNullOrEmpty(OrFilterCollectionPrefix))
                    result.Append(OrFilterCollectionPrefix);

                if (!string.IsNullOrEmpty(OrFilterCollectionFilterFormat))
                    result.Append((OrFilterCollectionFilterFormatProvider == null) ? string.Format(OrFilterCollectionFilterFormat, filters[i].accept(this)) : string.Format(OrFilterCollectionFilterFormatProvider, OrFilterCollectionFilterFormat, filters[i].accept(this)));
                else
                    result.Append(filters[i].accept(this));

                // For one entry the result is prefix, entry, suffix, with no operator.
                if (i + 1 == filters.Length)
                {
                    if (!string.IsNullOrEmpty(OrFilterCollectionSuffix))
                        result.Append(OrFilterCollectionSuffix);
                }
                else
                {
                    if (!string.IsNullOrEmpty(OrFilterCollectionOperator))
                        result.Append(OrFilterCollectionOperator);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Formats a not expression as to the format specified in <see cref="NotFormat"/>.
        /// </summary>
        /// <param name="not">The not expression to format.</param>
        /// <returns>The formatted result from passing the not expression through <see cref="NotFormat"/>.</returns>
        public virtual string visit(Not not)
        {
            // The predicate is visited first and fills the single placeholder.
            if (! string.IsNullOrEmpty(NotFormat))
            {
                if (NotFormatProvider != null)
                    return string.Format(NotFormatProvider, NotFormat, not.Predicate.accept(this));
                else
                    return string.Format(NotFormat, not.Predicate.accept(this));
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an or expression as to the format specified in <see cref="OrFormat"/>.
        /// </summary>
        /// <param name="or">The or expression to format.</param>
        /// <returns>The formatted result from passing the or expression through <see cref="OrFormat"/>.</returns>
        public virtual string visit(Or or)
        {
            // Mirrors visit(And) with OrFormat; an empty format removes the whole disjunction.
            if (! string.IsNullOrEmpty(OrFormat))
            {
                if (OrFormatProvider != null)
                    return string.Format(OrFormatProvider, OrFormat, or.Left.accept(this), or.Right.accept(this));
                else
                    return string.Format(OrFormat, or.Left.accept(this), or.Right.accept(this));
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an endswith expression as to the format specified in <see cref="EndsWithFormat"/>.
        /// </summary>
        /// <param name="endswith">The endswith expression to format.</param>
        /// <returns>The formatted result from passing the endswith expression through <see cref="EndsWithFormat"/>.</returns>
        public virtual string visit(EndsWith endswith)
        {
            // The left side is always visited; the right side depends on UseValueFormat.
            if (! string.IsNullOrEmpty(EndsWithFormat))
            {
                // With UseValueFormat the right side goes through ValueFormat instead of the
                // per-type formats, so no type-specific formatting is applied to it.
                if (UseValueFormat)
                {
                    if (EndsWithFormatProvider != null)
                        return string.Format(EndsWithFormatProvider, EndsWithFormat, endswith.Left.accept(this), Default(endswith.Right));
                    else
                        return string.Format(EndsWithFormat, endswith.Left.accept(this), Default(endswith.Right));
                }
                else
                {
                    // Without UseValueFormat the right side is visited normally, so a ValueExp
                    // gets its per-type format.
                    if (EndsWithFormatProvider != null)
                        return string.Format(EndsWithFormatProvider, EndsWithFormat, endswith.Left.accept(this), endswith.Right.accept(this));
                    else
                        return string.Format(EndsWithFormat, endswith.Left.accept(this), endswith.Right.accept(this));
                }
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an startswith expression as to the format specified in <see cref="StartsWithFormat"/>.
        /// </summary>
        /// <param name="startswith">The startswith expression to format.</param>
        /// <returns>The formatted result from passing the startswith expression through <see cref="StartsWithFormat"/>.</returns>
        public virtual string visit(StartsWith startswith)
        {
            // Same right-side handling as EndsWith.
            if (! string.IsNullOrEmpty(StartsWithFormat))
            {
                // Right side goes through ValueFormat only, not the per-type value formats.
                if (UseValueFormat)
                {
                    if (StartsWithFormatProvider != null)
                        return string.Format(StartsWithFormatProvider, StartsWithFormat, startswith.Left.accept(this), Default(startswith.Right));
                    else
                        return string.Format(StartsWithFormat, startswith.Left.accept(this), Default(startswith.Right));
                }
                else
                {
                    if (StartsWithFormatProvider != null)
                        return string.Format(StartsWithFormatProvider, StartsWithFormat, startswith.Left.accept(this), startswith.Right.accept(this));
                    else
                        return string.Format(StartsWithFormat, startswith.Left.accept(this), startswith.Right.accept(this));
                }
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an greaterthan expression as to the format specified in <see cref="GreaterThanFormat"/>.
        /// </summary>
        /// <param name="greaterthan">The greaterthan expression to format.</param>
        /// <returns>The formatted result from passing the greaterthan expression through <see cref="GreaterThanFormat"/>.</returns>
        public virtual string visit(GreaterThan greaterthan)
        {
            // Both sides are always visited; UseValueFormat is not consulted here.
            if (! string.IsNullOrEmpty(GreaterThanFormat))
            {
                if (GreaterThanFormatProvider != null)
                    return string.Format(GreaterThanFormatProvider, GreaterThanFormat, greaterthan.Left.accept(this), greaterthan.Right.accept(this));
                else
                    return string.Format(GreaterThanFormat, greaterthan.Left.accept(this), greaterthan.Right.accept(this));
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an lessthan expression as to the format specified in <see cref="LessThanFormat"/>.
        /// </summary>
        /// <param name="lessthan">The lessthan expression to format.</param>
        /// <returns>The formatted result from passing the lessthan expression through <see cref="LessThanFormat"/>.</returns>
        public virtual string visit(LessThan lessthan)
        {
            // Both sides are always visited; UseValueFormat is not consulted here.
            if (! string.IsNullOrEmpty(LessThanFormat))
            {
                if (LessThanFormatProvider != null)
                    return string.Format(LessThanFormatProvider, LessThanFormat, lessthan.Left.accept(this), lessthan.Right.accept(this));
                else
                    return string.Format(LessThanFormat, lessthan.Left.accept(this), lessthan.Right.accept(this));
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an contains expression as to the format specified in <see cref="ContainsFormat"/>.
        /// </summary>
        /// <param name="contains">The contains expression to format.</param>
        /// <returns>The formatted result from passing the contains expression through <see cref="ContainsFormat"/>.</returns>
        public virtual string visit(Contains contains)
        {
            // Same right-side handling as EndsWith and StartsWith.
            if (! string.IsNullOrEmpty(ContainsFormat))
            {
                // Right side goes through ValueFormat only when this flag is set.
                if (UseValueFormat)
                {
                    if (ContainsFormatProvider != null)
                        return string.Format(ContainsFormatProvider, ContainsFormat, contains.Left.accept(this), Default(contains.Right));
                    else
                        return string.Format(ContainsFormat, contains.Left.accept(this), Default(contains.Right));
                }
                else
                {
                    if (ContainsFormatProvider != null)
                        return string.Format(ContainsFormatProvider, ContainsFormat, contains.Left.accept(this), contains.Right.accept(this));
                    else
                        return string.Format(ContainsFormat, contains.Left.accept(this), contains.Right.accept(this));
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Formats an property expression as to the format specified in <see cref="PropertyFormat"/>.
        /// </summary>
        /// <param name="property">The property expression to format.</param>
        /// <returns>The formatted result from passing the property expression through <see cref="PropertyFormat"/>.</returns>
        public virtual string visit(PropertyExp property)
        {
            // With no PropertyFormat the raw name is returned.
            if (! string.IsNullOrEmpty(PropertyFormat))
            {
                if (PropertyFormatProvider != null)
                    return string.Format(PropertyFormatProvider, PropertyFormat, property.Name);
                else
                    return string.Format(PropertyFormat, property.Name);
            }
            else
                return property.Name;
        }

        /// <summary>
        /// Formats an value expression as to the format specified in the <seealso cref="ValueFormat"/>, <see cref="DateTimeFormat"/>, <see cref="DateFormat"/>, <see cref="TimeFormat"/>, <see cref="DecimalFormat"/>, <see cref="AutonumberFormat"/>, <see cref="FileFormat"/>, <see cref="ImageFormat"/>, <see cref="MemoFormat"/>, <see cref="MultiValueFormat"/>, <see cref="NumberFormat"/>, <see cref="TextFormat"/>, <see cref="YesNoFormat"/>, <see cref="AutoGuidFormat"/>, <see cref="GuidFormat"/> and <see cref="HyperLinkFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through the expressions mentioned above.</returns>
        public virtual string visit(ValueExp value)
        {
            // Each SoType goes to its own virtual method so subclasses can override single types;
            // unlisted types fall to Default.
            switch (value.SoType)
            {
                case SoType.DateTime:
                    return DateTime(value);

                case SoType.Date:
                    return Date(value);

                case SoType.Time:
                    return Time(value);

                case SoType.Decimal:
                    return Decimal(value);

                case SoType.Autonumber:
                    return Autonumber(value);

                case SoType.File:
                    return File(value);

                case SoType.Image:
                    return Image(value);

                case SoType.Memo:
                    return Memo(value);

                case SoType.MultiValue:
                    return Multi(value);

                case SoType.Number:
                    return Number(value);

                case SoType.Text:
                    return Text(value);

                case SoType.YesNo:
                    return YesNo(value);

                case SoType.AutoGuid:
                    return AutoGuid(value);

                case SoType.Guid:
                    return Guid(value);

                case SoType.HyperLink:
                    return HyperLink(value);

                default:
                    // Default ignores ValueFormatProvider, so formatting for these types follows
                    // the current culture.
                    return Default(value);
            }
        }

        /// <summary>
        /// Default formatting.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>Only uses the value if a given format string has not been specified. When no format string is specified, the value exp type is ignored.</returns>
        public virtual string Default(ValueExp value)
        {
            // No format provider is used here, unlike the per-type methods.
            if (!string.IsNullOrEmpty(ValueFormat))
                return string.Format(ValueFormat, value.Value);
            else
                return string.Empty;
        }

        /// <summary>
        /// Used for the right side of string-matching operators; returns an object that
        /// string.Format renders.
        /// </summary>
        private object Default(FilterExp filterExp)
        {
            var valueExp = filterExp as ValueExp;
            
            // A ValueExp is formatted by ValueFormat; any other non-null expression is returned as
            // the object itself, so string.Format uses its ToString rather than visiting it.
            if ((filterExp == null && UseValueFormat) || valueExp != null)
                return Default(valueExp);
            else
                return filterExp;
        }

        /// <summary>
        /// Formats an text value expression as to the format specified in <see cref="TextFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="TextFormat"/>.</returns>
        public virtual string Text(ValueExp value)
        {
            // Each per-type method below follows one rule: an empty format gives empty text,
            // otherwise the raw value fills {0}, using the type's provider when set.
            if (! string.IsNullOrEmpty(TextFormat))
            {
                if (TextFormatProvider != null)
                    return string.Format(TextFormatProvider, TextFormat, value.Value);
                else
                    return string.Format(TextFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an memo value expression as to the format specified in <see cref="MemoFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="MemoFormat"/>.</returns>
        public virtual string Memo(ValueExp value)
        {
            if (! string.IsNullOrEmpty(MemoFormat))
            {
                if (MemoFormatProvider != null)
                    return string.Format(MemoFormatProvider, MemoFormat, value.Value);
                else
                    return string.Format(MemoFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an number value expression as to the format specified in <see cref="NumberFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="NumberFormat"/>.</returns>
        public virtual string Number(ValueExp value)
        {
            // A provider here controls culture-specific digits and separators for the value.
            if (! string.IsNullOrEmpty(NumberFormat))
            {
                if (NumberFormatProvider != null)
                    return string.Format(NumberFormatProvider, NumberFormat, value.Value);
                else
                    return string.Format(NumberFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an decimal value expression as to the format specified in <see cref="DecimalFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="DecimalFormat"/>.</returns>
        public virtual string Decimal(ValueExp value)
        {
            // The provider decides the decimal separator; without one the current culture's is
            // used.
            if (! string.IsNullOrEmpty(DecimalFormat))
            {
                if (DecimalFormatProvider != null)
                    return string.Format(DecimalFormatProvider, DecimalFormat, value.Value);
                else
                    return string.Format(DecimalFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an autonumber value expression as to the format specified in <see cref="AutonumberFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="AutonumberFormat"/>.</returns>
        public virtual string Autonumber(ValueExp value)
        {
            if (! string.IsNullOrEmpty(AutonumberFormat))
            {
                if (AutonumberFormatProvider != null)
                    return string.Format(AutonumberFormatProvider, AutonumberFormat, value.Value);
                else
                    return string.Format(AutonumberFormat, value.Value);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Formats an yesno value expression as to the format specified in <see cref="YesNoFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="YesNoFormat"/>.</returns>
        public virtual string YesNo(ValueExp value)
        {
            if (! string.IsNullOrEmpty(YesNoFormat))
            {
                if (YesNoFormatProvider != null)
                    return string.Format(YesNoFormatProvider, YesNoFormat, value.Value);
                else
                    return string.Format(YesNoFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an date time value expression as to the format specified in <see cref="DateTimeFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="DateTimeFormat"/>.</returns>
        public virtual string DateTime(ValueExp value)
        {
            // The provider decides date and time layout; without one the current culture's is
            // used.
            if (! string.IsNullOrEmpty(DateTimeFormat))
            {
                if (DateTimeFormatProvider != null)
                    return string.Format(DateTimeFormatProvider, DateTimeFormat, value.Value);
                else
                    return string.Format(DateTimeFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an date value expression as to the format specified in <see cref="DateFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="DateFormat"/>.</returns>
        public virtual string Date(ValueExp value)
        {
            if (! string.IsNullOrEmpty(DateFormat))
            {
                if (DateFormatProvider != null)
                    return string.Format(DateFormatProvider, DateFormat, value.Value);
                else
                    return string.Format(DateFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an time value expression as to the format specified in <see cref="TimeFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="TimeFormat"/>.</returns>
        public virtual string Time(ValueExp value)
        {
            if (! string.IsNullOrEmpty(TimeFormat))
            {
                if (TimeFormatProvider != null)
                    return string.Format(TimeFormatProvider, TimeFormat, value.Value);
                else
                    return string.Format(TimeFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an image value expression as to the format specified in <see cref="ImageFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="ImageFormat"/>.</returns>
        public virtual string Image(ValueExp value)
        {
            if (! string.IsNullOrEmpty(ImageFormat))
            {
                if (ImageFormatProvider != null)
                    return string.Format(ImageFormatProvider, ImageFormat, value.Value);
                else
                    return string.Format(ImageFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an file value expression as to the format specified in <see cref="FileFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="FileFormat"/>.</returns>
        public virtual string File(ValueExp value)
        {
            if (! string.IsNullOrEmpty(FileFormat))
            {
                if (FileFormatProvider != null)
                    return string.Format(FileFormatProvider, FileFormat, value.Value);
                else
                    return string.Format(FileFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an multivalue value expression as to the format specified in <see cref="MultiValueFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="MultiValueFormat"/>.</returns>
        public virtual string Multi(ValueExp value)
        {
            if (! string.IsNullOrEmpty(MultiValueFormat))
            {
                if (MultiValueFormatProvider != null)
                    return string.Format(MultiValueFormatProvider, MultiValueFormat, value.Value);
                else
                    return string.Format(MultiValueFormat, value.Value);
            }
            else
                return string.Empty;
        }

        
        /// <summary>
        /// Formats an autoguid value expression as to the format specified in <see cref="AutoGuidFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="AutoGuidFormat"/>.</returns>
        public virtual string AutoGuid(ValueExp value)
        {
            if (! string.IsNullOrEmpty(AutoGuidFormat))
            {
                if (AutoGuidFormatProvider != null)
                    return string.Format(AutoGuidFormatProvider, AutoGuidFormat, value.Value);
                else
                    return string.Format(AutoGuidFormat, value.Value);
            }
            else
                return string.Empty;
        }
        
        /// <summary>
        /// Formats an guid value expression as to the format specified in <see cref="GuidFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="GuidFormat"/>.</returns>
        public virtual string Guid(ValueExp value)
        {
            if (! string.IsNullOrEmpty(GuidFormat))
            {
                if (GuidFormatProvider != null)
                    return string.Format(GuidFormatProvider, GuidFormat, value.Value);
                else
                    return string.Format(GuidFormat, value.Value);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Formats an hyperlink value expression as to the format specified in <see cref="HyperLinkFormat"/>.
        /// </summary>
        /// <param name="value">The value expression to format.</param>
        /// <returns>The formatted result from passing the value expression through <see cref="HyperLinkFormat"/>.</returns>
        public virtual string HyperLink(ValueExp value)
        {
            // HyperLinkFormat starts with the ValueFormat resource value unless a caller assigns
            // another.
            if (! string.IsNullOrEmpty(HyperLinkFormat))
            {
                if (HyperLinkFormatProvider != null)
                    return string.Format(HyperLinkFormatProvider, HyperLinkFormat, value.Value);
                else
                    return string.Format(HyperLinkFormat, value.Value);
            }
            else
                return string.Empty;
        }

        #endregion

        /// <summary>
        /// Formats the given filter expression with the respected format directives.
        /// </summary>
        /// <returns>Formatted filter expression.</returns>
        public override string ToString()
        {
            // Formatting starts at the root FilterExp, which wraps the result in FilterFormat.
            return _filter == null ? string.Empty : visit(_filter);
        }
    }
}
