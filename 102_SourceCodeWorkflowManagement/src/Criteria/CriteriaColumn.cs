using System;
using System.Data;

namespace SourceCode.Workflow.Management.Criteria
{
    /// <summary>
    /// A searchable column: its display Name, the Actual name that parameter names are made of,
    /// the SQLName written into the WHERE and ORDER BY text, its type, the fields enum value it
    /// stands for and the operators it offers.
    /// </summary>
    [Serializable]
    public class CriteriaColumn
    {
        private string name;
        private string actual;
        private string sqlName = string.Empty;
        private DbType dataType;
        private int enumValue;
        private Operators operators = new Operators();
        private string lookUpValueResolver;
        private string resolverType;

        public CriteriaColumn()
        {
        }

        public CriteriaColumn(string displayName, string dataName)
        {
            name = displayName;
            actual = dataName;
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Actual
        {
            get { return actual; }
            set { actual = value; }
        }

        public string SQLName
        {
            get { return sqlName; }
            set { sqlName = value; }
        }

        public DbType DataType
        {
            get { return dataType; }
            set { dataType = value; }
        }

        public int EnumValue
        {
            get { return enumValue; }
            set { enumValue = value; }
        }

        public Operators Operators
        {
            get { return operators; }
            set { operators = value; }
        }

        /// <summary>
        /// Assembly-qualified name of the enum that turns a value's text into the stored number.
        /// </summary>
        public string LookUpValueResolver
        {
            get { return lookUpValueResolver; }
            set { lookUpValueResolver = value; }
        }

        /// <summary>
        /// The type the resolved enum member is converted to, e.g. System.Int32.
        /// </summary>
        public string ResolverType
        {
            get { return resolverType; }
            set { resolverType = value; }
        }

        /// <summary>
        /// "AND", "OR" or the name of another condition, in exact case.
        /// </summary>
        public static RegularFilter.FilterCondition ResolveCondition(string condition)
        {
            return (RegularFilter.FilterCondition)Enum.Parse(typeof(RegularFilter.FilterCondition), condition);
        }

        /// <summary>
        /// The comparison of the operator named so, by its label or its comparison's name, in any
        /// case. An unknown name gives Equals when the column offers Equals, else Like.
        /// </summary>
        public Comparison GetActualOperator(string operatorName)
        {
            OperatorSearch search = new OperatorSearch(operatorName);
            Operator found = operators.Find(search.FilterByOperatorName) ?? operators.Find(search.FilterByOperatorActual);
            if (found != null)
            {
                return found.Actual;
            }

            return operators.Exists(op => op.Actual == Comparison.Equals) ? Comparison.Equals : Comparison.Like;
        }

        /// <summary>
        /// Wraps the value in the Pre and Post text of the first operator with this comparison,
        /// e.g. "%" and "%" for a contains search; without such an operator the value is unchanged.
        /// </summary>
        public object FindOperatorAddOn(Comparison comparison, object value)
        {
            Operator found = operators.Find(op => op.Actual == comparison);
            if (found == null)
            {
                return value;
            }

            if (found.Post != null)
            {
                value = value + found.Post;
            }

            if (found.Pre != null)
            {
                value = found.Pre + value;
            }

            return value;
        }

        /// <summary>
        /// For a Date column the period keywords ("Begin Today", "End Last Week", ...) give the
        /// bound as culture text, with its time when addTime is set; any other text gives today.
        /// Weeks run from Monday to Sunday. Another column with a LookUpValueResolver turns the
        /// member name or number into the ResolverType; else the value comes back unchanged.
        /// </summary>
        public object ResolveValue(object value, bool addTime)
        {
            if (dataType == DbType.Date)
            {
                DateTime today = DateTime.Today;
                DateTime monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
                DateTime firstOfMonth = new DateTime(today.Year, today.Month, 1);
                TimeSpan lastSecond = new TimeSpan(23, 59, 59);
                DateTime date = today;
                switch (value.ToString())
                {
                    case "End Today": date = today + lastSecond; break;
                    case "Begin Yesterday": date = today.AddDays(-1); break;
                    case "End Yesterday": date = today.AddDays(-1) + lastSecond; break;
                    case "Begin This Week": date = monday; break;
                    case "End This Week": date = monday.AddDays(6) + lastSecond; break;
                    case "Begin Last Week": date = monday.AddDays(-7); break;
                    case "End Last Week": date = monday.AddDays(-1) + lastSecond; break;
                    case "Begin This Month": date = firstOfMonth; break;
                    case "End This Month": date = firstOfMonth.AddMonths(1).AddDays(-1) + lastSecond; break;
                    case "Begin Last Month": date = firstOfMonth.AddMonths(-1); break;
                    case "End Last Month": date = firstOfMonth.AddDays(-1) + lastSecond; break;
                }

                return addTime ? date.ToString() : date.ToShortDateString();
            }

            if (lookUpValueResolver == null)
            {
                return value;
            }

            Type resolver = Type.GetType(lookUpValueResolver);
            if (resolver == null)
            {
                throw new Exception("There is no lookup named '" + value + "' in assembly " + lookUpValueResolver);
            }

            return Convert.ChangeType(Enum.Parse(resolver, value.ToString()), Type.GetType(resolverType));
        }
    }
}
