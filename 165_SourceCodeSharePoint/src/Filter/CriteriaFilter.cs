using System;
using System.Collections.Generic;
using SourceCode.SharePoint.UI;

namespace SourceCode.SharePoint.Filter
{
    /// <summary>
    /// The query of a K2GridView: the named query, the page (PageIndex is a row offset), the sort
    /// and the where clauses the grid's filter boxes and quick search add, which the data layer
    /// reads to fetch one page of rows.
    /// </summary>
    [Serializable]
    public class CriteriaFilter
    {
        private readonly List<RegularFilter> _where = new List<RegularFilter>();

        public CriteriaFilter()
        {
            // The grid's own default page size, so the two agree until the grid sets its size.
            PageSize = 10;
        }

        public string QueryName { get; set; }

        public int PageSize { get; set; }

        public int PageIndex { get; set; }

        /// <summary>
        /// The column and direction the rows are sorted on, such as "Folio DESC"; empty when unsorted.
        /// </summary>
        public string OrderBy { get; private set; }

        public IList<RegularFilter> Where
        {
            get { return _where.AsReadOnly(); }
        }

        /// <summary>
        /// Adds a clause on the field's column, joined to the one before by AND.
        /// </summary>
        public CriteriaFilter AddWhere(K2TemplateField field, Comparison comparison, object value)
        {
            return AddWhere(string.Empty, field, comparison, value, RegularFilter.FilterCondition.AND);
        }

        public CriteriaFilter AddWhere(string section, K2TemplateField field, Comparison comparison, object value, RegularFilter.FilterCondition condition)
        {
            _where.Add(new RegularFilter(section, ColumnOf(field), field.DBType, comparison, value, condition));
            return this;
        }

        /// <summary>
        /// Sorts on the field's column; the direction is a SortDirection name (Ascending or
        /// Descending). A new sort replaces the one before.
        /// </summary>
        public CriteriaFilter ORDER_BY(K2TemplateField field, string sortDirection)
        {
            string column = string.IsNullOrEmpty(field.SortExpression) ? ColumnOf(field) : field.SortExpression;
            OrderBy = column + (string.Equals(sortDirection, "Descending", StringComparison.OrdinalIgnoreCase) ? " DESC" : " ASC");
            return this;
        }

        /// <summary>
        /// A field filters on its filter expression, or on its data field where it has none.
        /// </summary>
        private static string ColumnOf(K2TemplateField field)
        {
            return string.IsNullOrEmpty(field.FilterExpression) ? field.DataField : field.FilterExpression;
        }
    }
}
