/*
 * Serializable building blocks for query criteria: a date-range filter, lookup values, comparison
 * operators, ORDER BY clauses, typed lists of each, and small predicate classes for searching
 * lists. Setters for column and parameter names pass values through Utility escaping, so the
 * stored text is always the escaped form. Operator and CriteriaCollection convert to and from XML
 * strings with XmlSerializer. CriteriaCollection adds its UserDefinedName as a root attribute
 * after serializing and reads it back before deserializing. OrderBy instances come from its static
 * factories, whose OrderString values TrimDirective can shorten for joining.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
namespace SourceCode.Workflow.Management.Criteria
{
	#region BETWEEN DATE FILTER
    [System.Serializable]
	public class BetweenDateFilter
	{
		DateTime startDate;
        public DateTime StartDate
		{ 
			get{ 
				return startDate; 
			}
			set{ 
				startDate = value;
			}
		} 

		DateTime endDate;
        public DateTime EndDate
		{ 
			get{ 
				return endDate; 
			}
			set{ 
				endDate = value;
			}
		} 
		/// <summary>
		/// Defaults to -1 as "not placed". XmlIgnore keeps it out of serialized XML, so a
		/// deserialized filter is back at -1. GetItemByPosition matches on this value.
		/// </summary>
		private int position = -1;
		[XmlIgnore]
		public int Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
			}
		}
		
		string columnName;
		public string ColumnName
		{
			get{ 
				return columnName; 
			}
			set{ 
				// The escaped value is what the getter returns, so reading and re-assigning
				// escapes the text a second time.
				columnName = Utility.EscapeSQLColumnName(value);
			}
		}
		/// <summary>
		/// Each new instance gets a fresh Guid. Deserialization replaces it through the setter with
		/// the stored one.
		/// </summary>
		System.Guid guid = System.Guid.NewGuid();
		public Guid GUID
		{
			get{ 
				return guid; 
			}
			set{ 
				guid = value;
			}
		} 
        string tableName;
        public string TableName
		{
			get{ 
				return tableName; 
			}
			set{ 
				tableName = value;
			}
		} 
		RegularFilter.FilterCondition condition;
		public RegularFilter.FilterCondition Condition
		{
			get{ 
				return condition; 
			}
			set{ 
				condition = value; 
			}
		}
		string startParameterName;
		public string StartParameterName
		{
			get
			{
				return startParameterName;
			}
			set
			{
				// Stored escaped, the same way as EndParameterName.
				startParameterName = Utility.EscapeSQLParameterName(value);
			}
		}
		string endParameterName;
		public string EndParameterName
		{
			get
			{
				return endParameterName;
			}
			set
			{
				endParameterName = Utility.EscapeSQLParameterName(value);
			}
		}

		public  BetweenDateFilter(){}
	}
	#endregion
	#region LOOK UP COLLECTION
    [System.Serializable]
	public class LookUpValues : List<LookUpValue>
	{
        public LookUpValues() { }
	}
	#endregion
	#region LOOK UP VALUE
    [System.Serializable]
	public class LookUpValue
	{
		// No Name Space Included because we get the Defs file externally from a single method
		object _lookupvalue;
		string _lookupitem;
		public LookUpValue(){}
		/// <summary>
		/// Takes an int but stores it in an object field. The LookupValue setter accepts any
		/// object.
		/// </summary>
		public LookUpValue(int LookupValue, string LookupItem)
		{
			this._lookupvalue = LookupValue;
			this._lookupitem = LookupItem;
		}
		public object LookupValue
		{
			get{ return this._lookupvalue; }
			set{ this._lookupvalue = value;}
		}
		public string Name
		{
			get { return this._lookupitem; }
			set { this._lookupitem = value; }
		}
	}
	#endregion
	#region OPERATORS COLLECTION
    [System.Serializable]
	public class Operators : List<Operator>
	{
		public Operators(){}
	}
	#endregion
	#region OPERATOR
    [System.Serializable]
	public class Operator
	{
		Comparison _comparison;
		string _compareItem;
		string _uiType;
		string _pre;
		string _post;
		/// <summary>
		/// Serializes this operator into an XML string through a StringWriter.
		/// DeserializeGUIComparison reverses it.
		/// </summary>
		public string SerializeGUIComparison()
		{
			using (StringWriter tw = new StringWriter())
			{
				XmlSerializer ser = new XmlSerializer(typeof(Operator));
				try
				{
					ser.Serialize(tw, this);
					return tw.ToString();
				}
				finally
				{
					ser = null;
				}
			}
		}

		/// <summary>
		/// XmlSerializer throws InvalidOperationException when QueryXML is not a valid Operator
		/// document.
		/// </summary>
		public static Operator DeserializeGUIComparison(string QueryXML)
		{
			using (StringReader rdr = new StringReader(QueryXML))
			{
				XmlSerializer ser = new XmlSerializer(typeof(Operator));
				try
				{
					return (Operator) ser.Deserialize(rdr);
				}
				finally
				{
					ser = null;
				}
			}
		}
		public Operator(){}

		public Operator(Comparison CompareValue, string CompareItem)
		{
			this._compareItem = CompareItem;
			this._comparison = CompareValue;
		}
		public Comparison Actual
		{
			get { return this._comparison; }
			set { this._comparison = value; }
		}
		public string Name
		{
			get { return this._compareItem; }
			set { this._compareItem = value; }
		}
		public string UIType
		{
			get { return this._uiType; }
			set { this._uiType = value; }
		}
		// UI = TEXT >> PRE[LOOKUP]
		// UI = TEXT >> IS_EMPTY >> POST[LOOKUP]
		public string Pre
		{
			get { return this._pre; }
			set { this._pre = value; }
		}
		public string Post
		{
			get { return this._post; }
			set { this._post = value; }
		}
	}

	public class OperatorSearch
	{
		string textSearch;
		Comparison CompareVale;
		public OperatorSearch(string value) 
		{
			this.textSearch = value;
		}
		public bool FilterByOperatorName(Operator emp)
		{
			// Case-insensitive: both sides are lowered first. A null Name or search text throws
			// NullReferenceException.
			return emp.Name.ToLower() == this.textSearch.ToLower();
		}
		public bool FilterByOperatorActual(Operator emp)
		{
			// Compares the enum member name, so Comparison.Equals matches the search text "equals"
			// in any case.
			return emp.Actual.ToString().ToLower() == this.textSearch.ToLower();
		}
	}
	#endregion
	#region ORDER BY
    [System.Serializable]
	public class OrderBy
	{
		string _orderString;
		string _columnName;
		string sortDirection;

		public string OrderString
		{
			// OrderString holds the whole clause text, including any leading " ORDER BY ".
			set { _orderString = Utility.EscapeSQLOrderBy(value); }
			get { return _orderString; }
		}

		public string ColumnName
		{
			set { _columnName = Utility.EscapeSQLColumnName(value); }
			get { return _columnName; }
		}

		public string SortDirection
		{
			get { return this.sortDirection; }
			set { this.sortDirection = value; }
		}

		private OrderBy(){}
		
		/// <summary>
		/// Removes the " ORDER BY " prefix so that entries after the first can be joined to it. For
		/// example, " ORDER BY col DESC" becomes "col DESC". Empty or null strings are left as they
		/// are.
		/// </summary>
		public void TrimDirective()
		{
			if(!string.IsNullOrEmpty(this._orderString))
				this._orderString = this._orderString.Replace(" ORDER BY ", String.Empty).Trim();
		}

		public static OrderBy Desc(CriteriaColumn column)
		{
			// SortDirection is set through its field with a leading space (" DESC"), and
			// ColumnName takes the column's Actual name, not its SQLName.
			return new OrderBy ()
							{ OrderString = " ORDER BY " + column.SQLName + " DESC", 
                          ColumnName = column.Actual,
														sortDirection = " DESC"};
		}
		
		public static OrderBy Asc(CriteriaColumn column)
		{
			return new  OrderBy ()
							{ OrderString = " ORDER BY " + column.SQLName + " ASC", 
                          ColumnName = column.Actual,
														sortDirection = " ASC"};
		}
		/// <summary>
		/// Only OrderString is set. ColumnName and SortDirection stay null.
		/// </summary>
		public static OrderBy PassedValue(string orderByValue)
		{
			return new OrderBy ()
				{ OrderString = " ORDER BY " + orderByValue};
		} 
	}

    [System.Serializable]
	public class OrderByCollection : List<OrderBy>
	{
        public OrderByCollection() { }
	}
	#endregion
	#region REGULAR FILTER COLLECTION
    [System.Serializable]
	public class RegularFilterCollection : List<RegularFilter>
	{
		public RegularFilterCollection(){}
	}
	#endregion
	#region BETWEEN DATE FILTER
    [System.Serializable]
	public class BetweenDateFilterCollection : List<BetweenDateFilter>
	{
		/// <summary>
		/// Linear scan that returns the first filter whose Position equals index, or null if none
		/// does. The list index itself is not used.
		/// </summary>
		public BetweenDateFilter GetItemByPosition(int index)
		{
			foreach(BetweenDateFilter m in this)
			{
				if(m.Position == index)
					return m;
			}
			return null;
		}
		public BetweenDateFilterCollection(){}
	}
	#endregion
	#region CRITERIA FILTER SEARCH
	public class CriteriaFilterSearch
	{
		Guid _filterID;
		public bool FilterByGUID(CriteriaFilter emp)
		{
			return emp.GUID == this._filterID;
		}
		public CriteriaFilterSearch(Guid value) 
		{
			this._filterID = value;
		}
	}
	#endregion
	#region CRITERIA COLUMN SEARCH
	public class CriteriaColumnSearch
	{
		string textSearch;
		public bool FilterByActual(CriteriaColumn emp)
		{
			// Case-insensitive: both sides are upper-cased before comparing.
			return emp.Actual.ToUpper() == this.textSearch.ToUpper();
		}
		public bool FilterByName(CriteriaColumn emp)
		{
			return emp.Name.ToUpper() == this.textSearch.ToUpper();
		}
		public CriteriaColumnSearch(string value) 
		{
			this.textSearch = value;
		}
	}
  #endregion
	#region CRITERIA COLLECTION HOLDER
	[System.Serializable]
	public class CriteriaCollection :  List<CriteriaFilter>
	{
		/// <summary>
		/// XmlSerializer writes only the items of a list, so the name is kept in an attribute of
		/// the root element.
		/// </summary>
		public string userDefinedName;

		public string UserDefinedName
		{
			get { return userDefinedName; }
			set { userDefinedName = value; }
		}

		public string SerializeQueryCollection()
		{
			StringWriter tw = new StringWriter();
			XmlSerializer ser = new XmlSerializer(typeof(CriteriaCollection));
			try
			{
				// Serializes into an XDocument so the root element exists before the attribute is
				// added. The attribute can only be set after Serialize. A null name makes
				// SetAttributeValue write no attribute.
				XDocument doc = new XDocument();
				using (XmlWriter xw = doc.CreateWriter())
					ser.Serialize(xw, this);
				doc.Root.SetAttributeValue("UserDefinedName", userDefinedName);
				doc.Save(tw);
			}
			finally
			{
				ser = null;
			}
			return tw.ToString();
		}

		public static CriteriaCollection DeserializeQueryCollection(string QueryXML)
		{
			StringReader rdr = new StringReader(QueryXML);
			XmlSerializer ser = new XmlSerializer(typeof(CriteriaCollection));
			try
			{
				XmlReader xr = XmlReader.Create(rdr);
				// MoveToContent puts the reader on the root element, so its attribute can be read
				// before Deserialize consumes the element. A missing attribute gives a null name.
				xr.MoveToContent();
				string name = xr.GetAttribute("UserDefinedName");
				CriteriaCollection cc = (CriteriaCollection) ser.Deserialize(xr);
				cc.UserDefinedName = name;
				return cc;
			}
			finally
			{
				ser = null;
			}
		}
	}
	#endregion
}
