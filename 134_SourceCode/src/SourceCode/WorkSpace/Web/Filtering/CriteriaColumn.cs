using System;
using System.Data;

namespace SourceCode.WorkSpace.Web.Filtering
{
    /// <summary>
    /// A column of a list grid: its Name (the server's column name), the Actual name of its data
    /// column, its type, whether it is shown, filtered and quick-searched, the resource key of its
    /// caption and its operators and look-up values.
    /// </summary>
    [Serializable]
    public class CriteriaColumn
    {
        public CriteriaColumn()
        {
            IsVisible = true;
            CanFilter = true;
            CanQuickSearch = true;
            Operators = new Operators();
            LookUpValues = new LookUpValues();
        }

        public string Name { get; set; }

        public string Actual { get; set; }

        public DbType DataType { get; set; }

        public bool IsVisible { get; set; }

        public bool CanFilter { get; set; }

        public bool CanQuickSearch { get; set; }


        public string ResourceName { get; set; }

        public Operators Operators { get; set; }

        public LookUpValues LookUpValues { get; set; }


    }
}
