using System;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// Holds one filter entry. Only Expression is set by the constructor; the four string
    /// properties start as empty strings rather than null, and LeftField and RightField stay null
    /// until a caller assigns them.
    /// </summary>
    public class SPQueryListItem
    {
        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>
        /// The expression.
        /// </value>
        public string Expression
        {
            get;
            set;
        } 

        /// <summary>
        /// Gets or sets the logic.
        /// </summary>
        /// <value>
        /// The logic.
        /// </value>
        public string Logic
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the field.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the type of the value.
        /// </summary>
        /// <value>
        /// The type of the value.
        /// </value>
        public string ValueType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the left field of the query
        /// </summary>
        /// <value>
        /// The left field of the query
        /// </value>
        public Filter LeftField
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the right field of the query expression
        /// </summary>
        /// <value>
        /// The right field of the query expression
        /// </value>
        public Filter RightField
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPQueryListItem"/> class.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public SPQueryListItem(string expression)
        {
            // Expression is stored as given, so it may be null or empty; nothing here checks it.
            this.Expression = expression;
            // Starting these at string.Empty lets callers compare or concatenate them without null
            // checks.
            this.Logic = string.Empty;
            this.FieldName = string.Empty;
            this.ValueType = string.Empty;
            this.Value = string.Empty;
        }
    }
}
