using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using System.Xml;
using SourceCode.Xml;
using System.IO;

namespace SourceCode.Security.UserRoleManager.Management.UserRoleCriteria
{
    /// <summary>
    /// Regular SQL conditions
    /// </summary>
	[Serializable]
    public class RegularFilter
    {
        public enum FilterCondition
        {
            AND,
            OR
        }

        private FilterCondition condition;
        public FilterCondition Condition
        {
            get { return condition; }
            set { condition = value; }
        }

		#region "Parse Expression"

		/// <summary>
		/// Parses an expression, crazy wowsers
		/// </summary>
		public static RegularFilter ParseExpression(string expression, FilterCondition condition, string Qualifiedname)
		{
			// Blank means no operator was recognised, and the method then returns null rather than
			// a filter.
			Comparison comp = Comparison.Blank;
			RegularFilter search = null;
			int index = 0;
			string lowerExp = expression.ToLower();

			// Symbolic operators are tested before keywords, and two-character symbols before
			// their one-character prefixes. '<>' must come first because it contains both '<' and
			// '>'.
			if (lowerExp.Contains("<>"))
			{
				comp = Comparison.NotEquals;
				index = lowerExp.IndexOf("<");
			}
			else if (lowerExp.Contains(">=") || lowerExp.Contains("> ="))
			{
				// Also accepts '> =' with a space; in either form the column name ends at the '>'.
				comp = Comparison.GreaterOrEquals;
				index = lowerExp.IndexOf(">");
			}
			else if (lowerExp.Contains("<=") || lowerExp.Contains("< ="))
			{
				comp = Comparison.LessOrEquals;
				index = lowerExp.IndexOf("<");
			}
			else if (lowerExp.Contains("<"))
			{
				comp = Comparison.LessThan;
				index = lowerExp.IndexOf("<");
			}
			else if (lowerExp.Contains(">"))
			{
				comp = Comparison.GreaterThan;
				index = lowerExp.IndexOf(">");
			}
			else if (lowerExp.Contains("="))
			{
				comp = Comparison.Equals;
				index = lowerExp.IndexOf("=");
			}
			else if (lowerExp.Contains(" not like "))
			{
				// ' not like ' is tested before ' like ', which it contains, and ' is not ' is
				// likewise tested before ' is '.
				comp = Comparison.NotLike;
				index = lowerExp.IndexOf(" not like ");
			}
			else if (lowerExp.Contains(" like "))
			{
				comp = Comparison.Like;
				index = lowerExp.IndexOf(" like ");
			}
			else if (lowerExp.Contains(" is not "))
			{
				comp = Comparison.IsNot;
				index = lowerExp.IndexOf(" is not ");
			}
			else if (lowerExp.Contains(" is "))
			{
				comp = Comparison.Is;
				index = lowerExp.IndexOf(" is ");
			}

			// Good match
			if (comp != Comparison.Blank)
			{
				// The column is the trimmed text before the operator, e.g. "Age >= 18" gives index
				// 4 and column "Age".
				string fullColumnName = expression.Substring(0, index).Trim();
				string opString = GetComparisonOperator(comp);
				// The value is the trimmed text that follows the operator, e.g. "Name like 'bob%'"
				// gives "'bob%'".
				string columnValue = TextAfterOperator(expression.Substring(index), opString);

				search = new RegularFilter();
				search.ColumnName = fullColumnName;
				search.Comparison = comp;
                search.condition = condition;
				search.ParameterValue = columnValue;
			}

			// Null when no operator was found in the expression.
			return search;
		}

		private static string TextAfterOperator(string text, string op)
		{
			int pos = 0;
			foreach (char c in op)
			{
				if (c == ' ') continue;
				while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
				pos++;
			}
			return text.Substring(Math.Min(pos, text.Length)).Trim();
		}

		#endregion

