using System;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Describes a BETWEEN range on one date column. CriteriaFilter turns it into SQL text,
    /// parameter declarations and parameter values.
    /// </summary>
    [Serializable]
    public class BetweenDateFilter
    {
        #region Properties
        private DateTime startDate;

        /// <summary>
        /// Gets / Sets the Start Date
        /// </summary>
        public DateTime StartDate
        {
            get
            {
                return this.startDate;
            }
            set
            {
                this.startDate = value;
            }
        }

        private DateTime endDate;

        /// <summary>
        /// Gets / Sets the End Date
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                return this.endDate;
            }
            set
            {
                this.endDate = value;
            }
        }


        private string columnName;

        /// <summary>
        /// Gets / Sets the Column Name in the Table
        /// </summary>
        public string ColumnName
        {
            get
            {
                return this.columnName;
            }
            set
            {
                this.columnName = value;
            }
        }

        /// <summary>
        /// Each instance gets its own guid when created.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        /// <summary>
        /// Gets / Sets the Unique Key for this Date Filter
        /// </summary>
        public Guid GUID
        {
            get
            {
                return this.guid;
            }
            set
            {
                this.guid = value;
            }
        }


        private string tableName;
        /// <summary>
        /// Gets / Sets the Table Name
        /// </summary>
        public string TableName
        {
            get
            {
                return this.tableName;
            }
            set
            {
                this.tableName = value;
            }
        }

        /// <summary>
        /// The condition joins this range to the clause before it. It is ignored when the range is
        /// the first clause in the WHERE.
        /// </summary>
        private RegularFilter.FilterCondition condition;

        /// <summary>
        /// Gets / Sets the Filter Condition(AND or OR)
        /// </summary>
        public RegularFilter.FilterCondition Condition
        {
            get
            {
                return this.condition;
            }
            set
            {
                this.condition = value;
            }
        }

        /// <summary>
        /// Parameter names are passed through PrefixParameter with "@" wherever they are written
        /// into SQL. The dictionary of values uses them as stored here.
        /// </summary>
        private string startParameterName;

        /// <summary>
        /// Gets / Sets this Start Parameter Name.
        /// </summary>
        public string StartParameterName
        {
            get
            {
                return this.startParameterName;
            }
            set
            {
                this.startParameterName = value;
            }
        }
        private string endParameterName;

        /// <summary>
        /// Gets / Sets this End Parameter Name.
        /// </summary>
        public string EndParameterName
        {
            get
            {
                return this.endParameterName;
            }
            set
            {
                this.endParameterName = value;
            }
        }
        #endregion
    }
}
