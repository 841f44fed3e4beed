/*
 * Declares three fixed reference values for a dynamic chart's data source, covering the category
 * axis, series and value axis, all sharing one namespace string.
 */
using SourceCode.Forms.Utilities.Design;

namespace SourceCode.Forms.Controls.Web.ControlPack.DynamicChartReferenceDeclaration
{
    /// <summary>
    /// Used for many purposes. (declare references, configure rules, etc.)
    /// </summary>
    public class RefAs : SFReferenceAs
    {
        public RefAs(string @namespace, string value) : base(@namespace, value)
        {
        }

        private const string NAMESPACE = "SourceCode.Forms.Controls.Web.ControlPack.Properties.ReferenceAs";

        /// <summary>
        /// nameof makes each value the field's own name, so renaming a field also changes the value
        /// it carries.
        /// </summary>
        public static readonly RefAs DynamicChartDataSourceCategoryAxis = new RefAs(NAMESPACE, nameof(DynamicChartDataSourceCategoryAxis));
        public static readonly RefAs DynamicChartDataSourceSeries = new RefAs(NAMESPACE, nameof(DynamicChartDataSourceSeries));
        public static readonly RefAs DynamicChartDataSourceValueAxis = new RefAs(NAMESPACE, nameof(DynamicChartDataSourceValueAxis));
    }
}