		public static string GetComparisonOperator(Comparison comp)
		{
			// Equals and any comparison not listed fall through to " = ". Each result is padded
			// with spaces so it can sit directly between a column and a value.
			string ret = " = ";
			switch (comp)
			{
				case Comparison.Blank: ret = " "; break;
				case Comparison.GreaterThan: ret = " > "; break;
				case Comparison.GreaterOrEquals: ret = " >= "; break;
				case Comparison.LessThan: ret = " < "; break;
				case Comparison.LessOrEquals: ret = " <= "; break;
				case Comparison.Like: ret = " LIKE "; break;
				case Comparison.NotEquals: ret = " <> "; break;
				case Comparison.NotLike: ret = " NOT LIKE "; break;
				case Comparison.Is: ret = " IS "; break;
				case Comparison.IsNot: ret = " IS NOT "; break;
			}
			return ret;
		}

        private string tableName;
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Each new filter gets its own Guid unless one is assigned.
        /// </summary>
        private Guid guid = Guid.NewGuid();
        public Guid GUID
        {
            get { return guid; }
            set { guid = value; }
        }
        

        private string columnName;
        public string ColumnName
        {
            get { return columnName; }
            set { columnName = value; }
        }


        private Comparison comp;
        public Comparison Comparison
        {
            get { return comp; }
            set { comp = value; }
        }

        private object paramValue;
        public object ParameterValue
        {
            get { return paramValue; }
            set { paramValue = value; }
        }

        private string parameterName;
        public string ParameterName
        {
            // Falls back to ColumnName while no parameter name has been assigned.
            get { return parameterName == null ? ColumnName.ToString() : parameterName; }
            set { parameterName = value; }
        }

        private DbType dbType;
        public DbType DbType
        {
            get { return dbType; }
            set { dbType = value; }
        }
    }

    [Serializable]
    public class CriteriaTable
    {
        private string _tablename;
        private CriteriaColumnCollection columns;
        private string qualifiedName;
   
        #region "Constructor"
        public CriteriaTable(string TableName,Stream rsrc)
        {
            // The searchable columns come only from the XML stream; FullQualifiedName is left
            // unset.
            _tablename = TableName;
            if (this.Columns == null)
            {
                this.Columns = CriteriaColumnCollection.GetSearchColumns(rsrc);
            }
        }

        #endregion

        #region "Public properties"

        /// <summary>
        /// Name of associated table for the criteria
        /// </summary>
        public string TableName
        {
            get
            {
                return _tablename;
            }
            set
            {
                _tablename = value;
            }
        }


