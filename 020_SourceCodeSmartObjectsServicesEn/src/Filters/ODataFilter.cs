/*
 * Turns a SmartObject filter tree into an OData $filter query string. Both constructors hand the
 * filter or where clause to FilterBase and then call Initialize, which sets the format strings and
 * format providers the base uses to render each operator and each value type. visit picks the
 * typed visit overload for a node by its runtime type name. LogicalFilterExp exposes the base's
 * private _filter field through reflection.
 */
using SourceCode.SmartObjects.Services.Endpoints.OData.Helpers;
using SourceCode.SmartObjects.Services.Service.Filters;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Filters
{
    internal class ODataFilter : FilterBase
    {
        internal ODataFilter(FilterExp filter) : base(filter)
        {
            this.Initialize();
        }

        internal ODataFilter(string whereclause) : base(whereclause)
        {
            this.Initialize();
        }

        /// <summary>
        /// Reads the private _filter field declared on the runtime type's direct base, so the field
        /// is found only while that base is FilterBase. Returns null when the field holds no
        /// FilterExp, or when that expression's Filter is not a LogicalFilterExp.
        /// </summary>
        internal LogicalFilterExp LogicalFilterExp
        {
            get
            {
                BindingFlags bindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
                return this.GetType().BaseType.GetField("_filter", bindingFlags).GetValue(this) as FilterExp != null ? (this.GetType().BaseType.GetField("_filter", bindingFlags).GetValue(this) as FilterExp).Filter as LogicalFilterExp : (LogicalFilterExp)null;
            }
        }

        /// <summary>
        /// Dispatch is by the node's simple type name, and each case casts to that type so the
        /// matching typed visit overload is chosen. A null node renders as an empty string, and a
        /// node of any other type falls back to its own ToString.
        /// </summary>
        public override string visit(FilterExp exp)
        {
            if (exp != null)
            {
                switch (((object)exp).GetType().Name)
                {
                    case "And":
                        return this.visit(exp as And);
                    case "Contains":
                        return this.visit(exp as Contains);
                    case "EndsWith":
                        return this.visit(exp as EndsWith);
                    case "Equals":
                        return this.visit(exp as Equals);
                    case "GreaterThan":
                        return this.visit(exp as GreaterThan);
                    case "IsNull":
                        return this.visit(exp as IsNull);
                    case "LessThan":
                        return this.visit(exp as LessThan);
                    case "Not":
                        return this.visit(exp as Not);
                    case "Or":
                        return this.visit(exp as Or);
                    case "StartsWith":
                        return this.visit(exp as StartsWith);
                    default:
                        return ((object)exp).ToString();
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Example with these formats: a Contains node on property Name with text value abc renders
        /// as substringof('abc', Name) eq true, and an Or of two equalities renders as (A eq 1 or B
        /// eq 2).
        /// </summary>
        private void Initialize()
        {
            this.FilterFormat = "{0}";
            this.EqualFormat = "{0} eq {1}";
            // OData substringof takes the search text first and the searched property second, so
            // the placeholders are swapped compared with the other operators.
            this.ContainsFormat = "substringof({1}, {0}) eq true";
            this.GreaterThanFormat = "{0} gt {1}";
            this.LessThanFormat = "{0} lt {1}";
            this.OrFormat = "({0} or {1})";
            this.OrFilterCollectionFilterFormat = "{0}";
            this.OrFilterCollectionPrefix = "(";
            this.OrFilterCollectionSuffix = ")";
            this.OrFilterCollectionOperator = " or ";
            this.NotFormat = "not ({0})";
            this.AndFormat = "{0} and {1}";
            this.AndFilterCollectionFilterFormat = "{0}";
            this.AndFilterCollectionPrefix = "(";
            this.AndFilterCollectionSuffix = ")";
            this.AndFilterCollectionOperator = " and ";
            this.StartsWithFormat = "startswith({0}, {1}) eq true";
            this.PropertyFormat = "{0}";
            this.ValueFormat = "{0}";
            this.IsNullFormat = "{0} eq null";
            this.EndsWithFormat = "endswith({0}, {1}) eq true";
            this.TextFormat = "'{0}'";
            this.MemoFormat = "'{0}'";
            this.NumberFormat = "{0}";
            this.DecimalFormat = "{0}";
            this.AutonumberFormat = "{0}";
            this.YesNoFormat = "{0}";
            this.YesNoFormatProvider = new ServiceSDK.Objects.SqlBoolean();
            this.DateTimeFormat = "datetime'{0}'";
            this.DateTimeFormatProvider = new ServiceSDK.Objects.SqlDate();
            this.ImageFormat = "'{0}'";
            this.FileFormat = "'{0}'";
            this.HyperLinkFormat = "{0}";
            this.MultiValueFormat = "'{0}'";
            this.AutoGuidFormat = "guid'{0}'";
            this.GuidFormat = "guid'{0}'";
            this.UseValueFormat = false;
            this.TextFormatProvider = new ODataTextFormatProvider();
        }
    }
}
