/*
 * Runs a SQL-like SELECT text against SmartObjects and returns the result as a DataTable. Reading
 * Data triggers Parse. With direct execution the text goes to the server unchanged. Otherwise one
 * large regular expression, built from the pattern properties, must match the whole query. The
 * FROM items then fill _objectMethods and _joinConditions, and the SELECT list fills
 * _objectProperties, _propertyAliases and _propertyClones. Joins come from the declared JOIN
 * clauses or from associations in the SmartObject graph, HAVING values are written into method
 * properties, and WHERE becomes a list or join filter. The fetched table is then sorted, made
 * distinct and cut to TOP in memory.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

using SourceCode.Common.Graph;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Management;
using SourceCode.Data.Common;

using DataUtil = SourceCode.Common.Utils.DataUtil;
using DataProperties = SourceCode.Data.Properties.Resources;

#endregion

namespace SourceCode.Data.Common
{
	/// <summary>
	/// Holds the state of one parse. Data caches its table in _data, so each instance parses its
	/// command's text once, unless that parse leaves _data null.
	/// </summary>
	class SelectParser : IDisposable
	{
		#region Fields

		/// <summary>
		/// Set only by Dispose. Command, Data and Pattern throw ObjectDisposedException once it is
		/// true.
		/// </summary>
		bool _disposed = false;
		/// <summary>
		/// Stays true while FROM items are separated only by commas. ParseAllSmartObjects clears it
		/// when it meets any JOIN keyword. When it is still true and more than one object is
		/// declared, InitializeJoins derives joins from the association graph instead of from
		/// _joinConditions.
		/// </summary>
		bool _autoJoin = true;
		SOCommand _cmd = null;
		DataTable _data = null;
		string _query = null;
		/// <summary>
		/// Built only on the auto-join path. InitializeAutoJoin reads shortest paths between
		/// declared objects from it.
		/// </summary>
		Graph<string, SmartObjectInfo> _soGraph = null;
		/// <summary>
		/// Created only when FROM names more than one object. ExecuteWHERE runs a single joined
		/// list call when it holds at least one join.
		/// </summary>
		JoinDetails _joinDetails = null;
		ConditionParser _whereStmt = null;
		ConditionParser _havingStmt = null;
		/// <summary>
		/// Keyed by result name (alias or SmartObject name). Each value pairs the join keyword with
		/// its ON condition. The first FROM object gets a null/null pair, and comma-separated
		/// objects get "CROSS" with no condition.
		/// </summary>
		internal Dictionary<string, KeyValuePair<string, ConditionParser>> _joinConditions = null;
		/// <summary>
		/// Maps result name to list method name, ignoring case. Because it is a SortedList, its
		/// Keys are in alphabetical order rather than FROM order, and any loop over them follows
		/// that order.
		/// </summary>
		internal SortedList<string, string> _objectMethods = null;
		/// <summary>
		/// Maps object result name to (SELECT position, property name). An asterisk is stored as
		/// "*" and replaced by ParseAllProperties. The positions give the column order.
		/// </summary>
		internal Dictionary<string, SortedList<int, string>> _objectProperties = null;
		/// <summary>
		/// Maps a column key ("object_property", or a GUID for a clone) to the column name that
		/// DataUtil.SetColumnAliases applies.
		/// </summary>
		internal Dictionary<string, string> _propertyAliases = null;
		/// <summary>
		/// Pairs a source key "object_property" with the GUID key of a column that selects the same
		/// property again. SOUtils.CreateQueryClones adds those extra columns.
		/// </summary>
		internal List<KeyValuePair<string, string>> _propertyClones = null;

		#endregion

		#region Constructors

		/// <summary>
		/// The command is borrowed, not owned: Dispose drops this reference but never disposes the
		/// command.
		/// </summary>
		public SelectParser(SOCommand command)
		{
			if (command == null)
				throw new ArgumentNullException("command");
			_cmd = command;

			// Note: set the cache size of the regular expression to
			// accommodate a couple of functions at the expense of
			// memory and performance.
			Regex.CacheSize = 2;
		}
		/// <summary>
		/// The finalizer only clears references. Dispose(false) skips the managed condition
		/// parsers.
		/// </summary>
		~SelectParser()
		{
			Dispose(false);
		}

		#endregion

		#region Public Properties

		public SOCommand Command
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());
				return _cmd;
			}
		}
		/// <summary>
		/// Parsing is lazy. The first read copies CommandText into _query and parses it, and later
		/// reads return the cached table. If parsing leaves _data null, the next read parses again.
		/// </summary>
		public DataTable Data
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());
				if (_data == null && Command != null)
				{
					_query = Command.CommandText;
					Parse();
				}
				return _data;
			}
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Used in negative lookaheads, so an alias cannot swallow a clause keyword. For example,
		/// in "FROM Orders WHERE ...", WHERE is not taken as an alias of Orders.
		/// </summary>
		string KeywordsPattern
		{
			get
			{
				// Add in the missing (HAVING) keywords 
				// to have an effective Identifier pattern.
				return @"(?:\bSELECT\b|\bINTO\b|\bFROM\b|\bWHERE\b" +
					@"|\bGROUP\b|\bHAVING\b|\bORDER\b" +
					@"|\bINNER\b|\bLEFT\b|\bRIGHT\b|\bFULL\b|\bOUTER\b|\bCROSS\b|\bJOIN\b|\bON\b)";
			}
		}
		/// <summary>
		/// Builds the full grammar. Parse reads the named groups property, object, join, join_type,
		/// join_filter, where, having, order_column and quantity from the match. The text is
		/// rebuilt on every read.
		/// </summary>
		public string Pattern
		{
			get
			{
				if (_disposed)
					throw new ObjectDisposedException(ToString());
				// A comma-separated list of one or more SELECT items. Each item adds one capture
				// to the property group.
				string propertyPattern = PropertyPattern;
				string propertiesPattern = @"(?:" +
					propertyPattern + @"{1}\s*(?:,{1}\s*" +
					propertyPattern + @"{1}\s*)*)";
				// join_type captures "INNER JOIN", "LEFT/RIGHT/FULL [OUTER] JOIN", "CROSS JOIN" or
				// a bare comma. ParseAllSmartObjects reads the comma as CROSS.
				string joinExpression = @"(?<join_type>(?:" +
					@"(?:(?:\bINNER\b){1}|(?:\bLEFT\b|\bRIGHT\b|\bFULL\b){1}(?:\s+\bOUTER\b)?){1}" +
					@"\s+(?:\bJOIN\b){1})|,{1}|" +
					@"(?:\bCROSS\b){1}\s+(?:\bJOIN\b){1})";
				// Strip the binary operator pattern and replace the 
				// inline identifiers in the filter pattern.
				string filterPattern = Regex.Replace(ConditionParser.Pattern.Substring(1),
					@"<{1}\w+>{1}", ":");
				// Replacing each "<name>" with ":" turns the condition grammar's named groups into
				// non-capturing "(?:" groups, so they add no captures to this match. join_filter
				// then holds the raw text of each ON clause.
				string joinFilterPattern = @"(?<join_filter>" +
					filterPattern + @"+)";
				string smartObjectsPattern = SmartObjectPattern;
				// The first object, then repeated (join_type, object, any number of ON filters).
				// The object group captures objects in FROM order, and the join group captures one
				// span per object after the first.
				string fromItemsPattern = @"(?:" +
					smartObjectsPattern + @"{1}\s*(?<join>" +
					joinExpression + @"{1}\s*" +
					smartObjectsPattern + @"{1}\s*(?:(?:\bON\b){1}\s+" +
					joinFilterPattern + @"{1})*)*)";

				// The quantity group appears twice, so "SELECT DISTINCT TOP 5" yields two
				// captures, "DISTINCT" and then "TOP 5". Parse depends on that order.
				string quantityPattern = @"(?:" + // TOP [ PERCENT ]	[ WITH TIES ]
					@"(?<quantity>\bALL\b|\bDISTINCT\b)?\s*" +
					@"(?<quantity>(?:\bTOP\b){1}\s+\x28?\s*" +
					@"(?:" + StrUtils.Number + @"{1}|" + StrUtils.Parameter + @"{1}){1}" +
					@"\s*\x29?(?:\s+PERCENT\b)?" +
					@"(?:\s+WITH\s+TIES\b)?)?)";
				// The expression is anchored at both ends. The INTO target is matched without a
				// named group, so Parse never sees it.
				string selectExpression = @"^\s*" +
					// SELECT [ ALL | DISTINCT ] [ TOP quantity [ PERCENT ] [ WITH TIES ] ]
					@"(?:" +
					@"(?:SELECT\b){1}\s+" + quantityPattern + @"?\s*" +
					propertiesPattern + @"{1}" +
					@"){1}\s*" +
					// INTO newsmartobjectname 
					@"(?:(?:\bINTO\b){1}\s+(?:\S*))?\s*" +
					// FROM smartobject and/or methodname [,...n] [ [ INNER | { LEFT | RIGHT | FULL } [ OUTER ] ] JOIN ON <join_condition> | CROSS JOIN ] [...n]
					@"(?:(?:\bFROM\b){1}\s+" + fromItemsPattern + @"{1}" +
					@"){1}\s*" +
					// WHERE <filter_condition>
					@"(?:(?:\bWHERE\b){1}\s+(?<where>" + filterPattern + @"+){1})?\s*" +
					// [ GROUP BY [ ALL ] 
					// smartproperty [COLLATE collation_name] 
					// [ASC | DESC] [,...n] [ WITH { CUBE | ROLLUP } ]]
					@"(?:(?:\bGROUP\s+BY\b){1}\s+" + GroupByPattern + @"{1})?\s*" +
					// [ HAVING <filtercondition>
					// [ AND|OR <filtercondition> [ . .n]]
					@"(?:(?:\bHAVING\b){1}\s+(?<having>" + filterPattern + @"+){1})?\s*" +
					// [ ORDER BY {
					// smartproperty [ COLLATE collation_name ] [ ASC | DESC ]
					// | SortOrder
					// } [ ,...n ]
					@"(?:(?:\bORDER\s+BY\b){1}\s+" + OrderByPattern + @"{1})?\s*$";

				return selectExpression;
			}
		}
		/// <summary>
		/// Allows up to two dotted qualifiers before each group_column, plus optional ALL and WITH
		/// CUBE or ROLLUP.
		/// </summary>
		string GroupByPattern
		{
			get
			{
				// The following expression is not yet used:
				// COLLATE collation_name
				string pattern = StrUtils.Identifier;
				string groupPropertyPattern = @"(?:" +
					@"(?:" + pattern + @"{1}\x2E{1}){0,2}" +
					@"(?<group_column>" + pattern + @"{1}){1})";
				string groupByPattern = @"(?<group_by>(?:\bALL\b)?\s*" +
					groupPropertyPattern + @"{1}\s*" +
					@"(?:,{1}\s*" + groupPropertyPattern + @"{1}\s*)*" +
					@"(?:(?:WITH){1}\s+(?:CUBE|ROLLUP){1})?)";
				return groupByPattern;
			}
		}
		/// <summary>
		/// Each order_column capture includes its trailing ASC or DESC, so it can go straight into
		/// DataView.Sort (for example "Name DESC"). Qualifiers before the last dot stay outside the
		/// capture, so "o.Name" sorts by "Name".
		/// </summary>
		string OrderByPattern
		{
			get
			{
				// The following expression is not yet used:
				// COLLATE collation_name
				string pattern = StrUtils.Identifier;
				string orderPropertyPattern = @"(?:" +
					@"(?:" + pattern + @"{1}\x2E{1}){0,2}" +
					@"(?<order_column>" + pattern + @"{1}(?:\s+(?<sort_type>\bASC\b|\bDESC\b){1})?){1})";
				string orderByPattern = @"(?<order_by>" +
					orderPropertyPattern + @"{1}\s*" +
					@"(?:,{1}\s*" + orderPropertyPattern + @"{1}\s*)*)";

				return orderByPattern;
			}
		}

		/// <summary>
		/// A SELECT item is one of: [object.]*, [object.[method.]]property,
		/// AVG/MAX/MIN/SUM(property), or COUNT(* or property). Any item except a bare asterisk may
		/// carry "AS alias". property_object captures up to two qualifiers, which
		/// ParsePropertyDeclaration reads as object and method.
		/// </summary>
		string PropertyPattern
		{
			get
			{
				string pattern = StrUtils.Identifier;
				string keywordsPattern = KeywordsPattern;
				string propertyAliasPattern = @"(?:" +
					@"(?:\bAS\b){1}\s+" +
					@"(?<property_alias>(?!" + keywordsPattern + @")" + pattern + @"{1}){1})";
				string smartObjectPattern = @"(?<property_object>" + pattern + @"{1})";
				string smartPropertyPattern = @"(?:" +
					@"(?:" + smartObjectPattern + @"{1}\x2E{1}){0,2}" +
					@"(?<property_name>" + pattern + @"{1}){1})";
				string asteriskPattern = @"(?:" +
					@"(?:" + smartObjectPattern + @"{1}\x2E{1})?" +
					@"\x2A{1})";
				string propertyMethodPattern = @"(?:" +
					@"(?<aggregate>\bAVG\b|\bMAX\b|\bMIN\b|\bSUM\b){1}" +
					@"\s*\x28{1}\s*(?:\bALL\b|\bDISTINCT\b)?\s*" +
					smartPropertyPattern + @"{1}" + @"\s*\x29{1})";
				string propertyCountPattern = @"(?:" +
					@"(?<aggregate>\bCOUNT\b){1}" +
					@"\s*\x28{1}\s*(?:\bALL\b|\bDISTINCT\b)?\s*" +
					@"(?:" + asteriskPattern + @"{1}|" + smartPropertyPattern + @"{1}){1}" +
					@"\s*\x29{1})";
				string propertyFunctionPattern = @"(?:" +
					propertyMethodPattern + @"{1}|" + propertyCountPattern + @"{1})";
				string propertyDeclarePattern = @"(?:" +
					asteriskPattern + @"{1}|(?:" + smartPropertyPattern + @"{1}|" +
					propertyFunctionPattern + @"{1}){1}\s*" + propertyAliasPattern + @"?){1}";
				string propertyPattern = @"(?<property>" + propertyDeclarePattern + @")";
				return propertyPattern;
			}
		}
		/// <summary>
		/// One or two dotted identifiers (object or object.method), followed by an optional alias
		/// with optional AS. The lookahead stops a following keyword from being read as the alias.
		/// </summary>
		string SmartObjectPattern
		{
			get
			{
				string pattern = StrUtils.Identifier;
				string keywordsPattern = KeywordsPattern;
				string smartObjectAliasPattern = @"(?:" +
					@"\s+(?:\bAS\b\s+)?(?!" + keywordsPattern + @")" + pattern + @"{1})";
				string smartObjectPattern = @"(?<object>(?:" +
					pattern + @"{1}\x2E?){1,2}" + smartObjectAliasPattern + @"?)";
				return smartObjectPattern;
			}
		}

		#endregion

		#region Private Methods

		void Parse()
		{
			// An empty query returns without data and leaves _data null.
			if (String.IsNullOrEmpty(_query))
				return;
			if (_cmd.Connection == null)
				throw new ArgumentNullException("connection");

			// Direct execution sends the text and parameters to the server. The regex parse, join
			// building, sorting, DISTINCT and TOP handling below are all skipped.
			if (_cmd.Connection.DirectExecution)
			{
				_data = _cmd.Connection.SOClientServer.ExecuteSQLQueryDataTable(_query,
					(System.Data.Common.DbParameter[])_cmd.Parameters.ToArray(),
					_cmd.Connection.AutoAlias);
				return;
			}

			Match match = Regex.Match(_query, Pattern, RegexOptions.IgnoreCase);
			// A partial match is a syntax error. The reported position is match.Length - 1, or 8
			// when nothing matched.
			if (match.Success && match.Length == _query.Length)
			{
				// Collections are recreated for each parse. The steps below must run in order:
				// FROM fills _objectMethods before SELECT resolves properties against it, and
				// joins exist before WHERE chooses between joined and per-object execution.
				_objectMethods = new SortedList<string, string>(StringComparer.CurrentCultureIgnoreCase);
				_joinConditions = new Dictionary<string, KeyValuePair<string, ConditionParser>>();
				_objectProperties = new Dictionary<string, SortedList<int, string>>(StringComparer.CurrentCultureIgnoreCase);
				_propertyClones = new List<KeyValuePair<string, string>>();
				_propertyAliases = new Dictionary<string, string>();

				// ParseFromStatement
				if (match.Groups["object"].Captures.Count > 0)
					ParseAllSmartObjects(match);
				else
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_Declarations, "FROM", "SmartObject"));

				// ParseSelectStatement
				if (match.Groups["property"].Captures.Count > 0)
					ParseAllProperties(match);
				else
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_Declarations, "SELECT", "SmartProperty"));

				// Guards against a SELECT list that resolved to no object at all.
				if (_objectProperties.Count == 0)
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_Declarations, "SELECT", "SmartObject and/or SmartProperty"));

				// Joins are built only when FROM declares more than one object.
				if (_objectMethods.Count > 1)
				{
					_joinDetails = new JoinDetails();
					InitializeJoins();
				}

				// HAVING runs before WHERE and is parsed in the Input context. ExecuteHAVING
				// writes its values into method properties, which must be set before ExecuteWHERE
				// calls the list methods.
				if (match.Groups["having"].Captures.Count > 0)
				{
					ConditionParser.Context havingContext = ConditionParser.Context.Input;
					if (_joinDetails != null && _joinDetails.Joins.Count > 0)
						havingContext |= ConditionParser.Context.Joined;
					_havingStmt = new ConditionParser(_cmd,
						_objectMethods.Keys, match.Groups["having"].Value);
					if (_havingStmt.ParseCondition(havingContext) != null)
						ExecuteHAVING(_havingStmt);
					else
						throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
							DataProperties.ADP_E_InvalidCondition, "SELECT", "HAVING"));
				}

				// WHERE is parsed in the Output context and becomes a filter. Without a WHERE
				// clause, ExecuteWHERE(null) still runs, because it is the step that fetches the
				// data.
				if (match.Groups["where"].Captures.Count > 0)
				{
					ConditionParser.Context whereContext = ConditionParser.Context.Output;
					if (_joinDetails != null && _joinDetails.Joins.Count > 0)
						whereContext |= ConditionParser.Context.Joined;
					_whereStmt = new ConditionParser(_cmd,
						_objectMethods.Keys, match.Groups["where"].Captures[0].Value);
					if (_whereStmt.ParseCondition(whereContext) != null)
						ExecuteWHERE(_whereStmt);
					else
						throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
							DataProperties.ADP_E_InvalidCondition, "SELECT", "WHERE"));
				}
				else
					ExecuteWHERE(null);

				bool isDistinct = false;
				bool isTop = false;
				// With one capture, DISTINCT sets isDistinct and TOP sets isTop. A second capture
				// is always the TOP part, so "SELECT ALL TOP 3" gives isTop even though its first
				// capture is "ALL".
				if (match.Groups["quantity"].Captures.Count > 0)
				{
					string groupValue = match.Groups["quantity"].Captures[0].Value;
					if ("DISTINCT".Equals(groupValue, StringComparison.OrdinalIgnoreCase))
						isDistinct = true;
					else if (groupValue.StartsWith("TOP", StringComparison.OrdinalIgnoreCase))
						isTop = true;

					if (!isTop && match.Groups["quantity"].Captures.Count > 1)
						isTop = true;
				}

				// Sorting happens only when rows exist. The captures are joined with commas, for
				// example "Name DESC,Id". ToTable(isDistinct) also applies DISTINCT in the same
				// step, which is why isDistinct is cleared afterwards.
				if (match.Groups["order_column"].Captures.Count > 0)
				{
					if (_data != null && _data.Rows.Count > 0)
					{
						// We’ll use the RowFilter and RowStateFilter properties of the DefaultView 
						// to set a filter on a DataTable, and those properties support multiple 
						// columns, so we can use the Sort method rather than parsing the sortOrder.
						StringBuilder sortOrder = new StringBuilder();
						int index = 0;
						foreach (Capture capture in match.Groups["order_column"].Captures)
						{
							if (index > 0)
								sortOrder.Append(',');
							sortOrder.Append(capture.Value);
							index++;
						}
						_data.DefaultView.Sort = sortOrder.ToString();
						_data = _data.DefaultView.ToTable(isDistinct);
					}
					isDistinct = false;
				}

				// DISTINCT without ORDER BY is applied here instead.
				if (isDistinct)
					_data = _data.DefaultView.ToTable(isDistinct);

				// The TOP text is split on spaces and parentheses, so "TOP 10 PERCENT" gives
				// ["TOP","10","PERCENT"] and "TOP (10)" gives ["TOP","10"]. When there are two
				// captures, the TOP text is the second one.
				if (isTop)
				{
					string[] quantityParts = null;
					if (match.Groups["quantity"].Captures.Count > 1)
						quantityParts = Regex.Split(match.Groups["quantity"].Captures[1].Value, @"\s+\x28\s*|\s*\x29\s*|\s+");
					else
						quantityParts = Regex.Split(match.Groups["quantity"].Captures[0].Value, @"\s+\x28\s*|\s*\x29\s*|\s+");

					// A value starting with '@' is replaced by the matching command parameter's
					// value.
					string number = quantityParts[1];
					if (number[0].Equals('@'))
						number = SOUtils.GetPropertyValue(number, _cmd.Parameters);

					// A value that is not numeric leaves the rows unchanged.
					if (StrUtils.IsNumber(number))
					{
						// Starts at the current row count, so a PERCENT of 100 or more keeps every
						// row.
						int quantity = _data.Rows.Count;
						double quantityD = Double.Parse(number);
						if (quantityParts.Length > 2 &&
							"PERCENT".Equals(quantityParts[2], StringComparison.CurrentCultureIgnoreCase))
						{
							if (quantityD < 100)
							{
								// Three rows are mapped to 1, 2 or 3 by comparing against thirds.
								// For example, 50 PERCENT gives 0.5, which is above 1/3 and not
								// above 2/3, so 2 rows are kept. Other row counts truncate: 25
								// PERCENT of 10 rows keeps 2, and a positive percentage keeps at least 1.
								if (quantity == 3)
								{
									double total = quantity;
									double percent = quantityD / 100;
									if (percent <= 1 / total)
										quantity = 1;
									else if (percent <= 2 / total)
										quantity = 2;
									else
										quantity = 3;
								}
								else
								{
									quantity = (int)(quantity * quantityD / 100);
									if (quantity == 0 && quantityD > 0)
										quantity = 1;
								}
							}
						}
						else
							quantity = (int)quantityD;

						// Rows are deleted from the end of the view. For example, with 10 rows and
						// TOP 3, view indexes 9 down to 3 are deleted, and ToTable copies only the
						// 3 remaining rows. A negative quantity keeps all rows.
						if (quantity >= 0 && _data.Rows.Count > quantity)
						{
							for (int index = _data.Rows.Count; index > quantity; index--)
								_data.DefaultView.Delete(index - 1);
							_data = _data.DefaultView.ToTable();
						}
					}
				}
			}
			else
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
					DataProperties.ADP_E_SyntaxAtPosition, "SELECT",
					(match.Length > 0 ? match.Length - 1 : 8)));
		}

		/// <summary>
		/// Walks the FROM objects in text order. The first becomes the left anchor, and each later
		/// object takes its join keyword and, for non-CROSS joins, the next unused ON clause, but
		/// only if that clause lies inside this join's span. ON clauses that are left over or
		/// rejected go into a pool graph, whose conditions are then handed to objects with the
		/// fewest connections first.
		/// </summary>
		void ParseAllSmartObjects(Match match)
		{
			// Counts the join_filter captures consumed so far. It is decremented when a condition
			// is handed back to the pool.
			int index = 0;
			Group joinFilterGroup = match.Groups["join_filter"];
			// Index into the join and join_type captures. There is one capture per object after
			// the first.
			int captureIndex = 0;
			string lhsObjectName = String.Empty;
			foreach (Capture capture in match.Groups["object"].Captures)
			{
				if (String.IsNullOrEmpty(lhsObjectName))
				{
					// ParseSODeclaration returns an index into the sorted keys. That index is only
					// valid until the next insertion, so it is turned into a name at once.
					lhsObjectName = _objectMethods.Keys[ParseSODeclaration(capture.Value)];
					if (!_joinConditions.ContainsKey(lhsObjectName))
					{
						KeyValuePair<string, ConditionParser> emptyCondition = new KeyValuePair<string, ConditionParser>(null, null);
						_joinConditions.Add(lhsObjectName, emptyCondition);
					}
					else
						throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
							DataProperties.ADP_E_AmbiguousSmartObject, lhsObjectName));
					continue;
				}
				string rhsObjectName = _objectMethods.Keys[ParseSODeclaration(capture.Value)];
				// Only the first word is kept as the join kind, so "LEFT OUTER JOIN" becomes
				// "LEFT".
				string[] joinTypeParts = Regex.Split(match.Groups["join_type"].Captures[captureIndex].Value, @"\s");
				if (",".Equals(joinTypeParts[0]))
					joinTypeParts[0] = "CROSS";
				else
				{
					// make sure that auto join is off since we are using JOIN statements
					_autoJoin = false;
					joinTypeParts[0] = joinTypeParts[0].ToUpper(CultureInfo.InvariantCulture);
				}
				ConditionParser joinCondition = null;
				if (!joinTypeParts[0].Equals("CROSS", StringComparison.Ordinal))
				{
					if (joinFilterGroup.Length > 0 && joinFilterGroup.Captures.Count > index)
					{
						int conditionIndex = joinFilterGroup.Captures[index].Index;
						// A filter that starts before the current object belongs to an earlier
						// join that did not consume it, so the JOIN is malformed.
						if (conditionIndex < capture.Index)
							throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
								DataProperties.ADP_E_JoinSyntax, joinTypeParts[0]));

						int joinIndex = match.Groups["join"].Captures[captureIndex].Index +
							match.Groups["join"].Captures[captureIndex].Length;
						// The filter is taken only if it lies inside this join's captured span.
						// Otherwise it stays unconsumed and later reaches the pool.
						if (conditionIndex < joinIndex)
						{
							string joinCondition1 = joinFilterGroup.Captures[index].Value.Trim();
							if (String.IsNullOrEmpty(joinCondition1))
								throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
									DataProperties.ADP_E_JoinSyntax, joinTypeParts[0]));

							joinCondition = new ConditionParser(_cmd,
								_objectMethods.Keys, joinCondition1);
							if (joinCondition.ParseCondition(ConditionParser.Context.Joined | ConditionParser.Context.Output) == null)
								throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
									DataProperties.ADP_E_JoinCondition, joinFilterGroup.Captures[index].Index));
							index++;
						}
					}
					else
						throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
							DataProperties.ADP_E_JoinSyntax, joinTypeParts[0]));
				}

				if (!_joinConditions.ContainsKey(rhsObjectName))
				{
					if (joinCondition != null)
					{
						// An ON clause that never mentions the right-hand object is dropped here.
						// Decrementing index returns it to the pool loop below.
						if (!joinCondition.LHSObjects.ContainsKey(rhsObjectName) &&
							!joinCondition.RHSObjects.ContainsKey(rhsObjectName))
						{
							joinCondition = null;
							index--;
						}
					}
					_joinConditions.Add(rhsObjectName,
						new KeyValuePair<string, ConditionParser>(joinTypeParts[0], joinCondition));
				}
				else
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_AmbiguousSmartObject, rhsObjectName));

				captureIndex++;
				continue;
			}

			// fill condition pool
			Graph<string, bool> joinGraph = new Graph<string, bool>();
			for (; index < joinFilterGroup.Captures.Count; index++)
			{
				ConditionParser joinCondition = new ConditionParser(_cmd,
					_objectMethods.Keys, joinFilterGroup.Captures[index].Value);
				if (joinCondition.ParseCondition(ConditionParser.Context.Joined | ConditionParser.Context.Output) == null)
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_JoinCondition, joinFilterGroup.Captures[index].Index));

				foreach (string lhsObject in joinCondition.LHSObjects.Keys)
				{
					Vertex<string, bool> lhsVertex;
					if (!joinGraph.Vertices.ContainsKey(lhsObject))
						lhsVertex = joinGraph.Vertices.Add(lhsObject, false);
					else
						lhsVertex = joinGraph.Vertices[lhsObject];

					foreach (string rhsObject in joinCondition.RHSObjects.Keys)
					{
						Vertex<string, bool> rhsVertex;
						if (!joinGraph.Vertices.ContainsKey(rhsObject))
							rhsVertex = joinGraph.Vertices.Add(rhsObject, false);
						else
							rhsVertex = joinGraph.Vertices[rhsObject];

						if (!joinGraph.Edges.Contains(lhsVertex, rhsVertex))
							joinGraph.Edges.Add(lhsVertex, rhsVertex).Tag = joinCondition;
						else
							throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
								DataProperties.ADP_E_JoinDuplication, lhsObject, rhsObject));
					}
				}
			}

			if (joinGraph.Edges.Count > 0)
			{
				// Assigns pooled conditions starting with the vertices that have the fewest
				// adjacent edges (1, then 2, and so on). Each vertex is assigned once, and each
				// edge's tag is cleared after use, so each condition is handed out only once.
				int neighbours = 1;
				while (true)
				{
					int verticesCompleted = 0;
					foreach (Vertex<string, bool> lhsVertex in joinGraph.Vertices)
					{
						if (lhsVertex.Value)
						{
							verticesCompleted++;
							continue;
						}
						EdgeCollection<string, bool> adjacentEdges = joinGraph.Edges.GetAdjacentEdges(lhsVertex);
						if (adjacentEdges.Count == neighbours)
						{
							foreach (Edge<string, bool> adjacentEdge in adjacentEdges)
							{
								if (adjacentEdge.Tag != null)
								{
									// The first FROM object has a null join type, so it takes no
									// condition, but its vertex is still marked completed.
									string joinType = _joinConditions[lhsVertex.Key].Key;
									if (joinType == null)
										break;
									_joinConditions[lhsVertex.Key] = new KeyValuePair<string, ConditionParser>(
										joinType, (ConditionParser)adjacentEdge.Tag);
									adjacentEdge.Tag = null;
									break;
								}
							}
							lhsVertex.Value = true;
							verticesCompleted++;
						}
					}
					if (verticesCompleted >= joinGraph.Vertices.Count)
						break;
					neighbours++;
				}
			}
		}

		/// <summary>
		/// Parses "Object[.Method] [AS] alias" and loads the SmartObject. An alias that differs
		/// from the name gets an aliased copy. Otherwise ResultName becomes a fresh GUID, which
		/// InitializeObject treats as "no alias". The list method is registered under the result
		/// name, and the method returns that key's index in the sorted list.
		/// </summary>
		int ParseSODeclaration(string soDeclaration)
		{
			Match match = Regex.Match(soDeclaration,
				@"^(?:(?<object_name>(?:" + StrUtils.Identifier +
				@"{1}\x2E?){1,2}){1}" +
				@"(?:\s+(?:\bAS\b\s+)?(?<alias_name>" +
				StrUtils.Identifier + @"{1}){1})?)$", RegexOptions.IgnoreCase);
			string aliasName = String.Empty;
			if (match.Groups["alias_name"].Captures.Count > 0)
				aliasName = match.Groups["alias_name"].Captures[0].Value;
			// Quotes are removed and the text is split on dots, so "Orders.GetList" becomes
			// ["Orders","GetList"].
			string[] soObjectParts = Regex.Split(
				StrUtils.RemoveQuotes(match.Groups["object_name"].Captures[0].Value), @"\.");
			soObjectParts[0] = StrUtils.RemoveQuotes(soObjectParts[0]);
			SmartObject soObject = SOUtils.GetSmartObject(_cmd.Connection, soObjectParts[0]);
			if (soObject != null)
			{
				string resultName = String.Empty;
				if (!String.IsNullOrEmpty(aliasName))
				{
					resultName = StrUtils.RemoveQuotes(aliasName);
					if (!resultName.Equals(soObject.Name, StringComparison.CurrentCultureIgnoreCase))
					{
						if (_objectMethods.ContainsKey(resultName))
							throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
								DataProperties.ADP_E_AmbiguousAlias, "FROM", "SmartObject", resultName));
						// Any cached entry under the alias's lower-case key is dropped before the
						// aliased copy is created. The base object's cache entry is dropped too,
						// unless that object is itself already declared.
						string cacheKey = resultName.ToLower(CultureInfo.InvariantCulture);
						if (_cmd.Connection.ObjectCache.ContainsKey(cacheKey))
							_cmd.Connection.ObjectCache.Remove(cacheKey);
						soObject = SOUtils.GetAliasedSmartObject(_cmd.Connection, soObjectParts[0], resultName);
						if (!_objectMethods.ContainsKey(soObjectParts[0]))
							_cmd.Connection.ObjectCache.Remove(soObjectParts[0]);
					}
					else
					{
						soObject.ResultName = Guid.NewGuid().ToString();
						resultName = soObject.Name;
					}
				}
				else
				{
					soObject.ResultName = Guid.NewGuid().ToString();
					resultName = soObject.Name;
				}

				if (!_objectMethods.ContainsKey(resultName))
				{

					string soMethodName = String.Empty;
					// A named method must be a valid list method of the object. Without a method,
					// the object's default list method is used.
					if (soObjectParts.Length == 2)
					{
						soMethodName = SOUtils.GetValidListMethodName(soObject,
							StrUtils.RemoveQuotes(soObjectParts[1]));
						if (String.IsNullOrEmpty(soMethodName))
							throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
								DataProperties.ADP_E_MethodInvalid, soObject.Name,
								StrUtils.RemoveQuotes(soObjectParts[1])));
					}
					else
						soMethodName = SOUtils.GetDefaultListMethod(soObject).Name;
					_objectMethods.Add(resultName, soMethodName);
					soObject.MethodToExecute = soMethodName;
					// The index is valid only until the next key is inserted, because SortedList
					// indexes shift.
					return _objectMethods.IndexOfKey(resultName);
				}
				else
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_AmbiguousSmartObject, resultName));
			}
			else
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
					DataProperties.ADP_E_SmartObject, "FROM", soObjectParts[0]));
		}

		/// <summary>
		/// Resolves each SELECT item in order. index is the SELECT position used as the sorted key
		/// in _objectProperties. An asterisk is expanded in place. For example, "SELECT *, Name" on
		/// an object returning Id, Name, Title stores Id at 0, Name at 1 and Title at 2, and the
		/// later "Name" at 3 becomes a clone.
		/// </summary>
		void ParseAllProperties(Match match)
		{
			int index = 0;
			foreach (Capture capture in match.Groups["property"].Captures)
			{
				IList<string> associateObjects = ParsePropertyDeclaration(
					capture.Value, index);
				foreach (string associateObject in associateObjects)
				{
					SmartObject soObject = SOUtils.GetCachedSmartObject(
						_cmd.Connection, associateObject);
					// Replace any asterisks with SmartProperties
					// returned by the Method being invoked.
					if (soObject != null)
					{
						int asteriskIndex = -1;
						// The loop repeats while any "*" remains, in case an object collected more
						// than one asterisk.
						while ((asteriskIndex = _objectProperties[associateObject].IndexOfValue("*")) >= 0)
						{
							_objectProperties[associateObject].RemoveAt(asteriskIndex);
							// The decrement and re-increment make the first expanded property
							// reuse the asterisk's position.
							index--;
							foreach (SmartProperty soProperty in
								soObject.ListMethods[_objectMethods[associateObject]].ReturnProperties)
							{
								if (!_objectProperties[associateObject].ContainsValue(soProperty.Name))
								{
									index++;
									_objectProperties[associateObject].Add(index, soProperty.Name);
								}
								else
									AddPropertyClone(associateObject, soProperty.Name, String.Empty);

								// With AutoAlias off, each expanded column gets a plain alias
								// equal to its property name.
								if (!_cmd.Connection.AutoAlias)
								{
									string propertyNameKey = associateObject + "_" + soProperty.Name;
									if (!_propertyAliases.ContainsKey(propertyNameKey))
										_propertyAliases.Add(propertyNameKey, soProperty.Name);
								}
							}
						}
					}
				}
				index++;
			}
		}
		/// <summary>
		/// Registers an extra column for a property that is already selected, under a new GUID key.
		/// Its column name is the alias, or the property name when there is no alias. For example,
		/// "Name, Name AS N2" adds the pair ("Orders_Name", guid) and the alias guid → "N2".
		/// </summary>
		void AddPropertyClone(string objectName, string propertyName, string propertyAlias)
		{
			if (String.IsNullOrEmpty(propertyName))
				throw new ArgumentNullException("propertyName");
			bool isUniqueAlias = true;
			if (!String.IsNullOrEmpty(propertyAlias))
			{
				foreach (KeyValuePair<string, string> propertyAliasEntry in _propertyAliases)
				{
					// Aliases are compared case-insensitively against every existing column name,
					// including plain property names.
					if (propertyAlias.Equals(propertyAliasEntry.Value,
						StringComparison.CurrentCultureIgnoreCase))
					{
						isUniqueAlias = false;
						break;
					}
				}
			}
			if (!isUniqueAlias)
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
					DataProperties.ADP_E_AmbiguousAlias, "SELECT", "SmartProperty", propertyAlias));

			string propertyNameKeySource = objectName + "_" + propertyName;
			string propertyNameKeyTarget = Guid.NewGuid().ToString();
			if (!String.IsNullOrEmpty(propertyAlias))
			{
				_propertyAliases.Add(propertyNameKeyTarget, propertyAlias);
				_propertyClones.Add(new KeyValuePair<string, string>(
					propertyNameKeySource, propertyNameKeyTarget));
			}
			else
			{
				_propertyAliases.Add(propertyNameKeyTarget, propertyName);
				_propertyClones.Add(new KeyValuePair<string, string>(
					propertyNameKeySource, propertyNameKeyTarget));
			}
		}
		/// <summary>
		/// Matches a single SELECT item again and resolves it. A qualified item must name a
		/// declared object and its declared method. An unqualified item binds to the first declared
		/// object, in sorted order, whose method returns it, while "*" binds to every declared
		/// object. Returns the object names the property was recorded under.
		/// </summary>
		List<string> ParsePropertyDeclaration(
			string soPropertyDeclaration, int propertyIndex)
		{
			Match match = Regex.Match(soPropertyDeclaration,
				@"^" + PropertyPattern, RegexOptions.IgnoreCase);

			List<string> propertyList = new List<string>();
			string propertyName = StrUtils.RemoveQuotes(match.Groups["property_name"].Value);
			// For "o.*" or "*", property_name is empty, so the asterisk is detected from the end
			// of the whole item.
			if (String.IsNullOrEmpty(propertyName) &&
				match.Groups["property"].Value.EndsWith("*"))
				propertyName = "*";

			if (match.Groups["property_object"].Captures.Count >= 1)
			{
				string[] soObjectParts = Regex.Split(StrUtils.RemoveQuotes(
					match.Groups["property_object"].Captures[0].Value), @"\.");
				string soObjectNameKey = StrUtils.RemoveQuotes(soObjectParts[0]);
				if (!_objectMethods.ContainsKey(soObjectNameKey))
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_UndeclaredIdentifier, soObjectNameKey,
						"SmartObject", "FROM"));

				string soMethodName = String.Empty;
				// The method comes from a dotted first qualifier or from a second qualifier.
				// Otherwise the declared method is assumed, and any method found must equal the
				// declared one.
				if (soObjectParts.Length == 2)
					soMethodName = StrUtils.RemoveQuotes(soObjectParts[1]);
				else if (match.Groups["property_object"].Captures.Count == 2)
					soMethodName = StrUtils.RemoveQuotes(
						match.Groups["property_object"].Captures[1].Value);
				else
					soMethodName = _objectMethods[soObjectNameKey];
				if (!_objectMethods[soObjectNameKey].Equals(soMethodName,
					StringComparison.CurrentCultureIgnoreCase))
					throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
						DataProperties.ADP_E_UndeclaredIdentifier, soMethodName,
						"SmartMethod", "FROM"));

				SmartObject soObject = SOUtils.GetSmartObject(_cmd.Connection, soObjectNameKey);
				if (soObject != null)
				{
					propertyList.Add(soObjectNameKey);
					// An empty name from GetValidParameterName falls through to the
					// PropertyResolve error at the end.
					if (!propertyName.Equals("*"))
						propertyName = SOUtils.GetValidParameterName(soObject,
							soMethodName, propertyName, "OUT");
				}
			}
			else if (_objectMethods.Count > 0)
			{
				bool isAsterisk = false;
				foreach (string soObjectName in _objectMethods.Keys)
				{
					SmartObject soObject = SOUtils.GetSmartObject(
						_cmd.Connection, soObjectName);
					if (soObject != null)
					{
						if (propertyName.Equals("*"))
							isAsterisk = true;
						else
						{
							string soMethodName = _objectMethods[soObjectName];
							string validName = SOUtils.GetValidParameterName(
								soObject, soMethodName, propertyName, "OUT");
							// This object lacks the property, so the loop tries the next declared
							// object.
							if (String.IsNullOrEmpty(validName))
								continue;
							propertyName = validName;
						}

						if (!String.IsNullOrEmpty(propertyName))
						{
							// Store the parent method and continue
							// in case of multiple objects. Use the alias
							// and the guid in the case of joins.
							if (SOUtils.IsAliasedSmartObject(soObject))
								propertyList.Add(soObject.ResultName);
							else
								propertyList.Add(soObjectName);
							if (!isAsterisk)
								break;
						}
					}
				}
			}

			if (!String.IsNullOrEmpty(propertyName))
			{
				string propertyAlias = StrUtils.RemoveQuotes(match.Groups["property_alias"].Value);
				foreach (string objectName in propertyList)
				{
					if (!_objectProperties.ContainsKey(objectName))
						_objectProperties.Add(objectName, new SortedList<int, string>());
					// A property seen a second time becomes a clone, except "*", which
					// ParseAllProperties expands.
					if (!_objectProperties[objectName].ContainsValue(propertyName) ||
						propertyName.Equals("*"))
						_objectProperties[objectName].Add(propertyIndex, propertyName);
					else
						AddPropertyClone(objectName, propertyName, propertyAlias);

					// An alias entry is stored when an alias is given or AutoAlias is off. Only
					// the first entry per "object_property" key is kept.
					if (!String.IsNullOrEmpty(propertyAlias) || !_cmd.Connection.AutoAlias)
					{

						if (!propertyName.Equals("*"))
						{
							string propertyNameKey = objectName + "_" + propertyName;
							if (!_propertyAliases.ContainsKey(propertyNameKey))
							{
								if (String.IsNullOrEmpty(propertyAlias))
									_propertyAliases.Add(propertyNameKey, propertyName);
								else
									_propertyAliases.Add(propertyNameKey, propertyAlias);
							}
						}
					}
				}
			}
			else
				throw new SODataProviderException(String.Format(CultureInfo.CurrentCulture,
					DataProperties.ADP_E_PropertyResolve, match.Groups["property_name"].Value));

			return propertyList;
		}

		/// <summary>
		/// Fills in method and result name for objects reached through the association graph, which
		/// may not appear in FROM. A ResultName that is not a GUID counts as an alias and is looked
		/// up in _objectMethods. Undeclared objects get the default list method and a GUID result
		/// name.
		/// </summary>
		void InitializeObject(SmartObject soObject)
		{
			if (String.IsNullOrEmpty(soObject.MethodToExecute))
			{
				string soObjectName = String.Empty;

				if (String.IsNullOrEmpty(soObject.ResultName) == false
					&& StrUtils.IsGuid(soObject.ResultName) == false)
					soObjectName = soObject.ResultName;
				else
					soObjectName = soObject.Name;

				if (_objectMethods.ContainsKey(soObjectName))
					soObject.MethodToExecute = _objectMethods[soObjectName];
				else
					soObject.MethodToExecute = SOUtils.GetDefaultListMethod(soObject).Name;
			}
			if (String.IsNullOrEmpty(soObject.ResultName))
				soObject.ResultName = Guid.NewGuid().ToString();
		}
		/// <summary>
		/// Accepts two kinds of join: cross joins (type none with no conditions) and any join that
		/// has conditions. Joins with a type but no conditions are dropped. The From object of the
		/// first accepted join becomes _joinDetails.From, whose list method ExecuteWHERE runs.
		/// </summary>
		void AddJoin(Join join, SmartObject fromObject)
		{
			if (join != null)
			{
				if (join.Conditions.Count == 0
					&& join.Type == JoinType.none)
				{

					if (_joinDetails.From == null || String.IsNullOrEmpty(_joinDetails.From.Name))
						_joinDetails.From = fromObject;

					_joinDetails.Joins.Add(join);
				}
				else if (join.Conditions.Count > 0)
				{
					if (_joinDetails.From == null || String.IsNullOrEmpty(_joinDetails.From.Name))
						_joinDetails.From = fromObject;

					_joinDetails.Joins.Add(join);
				}
			}
		}
		void AddCrossJoin(SmartObject fromObject, SmartObject toObject)
		{
			Join join = NewManualJoin("CROSS", fromObject, String.Empty, toObject, String.Empty);
			AddJoin(join, fromObject);
		}

		/// <summary>
		/// On the manual path, each object in _joinConditions is passed with all earlier objects to
		/// InitializeManualJoin. On the auto path, every ordered pair of declared objects is joined
		/// along the shortest association path.
		/// </summary>
		void InitializeJoins()
		{
			if (!_autoJoin)
			{
				SmartObject soObject = null;
				List<SmartObject> lhsObjects = new List<SmartObject>();
				foreach (KeyValuePair<string, KeyValuePair<string, ConditionParser>> condition in _joinConditions)
				{
					KeyValuePair<string, ConditionParser> conditionPart = condition.Value;
					if (conditionPart.Key == null)
						soObject = SOUtils.GetCachedSmartObject(_cmd.Connection, condition.Key);
					else
					{
						soObject = SOUtils.GetCachedSmartObject(_cmd.Connection, condition.Key);
						if (soObject != null)
							InitializeManualJoin(lhsObjects, soObject,
								conditionPart.Key, conditionPart.Value);
					}
					// Every object, including the first FROM object with no join type, becomes a
					// possible left side for the objects after it.
					lhsObjects.Add(soObject);
				}
			}
			else
			{
				List<string> soObjectNames = new List<string>();
				foreach (string methodName in _objectMethods.Keys)
					soObjectNames.Add(methodName);

				SmartObject[] soObjects = SOUtils.GetSmartObjects(
					_cmd.Connection, soObjectNames.ToArray(), true);
				if (soObjects == null || soObjects.Length == 0)
					return;

				List<string> soDeclarations = new List<string>();
				foreach (SmartObject soObject in soObjects)
					soDeclarations.Add(soObject.Name);

				soDeclarations.Sort(); // to create unique graphs in WebServices
				_soGraph = new SmartObjectGraph(_cmd.Connection, _cmd.Connection.SOManagementServer.
					GetSmartObjectGraph(soDeclarations.ToArray()));
				if (_soGraph == null)
					return;

				SmartObject fromObject = null;
				SmartObject toObject = null;
				// loop through each method and search both directions
				for (int fromIndex = 0; fromIndex < soObjectNames.Count; fromIndex++)
				{
					// Get the SO methods in question f(x) and f(y)
					fromObject = SOUtils.GetSmartObject(_cmd.Connection, soObjectNames[fromIndex]);

					for (int toIndex = 0; toIndex < soObjectNames.Count; toIndex++)
					{
						// check for same method
						if (fromIndex == toIndex)
							continue;

						toObject = SOUtils.GetSmartObject(_cmd.Connection,
							soObjectNames[toIndex]);

						InitializeAutoJoin(fromObject, toObject);
					}
				}
			}
		}
		/// <summary>
		/// With no condition, the right object is cross-joined with every earlier object. With a
		/// condition, only earlier objects named on the opposite side get a join. Each matching
		/// property pair adds one condition to a single join, up to the length of the shorter
		/// property list. For example, "a.Id = b.AId AND a.Code = b.Code" gives one join with two
		/// conditions.
		/// </summary>
		void InitializeManualJoin(List<SmartObject> lhsObjects, SmartObject rhsObject,
			string joinType, ConditionParser joinCondition)
		{
			foreach (SmartObject lhsObject in lhsObjects)
			{
				string lhsObjectName = lhsObject.Name;
				if (SOUtils.IsAliasedSmartObject(lhsObject))
					lhsObjectName = lhsObject.ResultName;
				string rhsObjectName = rhsObject.Name;
				if (SOUtils.IsAliasedSmartObject(rhsObject))
					rhsObjectName = rhsObject.ResultName;

				Join manualJoin = null;
				if (joinCondition == null)
					AddCrossJoin(lhsObject, rhsObject);
				else if (joinCondition.LHSObjects.Keys.Count > 0 &&
					joinCondition.RHSObjects.Keys.Count > 0)
				{
					int propertyCount = 1;
					bool? conditionOrientation = null;
					if (joinCondition.LHSObjects.ContainsKey(lhsObjectName) &&
						joinCondition.RHSObjects.ContainsKey(rhsObjectName))
					{
						conditionOrientation = true;
						if (joinCondition.LHSObjects[lhsObjectName].Count <=
							joinCondition.RHSObjects[rhsObjectName].Count)
							propertyCount = joinCondition.LHSObjects[lhsObjectName].Count;
						else
							propertyCount = joinCondition.RHSObjects[rhsObjectName].Count;
					}
					// The reversed orientation is checked second, so when both orientations match,
					// the reversed one wins.
					if (joinCondition.RHSObjects.ContainsKey(lhsObjectName) &&
						joinCondition.LHSObjects.ContainsKey(rhsObjectName))
					{
						conditionOrientation = false;
						if (joinCondition.RHSObjects[lhsObjectName].Count <=
							joinCondition.LHSObjects[rhsObjectName].Count)
							propertyCount = joinCondition.RHSObjects[lhsObjectName].Count;
						else
							propertyCount = joinCondition.LHSObjects[rhsObjectName].Count;
					}
					if (conditionOrientation != null)
					{
						for (int index = 0; index < propertyCount; index++)
						{
							string lhsPropertyName = String.Empty;
							string rhsPropertyName = String.Empty;
							if (conditionOrientation == true)
							{
								lhsPropertyName = joinCondition.LHSObjects[lhsObjectName][index];
								rhsPropertyName = String.Empty;
								if (!"CROSS".Equals(joinType, StringComparison.OrdinalIgnoreCase))
									rhsPropertyName = joinCondition.RHSObjects[rhsObjectName][index];
							}
							else if (conditionOrientation == false)
							{
								lhsPropertyName = joinCondition.RHSObjects[lhsObjectName][index];
								rhsPropertyName = String.Empty;
								if (!"CROSS".Equals(joinType, StringComparison.OrdinalIgnoreCase))
									rhsPropertyName = joinCondition.LHSObjects[rhsObjectName][index];
							}

							// For each property create a condition that the query processor can understand
							if (manualJoin == null)
								// condition of the join
								manualJoin = NewManualJoin(joinType, lhsObject,
									lhsPropertyName, rhsObject, rhsPropertyName);
							else
							{
								// should only have 1 join condition for multiple key
								SmartProperty fromProperty = lhsObject.Properties[lhsPropertyName];
								SmartProperty toProperty = rhsObject.Properties[rhsPropertyName];
								manualJoin.AddCondition(toProperty, fromProperty);
							}
						}
						AddJoin(manualJoin, lhsObject);
					}
				}
			}
		}
		/// <summary>
		/// Joins consecutive objects along the shortest association path. When there is no path, a
		/// cross join is added unless the pair is already joined in either direction. For example,
		/// the path A→B→C yields joins A-B and B-C.
		/// </summary>
		void InitializeAutoJoin(SmartObject lhsObject, SmartObject rhsObject)
		{
			Vertex<string, SmartObjectInfo> lhsVertex =
				_soGraph.Vertices[lhsObject.Name];
			Vertex<string, SmartObjectInfo> rhsVertex =
				_soGraph.Vertices[rhsObject.Name];

			// return shortest path without source but with target
			VertexCollection<string, SmartObjectInfo> pathFinder =
				_soGraph.TraverseShortestPath(lhsVertex, rhsVertex);

			if (pathFinder == null || pathFinder.Count == 0)
			{
				// Make sure the join hasn't been declared. 
				// This works for both inner and cross joins.
				if (FindJoin(lhsObject, rhsObject) == null &&
					FindJoin(rhsObject, lhsObject) == null)
					AddCrossJoin(lhsObject, rhsObject);
				return;
			}
			// get relevant so objects and populate so join details
			string[] soObjectNames = new string[pathFinder.Count + 1];

			if (SOUtils.IsAliasedSmartObject(lhsObject))
				soObjectNames[0] = lhsObject.ResultName;
			else
				soObjectNames[0] = lhsObject.Name;

			pathFinder.Keys.CopyTo(soObjectNames, 1);

			if (SOUtils.IsAliasedSmartObject(rhsObject))
				soObjectNames[pathFinder.Count] = rhsObject.ResultName;

			SmartObject[] soObjects = SOUtils.GetSmartObjects(
				_cmd.Connection, soObjectNames, false);

			if (soObjects == null || soObjects.Length == 0)
				return;

			// from and to objects overlap to identify direction of join
			for (int index = 1; index < soObjects.Length; index++)
			{
				SmartObject fromObj = soObjects[index - 1];
				SmartObject toObj = soObjects[index];

				if (fromObj == null || toObj == null)
					continue;

				InitializeObject(fromObj);
				InitializeObject(toObj);

				// populate join from the association defined on the from object
				if (FindJoin(fromObj, toObj) == null)
				{
					Join autoJoin = NewAutoJoin(fromObj, toObj);
					if (autoJoin != null)
						AddJoin(autoJoin, fromObj);
				}
			}
		}

		/// <summary>
		/// Matches by object reference, not by name.
		/// </summary>
		Join FindJoin(SmartObject lhsObject, SmartObject rhsObject)
		{
			foreach (Join join in _joinDetails.Joins)
			{
				if (ReferenceEquals(join.From, lhsObject) && ReferenceEquals(join.To, rhsObject))
					return join;
			}
			return null;
		}
		/// <summary>
		/// Each association from the left object to the right object's name becomes an inner join,
		/// with one condition per mapped property. When the right object is aliased, an association
		/// named like its ResultName wins at once, and otherwise the first match is kept as a
		/// fallback. When it is not aliased, the first match is taken.
		/// </summary>
		static Join NewAutoJoin(SmartObject lhsObject, SmartObject rhsObject)
		{
			Join autoJoin = null;
			foreach (Association association in lhsObject.Associations)
			{
				if (rhsObject.Name.Equals(association.SoName, StringComparison.CurrentCultureIgnoreCase))
				{
					Join tempJoin = new Join();
					tempJoin.Type = JoinType.inner; // should be able to support that of the method param's
					tempJoin.Scope = JoinScope.none;
					tempJoin.From = lhsObject;
					tempJoin.To = rhsObject;

					// add all association mappings as conditions
					foreach (AssociatedProperty associatedProperty in association.AssociatedProperties)
					{
						SmartProperty fromProperty = lhsObject.Properties[associatedProperty.MapTo];
						SmartProperty toProperty = rhsObject.Properties[associatedProperty.Name];
						tempJoin.AddCondition(toProperty, fromProperty);
					}

					// Update the most appropriate autoJoin
					// if there is a better candidate
					if (SOUtils.IsAliasedSmartObject(rhsObject) &&
						!rhsObject.ResultName.Equals(association.Name, StringComparison.CurrentCultureIgnoreCase))
					{
						if (autoJoin == null)
							autoJoin = tempJoin;
					}
					else
					{
						autoJoin = tempJoin;
						break;
					}
				}
			}
			return autoJoin;
		}
		/// <summary>
		/// Maps the uppercase keyword to a join type and scope. CROSS gets no properties or
		/// condition, and every other keyword needs both property names. The comparison is
		/// case-sensitive, which is why ParseAllSmartObjects uppercases the keyword first.
		/// </summary>
		static Join NewManualJoin(string joinType,
			SmartObject lhsObject, string lhsPropertyName,
			SmartObject rhsObject, string rhsPropertyName)
		{
			if (String.IsNullOrEmpty(joinType))
				throw new ArgumentNullException("joinType");
			if (lhsObject == null)
				throw new ArgumentNullException("lhsObject");
			if (!"CROSS".Equals(joinType))
			{
				if (String.IsNullOrEmpty(lhsPropertyName))
					throw new ArgumentNullException("lhsPropertyName");
				if (String.IsNullOrEmpty(rhsPropertyName))
					throw new ArgumentNullException("rhsPropertyName");
			}
			if (rhsObject == null)
				throw new ArgumentNullException("rhsObject");

			Join manualJoin = new Join();
			switch (joinType)
			{
				case "CROSS":
					manualJoin.Type = JoinType.none;
					manualJoin.Scope = JoinScope.none;
					break;
				case "INNER":
					manualJoin.Type = JoinType.inner;
					manualJoin.Scope = JoinScope.none;
					break;
				case "LEFT":
					manualJoin.Type = JoinType.outer;
					manualJoin.Scope = JoinScope.left;
					break;
				case "RIGHT":
					manualJoin.Type = JoinType.outer;
					manualJoin.Scope = JoinScope.right;
					break;
				case "FULL":
					manualJoin.Type = JoinType.outer;
					manualJoin.Scope = JoinScope.full;
					break;
			}
			manualJoin.From = lhsObject;
			manualJoin.To = rhsObject;
			if (!"CROSS".Equals(joinType))
			{
				SmartProperty fromProperty = lhsObject.Properties[lhsPropertyName];
				SmartProperty toProperty = rhsObject.Properties[rhsPropertyName];
				manualJoin.AddCondition(toProperty, fromProperty);
			}
			return manualJoin;
		}

		/// <summary>
		/// Filters no rows. It collects the list method of each declared object and writes the
		/// HAVING filter's values into their properties, using the command parameters.
		/// </summary>
		void ExecuteHAVING(ConditionParser havingCondition)
		{
			if (havingCondition == null)
				throw new ArgumentNullException("havingCondition");

			List<SmartMethodBase> soMethods = new List<SmartMethodBase>();
			foreach (KeyValuePair<string, string> method in _objectMethods)
			{
				SmartObject soObject = SOUtils.GetCachedSmartObject(_cmd.Connection, method.Key);
				if (soObject != null)
					soMethods.Add(soObject.ListMethods[method.Value]);
			}
			SOUtils.SetPropertiesFromFilter(soMethods.ToArray(), havingCondition.LogicalFilter,
				_cmd.Parameters);
		}
		/// <summary>
		/// Fills queryTable in place. The Filter is set or cleared on every call, so a filter from
		/// an earlier call does not carry over. A single object runs its own list, and joinDetails
		/// runs one joined list. A non-executable command leaves the table empty.
		/// </summary>
		void ExecuteSOListMethod(
			DataTable queryTable,
			SmartListMethod soListMethod,
			JoinDetails joinDetails,
			LogicalFilter logicalFilter)
		{
			if (queryTable == null)
				throw new ArgumentNullException("queryTable");
			if (soListMethod == null)
				throw new ArgumentNullException("soListMethod");
			if (!_cmd.IsExecutable)
				return;
			if (logicalFilter != null)
				soListMethod.Filter = logicalFilter;
			else
				soListMethod.Filter = null;

			SmartObjectList result = null;
			try
			{
				if (joinDetails == null)
				{
					result = _cmd.Connection.SOClientServer.ExecuteList(soListMethod.ParentObject);
				}
				else
					result = _cmd.Connection.SOClientServer.ExecuteList(joinDetails, String.Empty);
			}
			catch (SmartObjectException err1)
			{
				// SmartObject errors are handed to SOUtils.HandleSOError. Other exceptions
				// propagate.
				SOUtils.HandleSOError(_cmd, err1);
			}
			catch
			{
				throw;
			}
			if (result != null && result.SmartObjectsList.Count > 0)
				SOUtils.PopulateSOCollectionTable(queryTable, result.SmartObjectsList, true);
		}
		/// <summary>
		/// Builds one table covering every object's selected properties for a joined call. It
		/// returns null when no columns result, so the caller gets no table.
		/// </summary>
		DataTable ExecuteSOListMethod(
			SmartListMethod soListMethod, LogicalFilter logicalFilter)
		{
			if (soListMethod == null)
				throw new ArgumentNullException("soListMethod");
			DataTable queryTable = SOUtils.CreateQueryTable(
				_cmd.Connection, _cmd.Connection.AutoAlias, _objectProperties);
			if (queryTable == null || queryTable.Columns.Count == 0)
				return null;
			ExecuteSOListMethod(queryTable, soListMethod, _joinDetails,
				logicalFilter);
			return queryTable;
		}

		/// <summary>
		/// Joined queries make one call, with WHERE applied as the join filter rather than a method
		/// filter. Otherwise each declared object runs its own list with the same filter, and the
		/// tables are combined with DataUtil.CrossJoin. Clones, aliases and column names are then
		/// applied before the table is stored in _data.
		/// </summary>
		void ExecuteWHERE(ConditionParser whereCondition)
		{
			DataTable queryTable = null;
			if (_joinDetails != null && _joinDetails.Joins.Count > 0)
			{

				SmartListMethod soMethod = _joinDetails.From.ListMethods[_joinDetails.From.MethodToExecute];
				if (whereCondition != null)
				{
					LogicalFilter soFilter = whereCondition.LogicalFilter;
					if (soFilter != null)
						_joinDetails.JoinFilter = soFilter;
				}
				queryTable = ExecuteSOListMethod(soMethod, null);
			}
			else
			{
				DataTable tempTable = null;
				LogicalFilter soFilter = null;
				if (whereCondition != null)
					soFilter = whereCondition.LogicalFilter;

				foreach (string soObjectName in _objectMethods.Keys)
				{
					SmartObject soObject = SOUtils.GetCachedSmartObject(
						_cmd.Connection, soObjectName);
					if (soObject != null)
					{
						SmartListMethod soMethod = soObject.ListMethods[soObject.MethodToExecute];
						queryTable = SOUtils.CreateSOMethodTable(
							soMethod, true, null, _objectProperties[soObjectName], null, true);
						if (queryTable != null && queryTable.Columns.Count > 0)
						{
							ExecuteSOListMethod(queryTable,
								soMethod, null, soFilter);
							if (tempTable != null)
								queryTable = DataUtil.CrossJoin(tempTable, queryTable);
							tempTable = queryTable;
						}
						else
							queryTable = null;
					}
				}
				queryTable = tempTable;
			}
			if (queryTable != null)
			{
				SOUtils.CreateQueryClones(queryTable, _propertyClones);
				DataUtil.SetColumnAliases(queryTable, _propertyAliases);
				DataUtil.SetColumnNames(queryTable);
			}
			_data = queryTable;
		}

		#endregion

		#region Fixed IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Disposing releases the WHERE, HAVING and join-condition parsers. Both paths then clear
		/// every reference and set _disposed, so later calls return at once.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;
			if (disposing)
			{
				if (_whereStmt != null)
					_whereStmt.Dispose();
				if (_havingStmt != null)
					_havingStmt.Dispose();

				if (_joinConditions != null)
				{
					foreach (KeyValuePair<string, KeyValuePair<string, ConditionParser>> condition in _joinConditions)
					{
						if (condition.Value.Value != null)
							condition.Value.Value.Dispose();
					}
					_joinConditions.Clear();
				}

				if (_objectMethods != null)
					_objectMethods.Clear();
				if (_objectProperties != null)
					_objectProperties.Clear();
				if (_propertyAliases != null)
					_propertyAliases.Clear();
				if (_propertyClones != null)
					_propertyClones.Clear();
			}

			// Don’t dispose command, though clear its reference
			_cmd = null;
			_data = null;
			_query = null;
			_soGraph = null;
			_joinDetails = null;
			_whereStmt = null;
			_havingStmt = null;
			_joinConditions = null;
			_objectMethods = null;
			_objectProperties = null;
			_propertyAliases = null;
			_propertyClones = null;

			_disposed = true;
		}

		#endregion
	}
}