        /// <summary>
        /// Gest or Sets the Searchable fields available in a table
        /// </summary> 
        public CriteriaColumnCollection Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
            }
        }

        
        public string FullQualifiedName
        {
            get
            {
                return qualifiedName;
            }
            set
            {
                qualifiedName = value;
            }
        }

        /// <summary>
        /// Indexer Enumeration, finds hard coded values in columns
        /// </summary>
        public CriteriaColumn this[int EnumID]
        {
            get
            {
                // Returns the first column with a matching EnumValue, or null if none matches.
                // Columns that never set EnumValue hold 0, so looking up 0 returns the first of
                // them.
                CriteriaColumn cols = null;
                foreach (CriteriaColumn item in Columns)
                {
                    if (item.EnumValue == EnumID)
                    {
                        cols = item;
                        break;
                    }
                }
                return cols;
            }
        }


        /// <summary>
        /// Indexer by name, finds hard coded values in columns
        /// </summary>
        public CriteriaColumn this[string ColumnName]
        {
            get
            {
                // Each column is tested on its display Name and then on its Actual name, with both
                // sides trimmed. The first column matching either one wins, and null is returned
                // when none matches.
                CriteriaColumn cols = null;
                foreach (CriteriaColumn item in Columns)
                {
                    if (Utility.IsMatch(item.Name.Trim(), ColumnName.Trim()))
                    {
                        cols = item;
                        break;
                    }
                    if (Utility.IsMatch(item.Actual.Trim(), ColumnName.Trim()))
                    {
                        cols = item;
                        break;
                    }
                }
                return cols;
            }
        }
        #endregion
    }


    [Serializable]
    public class CriteriaColumnCollection : List<CriteriaColumn>
    {
        /// <summary>
        /// Gets a Collection of serach fields in a Object Collection
        /// </summary> 
        public static CriteriaColumnCollection GetSearchColumns(Stream rsrc)
        {
            // The stream must hold a complete serialized CriteriaColumnCollection document
            // starting at its current position.
            TextReader rdr = new StreamReader(rsrc);
            XmlSerializer ser = new XmlSerializer(typeof(CriteriaColumnCollection));
            return (CriteriaColumnCollection)ser.Deserialize(rdr);
        }
    }
    
    /// <summary>
    /// Represents a Col
    /// </summary>
    [Serializable]
    public class CriteriaColumn
    {
        #region "Operator Gamer Class"

        

        protected OperatorSearch gammer;
        protected Predicate<Operator> filterByName;
        #endregion

        #region code to help serialize the search fields to a file
        /// <summary>
        /// deserializes a xml column string into a column object
        /// </summary>
        public static CriteriaColumn DeserializeColumnScheme(string QueryXML)
        {
            // QueryXML must hold only the inner elements of a column. This wraps them in a
            // CriteriaColumn root with the xsi and xsd namespaces so the serializer reads a whole
            // document.
            QueryXML = "<CriteriaColumn xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">" + QueryXML + "</CriteriaColumn>";
            using (XmlReader rdr = QueryXML.CreateXmlReader(false))           
            {
               XmlSerializer ser = new XmlSerializer(typeof(CriteriaColumn));
               return (CriteriaColumn)ser.Deserialize(rdr);
            }
        }

        #endregion


		#region "Resolve Enumeration"

		public static RegularFilter.FilterCondition ResolveCondition(string Field)
		{
			// Enum.Parse is case-sensitive here, so Field must be exactly "AND" or "OR" (or a
			// numeric value). Any other text throws ArgumentException.
			return (RegularFilter.FilterCondition)Enum.Parse(typeof(RegularFilter.FilterCondition), Field);
		}
		#endregion

        /// <summary>
        /// Gets the actual operator used for the query (field = value), assumes and sets '=' when it cannot find the operator
        /// </summary>
        public Comparison GetActualOperator(string Name)
        {
            // Operators are matched by name first, then by actual comparison. If neither matches,
            // the result is Equals when the column offers Equals and Like otherwise.
            Operator filterOperator = null;
            gammer = new OperatorSearch(Name);
            
            // Search by name
            filterByName = new Predicate<Operator>(gammer.FilterByOperatorName);
            filterOperator = this.Operators.Find(filterByName);
            if (filterOperator != null)
                return filterOperator.Actual;
 
            // Search by actual
            filterByName = new Predicate<Operator>(gammer.FilterByOperatorActual);
            filterOperator = this.Operators.Find(filterByName);
            if (filterOperator != null)
                return filterOperator.Actual;

            // Reached only when Name matched no operator.
            foreach (Operator op in this.Operators)
            {
                if (op.Actual == Comparison.Equals)
                { return Comparison.Equals; }            
            }
        return Comparison.Like;
        }


        /// <summary>
        /// Finds any pre / post additions for operators 
        /// STARTS WITH(argument) = STARTS,'argument+'
        /// CONTAINS(argument) = '%argument+'
        /// ENDS WITH(argument) = '%argument'
        /// </summary>
        public object FindOperatorAddOn(Comparison OperatorName,object InputValue)
        {
            // Only the first operator whose Actual equals OperatorName is used; if none matches,
            // InputValue comes back unchanged.
            foreach (Operator op in this.Operators)
            {
                if (OperatorName == op.Actual)
                {

                    // Post is appended before Pre is prepended, so both wrap the original value.
                    // For example, Pre "%" and Post "%" turn "bob" into "%bob%". Either addition
                    // turns the result into a string.
                    if (op.Post != null)
                        InputValue = InputValue + op.Post;

                    if (op.Pre != null)
                        InputValue = op.Pre + InputValue;

                    return InputValue;
                }
            }
            return InputValue;
        }
        #region "Constructor"
        /// <summary>
        /// Represents a regular, freetext column that isn't mapped to a reference type
        /// </summary>
        public CriteriaColumn(string DisplayName, string DataName)
        {
            this._dataName = DataName;
            this._displayname = DisplayName;
        }

        /// <summary>
        /// Represents a regular, column that isn't mapped to a reference type
        /// </summary>
        public CriteriaColumn(string DisplayName, string DataName, Operators Comparisons)
        {
            this._dataName = DataName;
            this._displayname = DisplayName;
            this._operators = Comparisons;
            this._lookUps = this.LookUpValues;
        }

        public CriteriaColumn(string DisplayName, string DataName, Operators Comparisons, LookUpValues Lookups)
        {
            this._dataName = DataName;
            this._displayname = DisplayName;
            this._operators = Comparisons;
            this._lookUps = Lookups;
           
        }

        public CriteriaColumn(string DisplayName, string DataName, Operators Comparisons, DbType DataType)
        {
            this._dataName = DataName;
            this._displayname = DisplayName;
            this._operators = Comparisons;
            this._lookUps = this.LookUpValues;
            this._dataType = DataType;
        }

        public CriteriaColumn(string DisplayName, string DataName, Operators Comparisons, LookUpValues Lookups, DbType DataType)
        {
            this._dataName = DataName;
            this._displayname = DisplayName;
            this._operators = Comparisons;
            this._lookUps = Lookups;
            this._dataType = DataType;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build columns from XML.
        /// </summary>
        public CriteriaColumn()
        {
        }
        #endregion

        #region "Public properties"
        private string _dataName;
        private DbType _dataType;
        private string _displayname;
        private Operators _operators;
        private LookUpValues _lookUps;
        private string _resolvertype;
        private string _lookupresolver;
        private string _operatorresolver;
        private bool _IsVisible;
        private bool _isDefaultOrder;
        private int _enumValue;
        private bool _radioType;
        //Custom SQL Statement
        private string _SQLName = string.Empty;

        /// <summary>
        /// Both default to true, so columns whose XML omits these elements can be quick-searched
        /// and filtered.
        /// </summary>
        private bool _canQuickSearch = true;
        private bool _canFilter = true;
        /// <summary>
        /// Data type of actual Data column.
        /// This is used to resolve lookup, i.e internal enum of actual data 
        /// </summary> 
        public DbType DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                this._dataType = value;
            }
        }

        /// <summary>
        /// Display name of Search columns, the human readable format
        /// </summary> 
        public string Name
        {
            get
            {
                return _displayname;
            }
            set
            {
                _displayname = value;
            }
        }

        /// <summary>
        /// The name of the column in the Database, use this as reference name
        /// </summary>
        public string Actual
        {
            get
            {
                return _dataName;
            }
            set
            {
                _dataName = value;
            }
        }

        /// <summary>
        /// The search operations available for a field, used to compile the WHERE clause
        /// </summary>
        public Operators Operators
        {
            get
            {
                return _operators;
            }
            set
            {
                _operators = value;
            }
        }

        /// <summary>
        /// The Type of the Hardcoded LookupValue of the column
        /// The value here is a class name generated through code gen if used
        /// Class should have the same name as the column, pluraled.
        /// i.e. Status column should have a type of Statuses
        /// </summary>
        public string ResolverType
        {
            get
            {
                return _resolvertype;
            }
            set
            {
                _resolvertype = value;
            }
        }

        /// <summary>
        /// The ClassName of the Hardcoded LookupValue of the column
        /// The value here is a class name generated through code gen if used
        /// Class should have the same name as the column, pluraled.
        /// i.e. Status column should have a type of Statuses
        /// </summary>
        public string LookUpValueResolver
        {
            get
            {
                return _lookupresolver;
            }
            set
            {
                _lookupresolver = value;
            }
        }

        /// <summary>
        /// The ClassName of the Hardcoded LookupValue of the column
        /// The value here is a class name generated through code gen if used
        /// Class should have the same name as the column, pluraled.
        /// i.e. Status column should have a type of Statuses
        /// </summary>
        public string OperatorResolver
        {
            get
            {
                return _operatorresolver;
            }
            set
            {
                _operatorresolver = value;
            }
        }

        #region Lookups Values

        public LookUpValues LookUpValues
        {
            get
            {
                return _lookUps;
            }
            set
            {
                _lookUps = value;
            }
        }
        #endregion

        /// <summary>
        /// When set to true on design time, this property will show this column in the default list layout at run time.
        /// </summary> 
        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
            }
        }

        /// <summary>
        /// When set to true on design time, this property will show search by this column by default 
        /// </summary> 
        public bool IsDefaultOrder
        {
            get
            {
                return _isDefaultOrder;
            }
            set
            {
                _isDefaultOrder = value;
            }
        }

        /// <summary>
        /// When set to true on design time, this property will allow quick search
        /// </summary> 
        public bool CanQuickSearch
        {
            get
            {
                return _canQuickSearch;
            }
            set
            {
                _canQuickSearch = value;
            }
        }

        /// <summary>
        /// When hsould be used to filter. I.e, is a freetext columns or a calculated column
        /// </summary> 
        public bool CanFilter
        {
            get
            {
                return _canFilter;
            }
            set
            {
                _canFilter = value;
            }
        }
        #region "Enum Value"
        /// <summary>
        /// When set, defined the internal value of an Enum.
        /// i.e, if the enum for record type is { None = -2, CoveringNote = 0, Correspondence = 8, Memo = 18, MultipleAttachments = 19, Outgoing = 9, SecurityOutGoing = 255 }
        /// Then the enum of a record will be set as 8 for a record type of Correspondence, etc
        /// </summary>
        public int EnumValue
        {
            get
            {
                return _enumValue;
            }
            set
            {
                _enumValue = value;
            }
        }
        #endregion

        #region "Enum indicator"
        /// <summary>
        /// Gets or Sets a value to determine if this column has a hardcoded type to it. Used for a radio button.
        /// </summary>
        public bool IsRadioType
        {
            get
            {
                return _radioType;
            }
            set
            {
                _radioType = value;
            }
        }
        #endregion

        #region "Custom logic SQL Statement"
        /// <summary>
        /// Get or Set a Custom SQL Statement for this criteria
        /// </summary>
        public string SQLName
        {
            get
            {
                return _SQLName;
            }
            set
            {
                _SQLName = value;
            }
        }
        #endregion
        #endregion

        #region "methods for Value Resolution"

        #region "resolve enum"
        public static object GetResolverByType(object Value, string EnumResolver,string ResolverType)
        {
            // EnumResolver must be a type name that Type.GetType can resolve. Value's text is
            // parsed as one of that enum's names or numbers.
            if (Type.GetType(EnumResolver) != null)
            {
                object b = Enum.Parse(Type.GetType(EnumResolver), Value.ToString());
                // The parsed enum member is converted to the ResolverType, e.g. to its number when
                // ResolverType names an integer type. Convert.ChangeType throws when ResolverType
                // cannot be resolved.
                return Convert.ChangeType(b, Type.GetType(ResolverType));
            }
            else
            {
                throw new Exception("There is no lookup named '" + Value + "' in assemby " + EnumResolver);
            }
        }

        #endregion

        #region "Resolve Comparison"

        public static Comparison ResolveComparison(string Field)
        {
            return (Comparison)Enum.Parse(typeof(Comparison), Field);
        }
        #endregion

        #region "resolve date"
        /// <summary>
        /// Evaluates a date type such as today, yesterday, this week, last month. 
        /// Else, will return the current date.
        /// If AddTime is set, the time is included in the formatted result.
        /// For columns that are not dates, the lookup value is resolved when a resolver is set, else the value is returned as supplied.
        /// </summary>
        public object ResolveValue(object Value, bool AddTime)
        {  
            // Date columns return from the keyword branch below, so LookUpValueResolver is never
            // consulted for them. Only DbType.Date triggers the keywords; DbType.DateTime values
            // go on to lookup resolution.
            bool iShouldReturn = false;
            string assemblyName = "";
            string resolverType = "";

            //resolve the hardcoded dates (today, etc) if this is a date type
            if (this.DataType == DbType.Date)
            {
                //resolve today hardcoded value
                DateTime val = System.DateTime.Today.Date;
                // Keywords must match exactly, including case and spacing. Any other text, even a
                // literal date, leaves today's date at midnight.
                switch (Value.ToString())
                {
                    case "Begin Today":
                        //Today, today, 0:00
                        val = new DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, System.DateTime.Today.Day, 0, 0, 0);
                        break;
                    case "End Today":
                        //Today, today, 23:59:59
                        val = new DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, System.DateTime.Today.Day, 23, 59, 59);
                        break;
                    case "Begin Yesterday":
                        //Yesterday, 0:00
                        val = System.DateTime.Today.Date.AddDays(-1);
                        val = new DateTime(val.Year, val.Month, val.Day, 0, 0, 0);
                        break;
                    case "End Yesterday":
                        //Yesterday, 23:59:59
                        val = System.DateTime.Today.Date.AddDays(-1);
                        val = new DateTime(val.Year, val.Month, val.Day, 23, 59, 59);
                        break;
                    case "Begin This Week":
                        //week of year, beginning monday 0:00
                        double incrementi = 0;
                        // Each offset is the number of days back to Monday, so a Sunday belongs to
                        // the week that began six days earlier. On a Wednesday the offset is -2.
                        switch (DateTime.Today.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                incrementi = 0;
                                break;
                            case DayOfWeek.Tuesday:
                                incrementi = -1;
                                break;
                            case DayOfWeek.Wednesday:
                                incrementi = -2;
                                break;
                            case DayOfWeek.Thursday:
                                incrementi = -3;
                                break;
                            case DayOfWeek.Friday:
                                incrementi = -4;
                                break;
                            case DayOfWeek.Saturday:
                                incrementi = -5;
                                break;
                            case DayOfWeek.Sunday:
                                incrementi = -6;
                                break;
                        }
                        DateTime mono = System.DateTime.Today.AddDays(incrementi);
                        val = new DateTime(mono.Year, mono.Month, mono.Day, 0, 0, 0);
                        break;
                    case "End This Week":
                        //week of year, ending sunday 23:59:59
                        incrementi = 0;
                        // Each offset is the number of days forward to Sunday; on a Wednesday it
                        // is +4.
                        switch (DateTime.Today.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                incrementi = +6;
                                break;
                            case DayOfWeek.Tuesday:
                                incrementi = +5;
                                break;
                            case DayOfWeek.Wednesday:
                                incrementi = +4;
                                break;
                            case DayOfWeek.Thursday:
                                incrementi = +3;
                                break;
                            case DayOfWeek.Friday:
                                incrementi = +2;
                                break;
                            case DayOfWeek.Saturday:
                                incrementi = +1;
                                break;
                            case DayOfWeek.Sunday:
                                incrementi = 0;
                                break;
                        }
                        DateTime sunday = System.DateTime.Today.AddDays(incrementi);
                        val = new DateTime(sunday.Year, sunday.Month, sunday.Day, 23, 59, 59);
                        break;
                    case "Begin Last Week":
                        //last week, beginning monday 0:00
                        incrementi = 0;
                        switch (DateTime.Today.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                incrementi = 0;
                                break;
                            case DayOfWeek.Tuesday:
                                incrementi = -1;
                                break;
                            case DayOfWeek.Wednesday:
                                incrementi = -2;
                                break;
                            case DayOfWeek.Thursday:
                                incrementi = -3;
                                break;
                            case DayOfWeek.Friday:
                                incrementi = -4;
                                break;
                            case DayOfWeek.Saturday:
                                incrementi = -5;
                                break;
                            case DayOfWeek.Sunday:
                                incrementi = -6;
                                break;
                        }
                        // Seven days before this week's Monday, e.g. on a Monday this is 7 days
                        // back.
                        mono = System.DateTime.Today.AddDays(incrementi-7);
                        val = new DateTime(mono.Year, mono.Month, mono.Day, 0, 0, 0);
                        break;
                    case "End Last Week":
                        //last week, ending sunday 23:59:59
                        incrementi = 0;
                        switch (DateTime.Today.DayOfWeek)
                        {
                            case DayOfWeek.Monday:
                                incrementi = 6;
                                break;
                            case DayOfWeek.Tuesday:
                                incrementi = 5;
                                break;
                            case DayOfWeek.Wednesday:
                                incrementi = 4;
                                break;
                            case DayOfWeek.Thursday:
                                incrementi = 3;
                                break;
                            case DayOfWeek.Friday:
                                incrementi = 2;
                                break;
                            case DayOfWeek.Saturday:
                                incrementi = 1;
                                break;
                            case DayOfWeek.Sunday:
                                incrementi = 0;
                                break;
                        }
                        // Seven days before this week's Sunday, e.g. on a Monday 6 - 7 = -1, which
                        // is yesterday.
                        sunday = System.DateTime.Today.AddDays(incrementi-7);
                        val = new DateTime(sunday.Year, sunday.Month, sunday.Day, 23, 59, 59);
                        break;
                    case "Begin This Month":
                        //Month of year, 1st of this month, 0:00
                        val = new DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1, 0, 0, 0);
                        break;
                    case "End This Month":
                        //month of year, last day of this month, 23:59:59
                        val = new DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, System.DateTime.DaysInMonth(System.DateTime.Today.Year, System.DateTime.Today.Month), 23, 59, 59);
                        break;
                    case "Begin Last Month":
                        //month of year, 1st of last month, 0:00
                        sunday = System.DateTime.Today.AddMonths(-1);
                        val = new DateTime(sunday.Year, sunday.Month, 1, 0, 0, 0);
                        break;
                    case "End Last Month":
                        //month of year, last day of last month, 23:59:59
                        sunday = System.DateTime.Today.AddMonths(-1);
                        // DaysInMonth gives the true last day, e.g. 29 for a leap-year February.
                        val = new DateTime(sunday.Year, sunday.Month, System.DateTime.DaysInMonth(sunday.Year, sunday.Month), 23, 59, 59);
                        break;
                    default:
                        break;
                }
                // The return is whatever Utility.FormatDate produces from the date, not a
                // DateTime, and AddTime is passed on to it.
                return Utility.FormatDate(val, AddTime);   
            }

            //Resolve lookup value
            if (LookUpValueResolver != null)
            {
                // A resolver is used only when LookUpValueResolver is set; ResolverType then gives
                // the type to convert to.
                iShouldReturn = true;
                assemblyName = LookUpValueResolver;
                resolverType = ResolverType;
            }

            if (!iShouldReturn)
            {
                // Non-date columns without a resolver return the value exactly as supplied.
                return Value;
            }
            else
            {
                return GetResolverByType(Value,assemblyName,resolverType);
            }
        }
        #endregion
        #endregion
    }
}
