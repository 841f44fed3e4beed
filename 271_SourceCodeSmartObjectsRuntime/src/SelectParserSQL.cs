/*
 * Parses a SQL SELECT whose FROM clause names SmartObjects, optionally as Object.Method with an
 * alias. It records which SmartObjects and properties each select uses and queues position-based
 * edits that a QueryModifier applies to the query text. Parse first splits the query into its
 * nested and set-operator selects, keyed by absolute character offset. It then runs each select
 * through one clause regex, extracts SmartObjects from the table source and properties from every
 * clause, and adds WHERE-based auto-joins from the SmartObject graph when several objects are
 * listed without JOIN. Offsets stay absolute because removed text is blanked with spaces rather
 * than deleted. The name lists are shared by all selects in one parse, and Parse ends by applying
 * the queued edits through the modifier's Update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Data.DacClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Properties;
using SourceCode.SmartObjects.Runtime.Discovery;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using DirectSmartObject = SourceCode.SmartObjects.ServiceBrokerStore.Model.DirectSmartObject;

namespace SourceCode.SmartObjects.Runtime
{
	internal class SelectParserSQL
	{
		/// <summary>
		/// Passed to every GetSmartObjects call. In the main select list it decides whether an
		/// alias already registered with the modifier replaces the alias typed in the query.
		/// </summary>
		private readonly bool _autoAlias;
		/// <summary>
		/// Blanking character used so that removed text keeps its length and later offsets into the
		/// query stay valid.
		/// </summary>
		private const char _charToRepeat = ' ';
		private SmartObjectFactory _factory;
		/// <summary>
		/// Set by Parse when more than one select fragment was found, whether nested or joined by
		/// UNION, INTERSECT or EXCEPT.
		/// </summary>
		private bool _hasNestedSelects;
		private bool _isPaging;
		private StringBuilder _logMessage;
		/// <summary>
		/// Owns the query text and the queue of indexed edits; every offset handed to it in this
		/// class is absolute within the full query.
		/// </summary>
		private QueryModifier _queryModifier;
		private SelectQueryList _selectQueries;
		private readonly DacParameterCollection _parameters;
		/// <summary>
		/// Upper-cased property names already handed out by GetUniquePropertyName, so the
		/// comparison ignores case.
		/// </summary>
		private List<string> _usedPropertyNames;
		/// <summary>
		/// Upper-cased result names already handed out by GetSmartObjectResultName for all selects
		/// of this parse.
		/// </summary>
		private List<string> _usedSmartObjectNames;
		/// <summary>
		/// Word-bounded clause keywords; the same alternation is written inline as the look-ahead
		/// of SOSTRINGPATTERN in Parse.
		/// </summary>
		private const string KEYWORDS = @"\bON\b|\bJOIN\b|\bINNER\b|\bLEFT\b|\bRIGHT\b|\bFULL\b|\bOUTER\b|\bCROSS\b|\bWHERE\b|\bGROUP\b|\bHAVING\b|\bORDER\b|\bUNION\b|\bALL\b|\bINTERSECT\b|\bEXCEPT\b|\bCOMPUTE\b|\bFOR\b|\bOPTION\b";

		/// <summary>
		/// Matches an opening bracket followed by a select that contains no further brackets, up to
		/// its closing bracket, plus an optional trailing alias and commas. Only innermost
		/// subqueries match, so GetNestedSelects repeats the match after blanking each hit to reach
		/// outer levels.
		/// </summary>
		private string GETNESTEDSELECT = @"(?:\s*\((?<select>\bselect\b(?:[^(|)])*\)))(?:(?:\s+(?:AS\s+)?(?:\S)+)(?:(?:,\s+)*))?";

		/// <summary>
		/// Splits one select into named clause groups using lazy captures, so each clause stops at
		/// the next optional keyword. The lastclosebracket group can absorb a trailing ") alias"
		/// left on a subquery fragment, which keeps it out of the other clauses.
		/// </summary>
		private string SELECTPARSER =
			@"^\s*\bSELECT\b\s*(?<arguments>(?:TOP\s+[()0-9.]*)?\s*(?:PERCENT)?)\s*(?<select_list>.*?)\s*\bFROM\b\s*(?<table_source>.*?)(?:(?:\s*(?<where_index>\bWHERE\b)\s*)(?<where_search_condition>.*?))?(?:(?:\bGROUP\s+BY\b\s*)(?<group_by_expression>.*?))?(?<having>(?:\bHAVING\b\s*)(?<having_search_condition>.*?))?(?:(?<order_by>\bORDER\s+BY\b\s*(?<order_expression>.*?)))?(?<lastclosebracket>\)\s*\w+?.*?)?\s*$";

		/// <summary>
		/// The modifier is given this parser, so it is created last, after the lists and flags it
		/// may read are set.
		/// </summary>
		public SelectParserSQL(string query, DacParameterCollection parameters, bool autoAlias, bool isPaging,
			SmartObjectFactory factory)
		{
			_selectQueries = new SelectQueryList(this);
			_usedSmartObjectNames = new List<string>();
			_usedPropertyNames = new List<string>();
			_autoAlias = autoAlias;
			_parameters = parameters;
			_factory = factory;
			_isPaging = isPaging;
			_queryModifier = new QueryModifier(query, this);
		}

		public bool AutoAlias
		{
			get { return _autoAlias; }
		}

		public bool HasNestedSelects
		{
			get { return _hasNestedSelects; }
		}

		public bool IsPaging
		{
			get { return _isPaging; }
		}

		/// <summary>
		/// Created on first use; timing lines from the factory lookups are appended here.
		/// </summary>
		public StringBuilder LogMessage
		{
			get
			{
				if (_logMessage == null) _logMessage = new StringBuilder();
				return _logMessage;
			}
		}

		public string OrderBy
		{
			get { return _queryModifier.OrderBy; }
		}

		public string ReturnColumns
		{
			get { return _queryModifier.ReturnColumns; }
		}

		public DacParameterCollection Parameters
		{
			get { return _parameters; }
		}

		public string SqlQuery
		{
			get { return _queryModifier.GetQuery(); }
		}

		/// <summary>
		/// Builds NAME.METHOD in upper case, or NAME alone when the method is empty, then appends
		/// 1, 2, … until unused. Example: ("Customer","Load") gives CUSTOMER.LOAD the first time
		/// and CUSTOMER.LOAD1 the second time.
		/// </summary>
		public string GetSmartObjectResultName(string name, string methodName)
		{
			var methodSeparator = ".";
			if (string.IsNullOrEmpty(methodName))
			{
				methodSeparator = string.Empty;
			}
			var baseSoName = string.Format("{0}{1}{2}", name, methodSeparator, methodName).ToUpperInvariant();
			string soName = baseSoName;
			var count = 0;
			while (_usedSmartObjectNames.Contains(soName.ToUpperInvariant()))
			{
				count += 1;
				soName = baseSoName + count;
			}
			_usedSmartObjectNames.Add(soName.ToUpperInvariant());
			return soName;
		}

		public DirectSmartObject[] GetSmartObjects()
		{
			return _selectQueries.GetSmartObjects(_autoAlias);
		}

		/// <summary>
		/// Keeps the caller's casing but checks uniqueness without case. Example: "Name" twice
		/// gives "Name" then "Name1"; if "Name1" was already taken, the second call gives "Name2".
		/// </summary>
		public string GetUniquePropertyName(string name)
		{
			var propertyName = name;
			var count = 0;
			while (_usedPropertyNames.Contains(propertyName.ToUpperInvariant()))
			{
				count += 1;
				propertyName = name + count;
			}
			_usedPropertyNames.Add(propertyName.ToUpperInvariant());
			return propertyName;
		}

		/// <summary>
		/// Processes each select fragment in offset order, registers the extract objects, and then
		/// applies all queued edits.
		/// </summary>
		public void Parse()
		{
			var selectQueries = GetNestedSelects();
			_hasNestedSelects = selectQueries.Count > 1;
			var selectIndex = 0;
			// The dictionary is sorted by offset, so selectIndex 1 is the fragment that starts
			// earliest in the text.
			foreach (var item in selectQueries)
			{
				selectIndex += 1;
				string selectQuery = item.Value;
				int index = item.Key;
				// Group indexes are relative to the fragment, so each one is added to the
				// fragment's key to get an absolute position.
				var queryMatch = Regex.Match(selectQuery, SELECTPARSER, RegexOptions.IgnoreCase);
				var tableSourceGroup = queryMatch.Groups["table_source"];
				var selectListGroup = queryMatch.Groups["select_list"];
				var whereConditionGroup = queryMatch.Groups["where_search_condition"];
				var whereIndexGroup = queryMatch.Groups["where_index"];
				var groupByGroup = queryMatch.Groups["group_by_expression"];
				var havingConditionGroup = queryMatch.Groups["having_search_condition"];
				var havingGroup = queryMatch.Groups["having"];
				var orderExpressionGroup = queryMatch.Groups["order_expression"];
				var orderByGroup = queryMatch.Groups["order_by"];
				int endTableIndex;
				int startTableIndex = index + tableSourceGroup.Index;
				// With a WHERE clause, the end offset falls just after the WHERE keyword; without
				// one, it is the end of the table source. AddAutoJoin relies on this to decide
				// whether to prefix its text with WHERE or suffix it with AND.
				if (whereConditionGroup.Success)
				{
					endTableIndex = index + whereIndexGroup.Index + whereIndexGroup.Length;
				}
				else
				{
					endTableIndex = startTableIndex + tableSourceGroup.Length;
				}
				var selectQuery1 = new SelectQuery(_selectQueries, endTableIndex, startTableIndex, whereConditionGroup.Success);
				var tableSource = tableSourceGroup.Value;
				if (!string.IsNullOrEmpty(tableSource))
				{
					var soExtractIndex = index + tableSourceGroup.Index;
					// An object reference starts at the fragment start, at a comma or after JOIN,
					// and ends before a clause keyword, comma, closing bracket, semicolon or the
					// end. Example: "Customer.Load c JOIN Orders o ON …" yields Customer/Load/c
					// and Orders/–/o.
					const string SOSTRINGPATTERN =
						@"(?:^|\,|\bJOIN\b)\s*(?<smartobjectmethod>(?<smartobject>\w*)(?:\.(?<method>\w*))?)(?:\s+(?:AS\s+)?(?<alias>\w*?))?\s*(?=\bON\b|\bJOIN\b|\bINNER\b|\bLEFT\b|\bRIGHT\b|\bFULL\b|\bOUTER\b|\bCROSS\b|\bWHERE\b|\bGROUP\b|\bHAVING\b|\bORDER\b|\bUNION\b|\bALL\b|\bINTERSECT\b|\bEXCEPT\b|\bCOMPUTE\b|\bFOR\b|\bOPTION\b|\,|\)|$|;)";
					var matches = Regex.Matches(tableSource, SOSTRINGPATTERN, RegexOptions.IgnoreCase);
					foreach (Match match in matches)
					{
						var smartObjectMethodGroup = match.Groups["smartobjectmethod"];
						var smartObjectGroup = match.Groups["smartobject"];
						var methodGroup = match.Groups["method"];
						var aliasGroup = match.Groups["alias"];
						if (!smartObjectGroup.Success)
						{
							throw new Exception(string.Format("Can not extract SmartObject from the following SELECT query: {0}", item));
						}
						// Names are read through the modifier rather than from the raw match, so
						// replacements it already holds at that position are taken into account.
						var smartObjectName = _queryModifier.GetAliasName(soExtractIndex, smartObjectGroup);
						var methodName = string.Empty;
						if (methodGroup.Success)
						{
							methodName = _queryModifier.GetAliasName(soExtractIndex, methodGroup);
						}
						// Modifier items registered at the object and method positions are
						// dropped; the ExtractSmartObject created below covers that text instead.
						var soModifier = _queryModifier.GetAlias(soExtractIndex, smartObjectGroup);
						if (soModifier != null)
						{
							_queryModifier.DeleteIndexedItem(soModifier);
						}
						if (methodGroup.Success)
						{
							var methodModifier = _queryModifier.GetAlias(soExtractIndex, methodGroup);
							if (methodModifier != null)
							{
								_queryModifier.DeleteIndexedItem(methodModifier);
							}
						}
						// A resolved name with exactly one dot is split into object and method,
						// and that method replaces any method read from the group.
						var splits = smartObjectName.Split('.');
						if (splits.Length == 2)
						{
							smartObjectName = splits[0];
							methodName = splits[1];
						}
						if (!string.IsNullOrEmpty(smartObjectName))
						{
							var resultName = _queryModifier.GetAliasName(soExtractIndex, aliasGroup);
							var extractSmartObject = new ExtractSmartObject(this, smartObjectName, methodName, selectQuery1.ExtractSmartObjects, resultName);
							extractSmartObject.Text = _queryModifier.GetAliasName(soExtractIndex, smartObjectMethodGroup);
							extractSmartObject.Index = soExtractIndex + smartObjectMethodGroup.Index;
							// A plain alias with no modifier item of its own is wrapped in
							// brackets, so "c" becomes "[c]". Aliases that already contain "[" are
							// left untouched.
							if (aliasGroup.Success && _queryModifier.GetAlias(soExtractIndex, aliasGroup) == null
							    && !string.IsNullOrEmpty(extractSmartObject.Alias) && !extractSmartObject.Alias.Contains("["))
							{
								var updateTextSetAlias = new UpdateText(extractSmartObject.Alias, string.Format("[{0}]", extractSmartObject.Alias),
									soExtractIndex + aliasGroup.Index);
								_queryModifier.AddIndexedItem(updateTextSetAlias);
							}
						}
					}
					_selectQueries.GetSmartObjects(_autoAlias);
				}
				SQLStringType sqlStringType;
				// Only the earliest select uses SelectListMain, which turns on the alias handling
				// in GetProperties.
				if (selectIndex == 1)
				{
					sqlStringType = SQLStringType.SelectListMain;
				}
				else
				{
					sqlStringType = SQLStringType.SelectList;
				}
				GetProperties(selectListGroup.Value, index + selectListGroup.Index, sqlStringType, selectQuery1, false);
				// The filter keys are offsets inside the table source, so both the table source
				// offset and the fragment offset are added.
				var joinFilters = ExtractPropertiesFromTable(tableSourceGroup.Value);
				foreach (var filter in joinFilters)
				{
					GetProperties(filter.Value, index + tableSourceGroup.Index + filter.Key, SQLStringType.TableJoin, selectQuery1, false);
				}
				GetProperties(whereConditionGroup.Value, index + whereConditionGroup.Index, SQLStringType.WhereSearchCondition, selectQuery1, false);
				GetProperties(groupByGroup.Value, index + groupByGroup.Index, SQLStringType.GroupByExpression, selectQuery1, false);
				// A HAVING without GROUP BY has its equality conditions turned into property
				// values, and its text is then removed. For example, "HAVING Id = 5" sets Id to
				// "5" and the clause disappears.
				var updatePropertyValue = !groupByGroup.Success && havingGroup.Success;
				GetProperties(havingConditionGroup.Value, index + havingConditionGroup.Index, SQLStringType.HavingSearchCondition, selectQuery1, updatePropertyValue);
				if (updatePropertyValue)
				{
					var removeHaving = new RemoveText(index + havingGroup.Index, havingGroup.Value);
					_queryModifier.AddIndexedItem(removeHaving);
				}
				GetProperties(orderExpressionGroup.Value, index + orderExpressionGroup.Index, SQLStringType.OrderExpression, selectQuery1, false);
				// When paging, the ORDER BY text is handed to the modifier as an OrderBy item
				// instead of being left in place.
				if (orderByGroup.Success && _isPaging)
				{
					var orderBy = new OrderBy(index + orderByGroup.Index, orderByGroup.Value);
					_queryModifier.AddIndexedItem(orderBy);
				}
				// Several objects with no explicit JOIN are linked by equality conditions taken
				// from the SmartObject graph.
				if (selectQuery1.ExtractSmartObjects.Count > 1 && !Regex.IsMatch(tableSourceGroup.Value, @"\sJOIN\s", RegexOptions.IgnoreCase))
				{
					AddAutoJoin(this, selectQuery1);
				}
			}
			_selectQueries.GetSmartObjects(_autoAlias);
			// Each extract object is queued last so that its edit is applied together with the
			// property edits in one Update.
			foreach (var smartObject in _selectQueries.GetExtractSmartObjects())
			{
				_queryModifier.AddIndexedItem(smartObject);
			}
			_queryModifier.Update();
		}
		/// <summary>
		/// Tries every ordered pair of listed objects, so both directions are checked; three
		/// objects give six pairs. The collected conditions are then joined into one inserted
		/// block.
		/// </summary>
		private void AddAutoJoin(SelectParserSQL selectParserSQL, SelectQuery selectQuery)
		{
			DateTime start = DateTime.Now;
			SmartObjectGraph soGraph = _factory.GetSmartObjectGraph(selectQuery.ExtractSmartObjects.SmartObjectNames);
			LogMessage.AppendLine(string.Format("{0} : {1} milliseconds", "Get SmartObject Graph", DateTime.Now.Subtract(start).TotalMilliseconds));
			// With no graph, no joins are added and the query is left without join conditions.
			if (soGraph == null) return;
			GraphSmartObject lhsObject = null;
			GraphSmartObject rhsObject = null;
			for (int i = 0; i < selectQuery.ExtractSmartObjects.SmartObjectNames.Count; i++)
			{
				lhsObject = GetGraphSmartObject(selectQuery.ExtractSmartObjects.SmartObjectNames[i]);
				for (int j = 0; j < selectQuery.ExtractSmartObjects.SmartObjectNames.Count; j++)
				{
					if (i==j) continue;
					rhsObject = GetGraphSmartObject(selectQuery.ExtractSmartObjects.SmartObjectNames[j]);
					InitializeAutoJoin(soGraph, selectQuery, lhsObject, rhsObject);
				}
			}
			if (selectQuery.AutoJoins.Count > 0)
			{
				var autoJoinText = new StringBuilder();
				autoJoinText.AppendLine();
				var initialInnerJoinString = string.Empty;
				// Without a WHERE clause the block starts a new one at the end of the table
				// source. With a WHERE clause it goes right after the keyword and ends with "AND "
				// so that the existing condition follows. Example, two joins and no WHERE: a
				// newline, "WHERE A", a newline, "AND B", a newline.
				if (!selectQuery.HasWhereClause)
				{
					initialInnerJoinString = "\r\nWHERE ";
				}
				foreach (var value in selectQuery.AutoJoins.Values)
				{
					autoJoinText.AppendLine(initialInnerJoinString + value);
					initialInnerJoinString = "AND ";
				}
				if (selectQuery.HasWhereClause)
				{
					autoJoinText.Append("AND ");
				}
				var autoJoinIndexedObject = new AutoJoin(selectQuery.EndWhereIndex, autoJoinText.ToString());
				_queryModifier.AddIndexedItem(autoJoinIndexedObject);
			}
		}
		/// <summary>
		/// Splits a fragment at UNION, INTERSECT, EXCEPT, the end, or just before the next SELECT.
		/// Each piece is stored under its absolute offset, which is the fragment offset plus the
		/// position inside the fragment.
		/// </summary>
		private void AddSelectQuery(SortedDictionary<int, string> selectQueries, string input, int index)
		{
			foreach (Match match in Regex.Matches(input, @"(?<select>\bSELECT\b.*?)((?:(?:\bUNION\b|\bINTERSECT\b|\bEXCEPT\b|$)|(?=\bSELECT\b)))", RegexOptions.IgnoreCase))
			{
				var groupMatch = match.Groups["select"];
				selectQueries.Add(index + groupMatch.Index, groupMatch.Value);
			}
		}
		/// <summary>
		/// Collects both sides of each comparison that follows ON, AND, OR or NOT, keyed by their
		/// offset in the table string. Example: "X JOIN Y ON X.Id = Y.XId" gives entries for "X.Id"
		/// and "Y.XId".
		/// </summary>
		private Dictionary<int, string> ExtractPropertiesFromTable(string tableString)
		{
			var properties = new Dictionary<int, string>();
			var matches = Regex.Matches(tableString, @"\s*(?:\bAND\b|\bOR\b|\bNOT\b|\bON\b)\s*(?<property1>.*?)\s*(?:<|>|\b<>\b|=|\b<=\b|\b>=\b)\s*(?<property2>.*?)(?:\bAND\b|\bOR\b|\bNOT\b|\s|$)", RegexOptions.IgnoreCase);
			foreach (Match match in matches)
			{
				var property1Group = match.Groups["property1"];
				var property2Group = match.Groups["property2"];
				properties.Add(property1Group.Index, property1Group.Value);
				properties.Add(property2Group.Index, property2Group.Value);
			}
			return properties;
		}

		/// <summary>
		/// Builds "[lhsResult].[MapTo] = [rhsResult].[Name]" from the first association of the left
		/// object that names the right object, using that association's first property. It returns
		/// an empty string when there is no path or no such association.
		/// </summary>
		private string GetAutoJoin(GraphSmartObject lhsObject, GraphSmartObject rhsObject, SmartObjectGraph soGraph,
			SelectQuery selectQuery)
		{
			var lhsVertex = soGraph.Vertices[lhsObject.Name];
			var rhsVertex = soGraph.Vertices[rhsObject.Name];
			var path = soGraph.TraverseShortestPath(lhsVertex, rhsVertex);
			if (path == null || path.Count == 0)
			{
				return string.Empty;
			}
			// Slot 0 holds the left name and the path keys fill the rest, so a two-step path gives
			// three names.
			var names = new string[path.Count + 1];
			names[0] = lhsObject.Name;
			path.Keys.CopyTo(names, 1);
			// This may add missing intermediate objects to the select as inserted objects before
			// returning them in name order.
			var extractSmartObjects = GetExtractSmartObjects(names, selectQuery);
			for (int i = 1; i < extractSmartObjects.Count; i++)
			{
				var lhsExtractSmartObject = extractSmartObjects[i - 1];
				var rhsExtractSmartObject = extractSmartObjects[i];
				var lhsSmartObject = lhsExtractSmartObject.GetGraphSmartObject(_factory);
				var rhsSmartObject = rhsExtractSmartObject.GetGraphSmartObject(_factory);
				if (lhsSmartObject != null && rhsSmartObject != null)
				{
					foreach (var association in lhsObject.Associations)
					{
						if (rhsObject.Name.Equals(association.SoName, StringComparison.CurrentCultureIgnoreCase))
						{
							foreach (var associationProperty in association.AssociatedProperties)
							{
								var parentProperty = associationProperty.MapTo;
								var childProperty = associationProperty.Name;
								return string.Format("[{0}].[{1}] = [{2}].[{3}]", lhsExtractSmartObject.ResultName, parentProperty, rhsExtractSmartObject.ResultName,
									childProperty);
							}
							break;
						}
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Throws when the factory returns null; the timing line is written only for objects that
		/// were found.
		/// </summary>
		private DirectSmartObject GetDirectSmartObject(string name)
		{
			var start = DateTime.Now;
			var smartObject = _factory.GetDirectSmartObject(name);
			if (smartObject == null)
			{
				throw new SmartObjectNotFoundException(string.Format(Resources.ErrorSmartObjectNotFound, name));
			}
			LogMessage.AppendLine(string.Format("{0} [{1}] : {2} milliseconds", "Get Direct SmartObject", name, DateTime.Now.Subtract(start).TotalMilliseconds));
			return (DirectSmartObject) smartObject.Clone();
		}

		/// <summary>
		/// Any name not yet in the select gets a new ExtractSmartObject marked as inserted, with
		/// empty text and result name, placed at the start of the table source. The list for all
		/// the names is then returned.
		/// </summary>
		private List<ExtractSmartObject> GetExtractSmartObjects(string[] soObjectNames,
			SelectQuery selectQuery)
		{
			foreach (var smartObjectName in soObjectNames)
			{
				if (!selectQuery.ExtractSmartObjects.ContainsSmartObjectName(smartObjectName))
				{
					var extractSmartObject = new ExtractSmartObject(this, smartObjectName, string.Empty, selectQuery.ExtractSmartObjects,
						string.Empty);
					extractSmartObject.Text = string.Empty;
					extractSmartObject.Index = selectQuery.StartTableIndex;
					extractSmartObject.IsInsertSmartObject = true;
				}
			}
			return selectQuery.ExtractSmartObjects.GetSmartObjects(soObjectNames);
		}

		/// <summary>
		/// The timing line is written before the null check, so failed lookups are logged too.
		/// </summary>
		private GraphSmartObject GetGraphSmartObject(string name)
		{
			var start = DateTime.Now;
			var smartObject = _factory.GetGraphSmartObject(name);
			LogMessage.AppendLine(string.Format("{0} [{1}] : {2} milliseconds", "Get Graph SmartObject", name, DateTime.Now.Subtract(start).TotalMilliseconds));
			if (smartObject == null) 
			{
				throw new SmartObjectNotFoundException(string.Format(Resources.ErrorSmartObjectNotFound, name));
			}
			return smartObject;
		}

		/// <summary>
		/// Repeatedly finds innermost bracketed selects, blanks them in a working copy and records
		/// each one, then records the remaining outer text. Example: in "SELECT a FROM (SELECT b
		/// FROM X) t" the inner select is stored at 15 and the outer at 0, with the subquery turned
		/// into spaces.
		/// </summary>
		private SortedDictionary<int, string> GetNestedSelects()
		{
			var query = new StringBuilder(_queryModifier.GetQuery());
			var selectQueries = new SortedDictionary<int, string>();
			string queryToMatch;
			var queryMatches = Regex.Matches(query.ToString(), GETNESTEDSELECT, RegexOptions.IgnoreCase);
			while (queryMatches.Count > 0)
			{
				foreach (Match queryMatch in queryMatches)
				{
					var length = queryMatch.Length;
					// Replacing the match with spaces of the same length keeps every later match
					// index valid in the original query.
					query.Remove(queryMatch.Index, length);
					var removedText = ReturnCharRepeat(length);
					query.Insert(queryMatch.Index, removedText);
					var group = queryMatch.Groups["select"];
					// Bracket offsets found in the select group are shifted by the group's
					// position to hit the same characters in the whole match.
					queryToMatch = RemoveBrackets(group.Value, queryMatch.Value, group.Index);
					AddSelectQuery(selectQueries, queryToMatch, queryMatch.Index);
				}
				queryMatches = Regex.Matches(query.ToString(), GETNESTEDSELECT, RegexOptions.IgnoreCase);
			}
			// Brackets left in the outer text are also blanked before splitting it into selects.
			queryToMatch = RemoveBrackets(query.ToString(), query.ToString(), 0);
			AddSelectQuery(selectQueries, queryToMatch, 0);
			return selectQueries;
		}

		/// <summary>
		/// Finds property references in one clause, resolves their SmartObject and registers an
		/// ExtractProperty at its absolute offset. Unqualified names are matched against the input
		/// properties of the select's objects, and names that match no object are skipped.
		/// </summary>
		private void GetProperties(string input, int index, SQLStringType sqlStringType, SelectQuery selectQuery, bool setPropertyValues)
		{
			if (string.IsNullOrEmpty(input)) return;
			// There are three alternatives: a comma-separated plain item, which may include
			// brackets; an Object.Part or Object.Part.Part reference with an optional alias; or a
			// lone asterisk.
			const string PROPERTYSTRINGPATTERN =
				@"(?=|,)(?:,\s*)?(?<fullname>(?<group1>(?:\w|(?<aggregate>\()|\))+?)(?:(?:(?:\s+\bas\b\s+)|\s+)(?<alias>\w+?))?)(?:\s*)(?=,|$)|(?:^|,?)(?<aggregate>\()?\s*(?<fullname>(?<smartobjectmethod>(?<smartobject>\w+)(?:\.(?<group1>\w+|\*)))(?:\.(?<group2>\w+|\*))?\s*(?:\bas\b\s*)?(?<alias>\w*)?)|(?<asterix>\*)(?:\s*)(?:\,|$)?";
			var matches = Regex.Matches(input, PROPERTYSTRINGPATTERN, RegexOptions.IgnoreCase);
			foreach (Match match in matches)
			{
				var smartObjectGroup = match.Groups["smartobject"];
				var smartObjectMethodGroup = match.Groups["smartobjectmethod"];
				var group1 = match.Groups["group1"];
				var group2 = match.Groups["group2"];
				var aliasGroup = match.Groups["alias"];
				var fullNameGroup = match.Groups["fullname"];
				var aggregateGroup = match.Groups["aggregate"];
				var asterixGroup = match.Groups["asterix"];
				Group propertyNameGroup;
				Group soNameGroup;
				string aliasToMatch;

				// For "Customer.Load.Name", group1 gives the method "Load" and group2 gives the
				// property "Name". For "Customer.Name", group1 is the property and there is no
				// method group.
				if (group2.Success)
				{
					propertyNameGroup = group1;
					soNameGroup = group2;
					aliasToMatch = smartObjectMethodGroup.Value;
				}
				else if (smartObjectGroup.Success)
				{
					propertyNameGroup = null;
					soNameGroup = group1;
					aliasToMatch = smartObjectGroup.Value;
				}
				else
				{
					propertyNameGroup = null;
					soNameGroup = group1;
					aliasToMatch = string.Empty;
					smartObjectMethodGroup = group1;
				}
				var smartObjectName = string.Empty;
				var methodName = string.Empty;
				var smartObjectResultName = string.Empty;
				if (smartObjectGroup.Success)
				{
					smartObjectName = _queryModifier.GetAliasName(index, smartObjectGroup);
					var soModifier = _queryModifier.GetAlias(index, smartObjectGroup);
					if (soModifier != null)
					{
						_queryModifier.DeleteIndexedItem(soModifier);
					}
					methodName = _queryModifier.GetAliasName(index, propertyNameGroup);
					var propertyModifier = _queryModifier.GetAlias(index, propertyNameGroup);
					if (propertyModifier != null)
					{
						_queryModifier.DeleteIndexedItem(propertyModifier);
					}
					smartObjectResultName = smartObjectName;
					var splits = smartObjectName.Split('.');
					if (splits.Length == 2)
					{
						smartObjectName = splits[0];
						methodName = splits[1];
					}
				}
				var propertyName = _queryModifier.GetAliasName(index, soNameGroup, out var isStringSurroundedByApostrophes);
				// Quoted strings and numeric pieces are skipped. For example, "1.5" parses as
				// object "1" and part "5", and because "1" is numeric it is not treated as a
				// property.
				if (!isStringSurroundedByApostrophes && !double.TryParse(smartObjectName, out _) && !double.TryParse(methodName, out _)
						&& !double.TryParse(smartObjectResultName, out _) && !double.TryParse(aliasGroup.Value, out _))
				{
					ExtractProperty newExtractProperty;
					// For an unqualified name, the first object whose execute-method input
					// properties contain it (ignoring case) is used.
					if (string.IsNullOrEmpty(smartObjectName) && !asterixGroup.Success)
					{
						var smartObjectFound = false;
						foreach (var queryExtractSmartObject in selectQuery.ExtractSmartObjects)
						{
							if (smartObjectFound) break;
							foreach (var inputProperty in queryExtractSmartObject.SmartObject.ExecuteMethodInputProperties)
							{
								if (string.Compare(propertyName, inputProperty.Name, StringComparison.OrdinalIgnoreCase) == 0)
								{
									smartObjectName = queryExtractSmartObject.SmartObject.Name;
									smartObjectResultName = queryExtractSmartObject.SmartObject.ResultName;
									smartObjectFound = true;
									break;
								}
							}
						}
						if (!smartObjectFound)
						{
							continue;
						}
						newExtractProperty = new ExtractProperty(selectQuery.ExtractSmartObjects[smartObjectResultName].ExtractProperties);
					}
					else
					{
						var extractSmartObject = selectQuery.ExtractSmartObjects[smartObjectName];
						if (extractSmartObject != null)
						{
							newExtractProperty = new ExtractProperty(extractSmartObject.ExtractProperties);
						}
						else if (asterixGroup.Success)
						{
							if (selectQuery.ExtractSmartObjects.Count <= 0)
							{
								continue;
							}
							newExtractProperty = new ExtractProperty(selectQuery.ExtractSmartObjects[0].ExtractProperties);
							smartObjectMethodGroup = asterixGroup;
							fullNameGroup = asterixGroup;
						}
						else
						{
							newExtractProperty = new ExtractProperty(null);
						}
					}
					// Only the main select list handles aliases. A registered alias replaces the
					// typed one when auto-aliasing; otherwise a plain alias is wrapped in brackets
					// unless auto-aliasing and paging are both on.
					if (sqlStringType == SQLStringType.SelectListMain)
					{
						var aliasModifier = aliasGroup.Success ? _queryModifier.GetAlias(aliasGroup.Index + index) : null;
						if (aliasModifier != null && _autoAlias)
						{
							newExtractProperty.Alias = aliasModifier.AliasName;
							_queryModifier.DeleteIndexedItem(aliasModifier);
						}
						else
						{
							newExtractProperty.Alias = aliasGroup.Value;
							if (aliasGroup.Success && _queryModifier.GetAlias(index, aliasGroup) == null
							    && !string.IsNullOrEmpty(aliasGroup.Value) && !aggregateGroup.Success
							    && !aliasGroup.Value.Contains("["))
							{
								if (!_autoAlias || !_isPaging)
								{
									var updateText = new UpdateText(aliasGroup.Value, string.Format("[{0}]", aliasGroup.Value),
										index + aliasGroup.Index);
									_queryModifier.AddIndexedItem(updateText);
								}
							}
						}
						// When paging, a registered alias wins even if auto-aliasing is off.
						if (aliasModifier != null && _isPaging)
						{
							newExtractProperty.Alias = aliasModifier.AliasName;
						}
					}
					newExtractProperty.Index = index + smartObjectMethodGroup.Index;
					newExtractProperty.PropertyName = propertyName;
					newExtractProperty.SmartObjectMethod = aliasToMatch;
					// ASC and DESC are stripped, so an ORDER BY item keeps only the property text.
					newExtractProperty.Text = Regex.Replace(fullNameGroup.Value, @"\bDESC\b|\bASC\b", string.Empty, RegexOptions.IgnoreCase);
					newExtractProperty.SQLStringType = sqlStringType;
					newExtractProperty.IsAggregate = aggregateGroup.Success;
					if (asterixGroup.Success)
					{
						newExtractProperty.Asterix = asterixGroup.Success;
					}
					// An ORDER BY property takes the alias already given to the same property by
					// an earlier entry whose type orders at or before SelectListMain.
					if (sqlStringType == SQLStringType.OrderExpression && selectQuery.ExtractSmartObjects.Contains(smartObjectResultName))
					{
						foreach (var extractProperty in selectQuery.ExtractSmartObjects[smartObjectResultName].ExtractProperties)
						{
							if (extractProperty.SQLStringType <= SQLStringType.SelectListMain && !string.IsNullOrEmpty(extractProperty.Alias)
							    && string.Compare(extractProperty.PropertyName, propertyName, StringComparison.OrdinalIgnoreCase) == 0)
							{
								newExtractProperty.Alias = extractProperty.Alias;
							}
						}
					}
					_queryModifier.AddIndexedItem(newExtractProperty);
				}
			}
			// Equality conditions in the same text also become property values, for example "Id =
			// 5" sets Id.
			if (setPropertyValues)
			{
				SetPropertyValue(input, index, selectQuery.ExtractSmartObjects, sqlStringType);
			}
		}

		/// <summary>
		/// Builds the chain of names from left to right along the shortest graph path and queues
		/// one join for each adjacent pair not already joined.
		/// </summary>
		private void InitializeAutoJoin(SmartObjectGraph soGraph, SelectQuery selectQuery, GraphSmartObject lhsObject,
			GraphSmartObject rhsObject)
		{
			var lhsVertex = soGraph.Vertices[lhsObject.Name];
			var rhsVertex = soGraph.Vertices[rhsObject.Name];
			var path = soGraph.TraverseShortestPath(lhsVertex, rhsVertex);
			if (path == null || path.Count == 0)
			{
				return;
			}
			var names = new string[path.Count + 1];
			names[0] = lhsObject.Name;
			path.Keys.CopyTo(names, 1);
			// The last slot is set to the right-hand object's name. For a two-key path the names
			// are left, key1, right.
			names[path.Count] = rhsObject.Name;
			var extractSmartObjects = GetExtractSmartObjects(names, selectQuery);
			if (extractSmartObjects == null || extractSmartObjects.Count == 0)
			{
				return;
			}
			for (int i = 1; i < extractSmartObjects.Count; i++)
			{
				var lhsSmartObject = extractSmartObjects[i - 1].GetGraphSmartObject(_factory);
				var rhsSmartObject = extractSmartObjects[i].GetGraphSmartObject(_factory);
				if (lhsSmartObject != null && rhsSmartObject != null && !selectQuery.ContainsAutoJoin(lhsSmartObject, rhsSmartObject))
				{
					var autoJoin = GetAutoJoin(lhsSmartObject, rhsSmartObject, soGraph, selectQuery);
					if (!string.IsNullOrEmpty(autoJoin))
					{
						selectQuery.AddAutoJoin(lhsSmartObject, rhsSmartObject, autoJoin);
					}
				}
			}
		}

		/// <summary>
		/// Blanks each run of opening brackets and the next run of closing brackets with the same
		/// number of spaces. Offsets come from the select and are shifted by index into fromMatch.
		/// Example: "(a)" becomes " a ".
		/// </summary>
		private static string RemoveBrackets(string select, string fromMatch, int index)
		{
			var sb = new StringBuilder(fromMatch);
			const string BRACKETPATTERN = @"(?<openbracket>\(+)(?:.*?)(?<closebracket>\)+)";
			var matches = Regex.Matches(select, BRACKETPATTERN);
			foreach (Match match in matches)
			{
				var openGroupBracket = match.Groups["openbracket"];
				var closeGroupBracket = match.Groups["closebracket"];
				sb.Remove(openGroupBracket.Index + index, openGroupBracket.Length);
				var removedText = ReturnCharRepeat(openGroupBracket.Length);
				sb.Insert(openGroupBracket.Index + index, removedText);
				sb.Remove(closeGroupBracket.Index + index, closeGroupBracket.Length);
				removedText = ReturnCharRepeat(closeGroupBracket.Length);
				sb.Insert(closeGroupBracket.Index + index, removedText);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Splits the text into "left = right" pairs separated by AND, OR or NOT. A side counts as
		/// a value when it is quoted, a parameter or numeric. A pair with both sides values is
		/// skipped; otherwise the non-value side is treated as the property and receives the other
		/// side.
		/// </summary>
		private void SetPropertyValue(string input, int index, ExtractSmartObjectList smartObjects, SQLStringType sqlStringType)
		{
			const string PROPERTYSTRINGPATTERN = @"\s*(?<group1>(?<parameter1>@)?\b.*?\b)\s*=\s*(?<group2>(?<parameter2>@)?\b.*?\b)\s*(?<andor>\bAND\b|\bOR\b|\bNOT\b|$)";
			var matches = Regex.Matches(input, PROPERTYSTRINGPATTERN, RegexOptions.IgnoreCase);
			foreach (Match match in matches)
			{
				var group1 = match.Groups["group1"];
				var group2 = match.Groups["group2"];
				var isGroupParameter1 = match.Groups["parameter1"].Success;
				var isGroupParameter2 = match.Groups["parameter2"].Success;
				var propertyName = _queryModifier.GetAliasName(index, group1, out var isString);
				var comparingValue = _queryModifier.GetAliasName(index, group2, out var IsComparedValueString);
				if (!isString)
				{
					isString = isGroupParameter1;
				}
				if (!IsComparedValueString)
				{
					IsComparedValueString = isGroupParameter2;
				}
				if (!isString)
				{
					isString = double.TryParse(propertyName, out _);
				}
				if (!IsComparedValueString)
				{
					IsComparedValueString = double.TryParse(comparingValue, out _);
				}
				if (isString && IsComparedValueString)
				{
					continue;
				}
				if (isString)
				{
					// The parameter flag of the value side is passed along so that the parameter's
					// value is looked up instead of using the raw text.
					SetPropertyValue(comparingValue, propertyName, isGroupParameter1, smartObjects, sqlStringType);
				}
				if (IsComparedValueString)
				{
					SetPropertyValue(propertyName, comparingValue, isGroupParameter2, smartObjects, sqlStringType);
				}
			}
		}

		/// <summary>
		/// The name is split into at most three parts, Object.Method.Property, and compared without
		/// case against each extract property built from the same number of parts. Example:
		/// "Cust.Load.Id" matches an Id property only on SmartObject Cust with method Load.
		/// </summary>
		private void SetPropertyValue(string propertyName, string value, bool isParameter, ExtractSmartObjectList smartObjects,
			SQLStringType sqlStringType)
		{
			var splittedPropertyName = propertyName.Split('.');
			string secondValuePrefixed;
			string firstValuePrefix;
			string suffix;
			if (splittedPropertyName.Length == 3)
			{
				secondValuePrefixed = splittedPropertyName[0];
				firstValuePrefix = splittedPropertyName[1];
				suffix = splittedPropertyName[2];
			}
			else if (splittedPropertyName.Length == 2)
			{
				secondValuePrefixed = splittedPropertyName[0];
				suffix = splittedPropertyName[1];
				firstValuePrefix = string.Empty;
			}
			else if (splittedPropertyName.Length == 1)
			{
				suffix = splittedPropertyName[0];
				secondValuePrefixed = string.Empty;
				firstValuePrefix = string.Empty;
			}
			else
			{
				suffix = string.Empty;
				secondValuePrefixed = string.Empty;
				firstValuePrefix = string.Empty;
			}
			string firstKeySeparator;
			bool usingFirstKey;
			if (string.IsNullOrEmpty(firstValuePrefix))
			{
				firstKeySeparator = string.Empty;
				usingFirstKey = false;
			}
			else
			{
				firstKeySeparator = ".";
				usingFirstKey = true;
			}
			string secondKeySeparator;
			bool usingSecondKey;
			if (string.IsNullOrEmpty(secondValuePrefixed))
			{
				secondKeySeparator = string.Empty;
				usingSecondKey = false;
			}
			else
			{
				secondKeySeparator = ".";
				usingSecondKey = true;
			}
			var prefixedPropertyName =
				(secondValuePrefixed + secondKeySeparator + firstValuePrefix + firstKeySeparator + suffix).ToLowerInvariant();
			var updateProperty = false;
			string valueToSet = null;
			// A parameter with a null value leaves the value null; a DateTime parameter is
			// formatted with the sortable "s" pattern.
			if (isParameter)
			{
				foreach (var parameter in _parameters)
				{
					if (value.ToLowerInvariant() == parameter.ParameterName.ToLowerInvariant())
					{
						if (parameter.Value == null)
						{
							break;
						}
						if (parameter.Value is DateTime)
						{
							valueToSet = string.Format("{0:s}", parameter.Value);
						}
						else
						{
							valueToSet = parameter.Value.ToString();
							break;
						}
					}
				}
			}
			else
			{
				valueToSet = value;
			}
			// Within each SmartObject only the first matching property is set, but every
			// SmartObject in the list is checked.
			foreach (var smartObject in smartObjects)
			{
				foreach (var property in smartObject.ExtractProperties)
				{
					var combinedMethod = smartObject.MethodName;
					var combinedSmartObject = smartObject.SmartObjectName;
					var combinedProperty = property.PropertyName;
					if (usingFirstKey)
					{
						combinedProperty = string.Format("{0}.{1}", combinedMethod, combinedProperty).ToLowerInvariant();
					}
					if (usingSecondKey)
					{
						combinedProperty = string.Format("{0}.{1}", combinedSmartObject, combinedProperty).ToLowerInvariant();
					}
					if (string.Equals(combinedProperty, prefixedPropertyName, StringComparison.OrdinalIgnoreCase))
					{
						property.PropertyValue = valueToSet;
						updateProperty = true;
						break;
					}
				}
			}
			// When nothing matched, a new ExtractProperty with Index -1 is created for the first
			// object whose input properties contain the name and whose result name is in this
			// select.
			if (!updateProperty)
			{
				var smartObjectName = string.Empty;
				var smartObjectFound = false;
				foreach (var directSmartObject in smartObjects.SelectQuery.SelectQueryList.GetSmartObjects(_autoAlias))
				{
					if (smartObjectFound) break;
					foreach (var inputProperty in directSmartObject.ExecuteMethodInputProperties)
					{
						if (string.Compare(propertyName, inputProperty.Name, StringComparison.OrdinalIgnoreCase) == 0 && smartObjects[directSmartObject.ResultName] != null)
						{
							smartObjectName = directSmartObject.ResultName;
							smartObjectFound = true;
							break;
						}
					}
				}
				if (smartObjectFound)
				{
					var newExtractProperty = new ExtractProperty(smartObjects[smartObjectName].ExtractProperties);
					newExtractProperty.PropertyName = propertyName;
					newExtractProperty.PropertyValue = valueToSet;
					newExtractProperty.Index = -1;
					newExtractProperty.SQLStringType = sqlStringType;
				}
			}
		}

		/// <summary>
		/// Lookups run in the given order, so the first missing object ends the call with
		/// SmartObjectNotFoundException.
		/// </summary>
		internal List<DirectSmartObject> GetDirectSmartObjects(string[] soObjectNames)
		{
			var smartObjects = new List<DirectSmartObject>();
			foreach (var smartObjectName in soObjectNames)
			{
				smartObjects.Add(GetDirectSmartObject(smartObjectName));
			}
			return smartObjects;
		}

		/// <summary>
		/// Loads the full definition, collects the return property names of the method being
		/// executed, and hands them to that method on the direct object.
		/// </summary>
		internal void GetReturnProperties(DirectSmartObject directSmartObject)
		{
			var start = DateTime.Now;
			var smartObject = _factory.GetSmartObject(directSmartObject.Name, false);
			LogMessage.AppendLine(string.Format("{0} [{1}] : {2} milliseconds", "Get Return Properties", directSmartObject.Name, DateTime.Now.Subtract(start).TotalMilliseconds));
			var properties = new List<string>();
			foreach (SmartProperty property in smartObject.ListMethods[directSmartObject.MethodToExecute].ReturnProperties)
			{
				properties.Add(property.Name);
			}
			directSmartObject.ListMethods[directSmartObject.MethodToExecute].UpdateSmartObjectMethod(properties, directSmartObject);
		}

		internal static string ReturnCharRepeat(Match match)
		{
			return ReturnCharRepeat(match.Length);
		}

		/// <summary>
		/// Returns a run of spaces of the given length; this blanking keeps offsets unchanged.
		/// </summary>
		internal static string ReturnCharRepeat(int lenght)
		{
			return ReturnCharRepeat(lenght, _charToRepeat);
		}

		internal static string ReturnCharRepeat(int lenght, char charToRepeat)
		{
			return new string(charToRepeat, lenght);
		}
	}
}
