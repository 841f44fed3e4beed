/*
 * Holds the outcome of running one SmartObject across its broker services, and turns the
 * per-service temp tables into SQL text and a data reader. BuildServiceSQL reads join XML into a
 * JoinTableCollection and stores the generated FROM clause and alias map in SvcJoin. SelectCommand
 * then calls GetSelectQuery, which emits "[name] as ( Select ... )". It uses the join SQL, a
 * single temp table, or a comma-separated cross product, and ReturnServiceMapping supplies the
 * column list. GetDataReader instead builds a one-row table from the first row of each service
 * result.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

#endregion

namespace SourceCode.SmartObjects.ServiceBroker
{
    /// <summary>
    /// Smart Object result.
    /// </summary>
    public class SmartObjectResult : IDisposable
    {
        /// <summary>
        /// Column name suffix for order preservation, which will be omitted from the returned results.
        /// </summary>
        public const string OrderSpecifier = "__X_K2_Order_Specifier__";

        #region Private Variables

        /// <summary>
        /// Backing field for Status; nothing in this class sets it.
        /// </summary>
        bool _totalstatus;
        Guid _smartobjectguid = Guid.Empty;
        string _smartobjectname = string.Empty;
        string _resultname = string.Empty;
        string _filter = string.Empty;
        /// <summary>
        /// Created lazily by the SmartObjectServiceResults getter, so it can still be null when
        /// Clear or Dispose run; both check for that.
        /// </summary>
        SmartObjectServiceResultCollection _serviceresults;
        Exception _exception;
        string _selectCommand = string.Empty;
        /// <summary>
        /// Set by BuildServiceSQL or by the cross-product branch of GetSelectQuery. While it is
        /// non-null, ReturnServiceMapping qualifies columns through its Names map instead of the
        /// raw temp table name.
        /// </summary>
        ServiceJoin _joinDetails;
        BrokerPackage _smartObject;
        /// <summary>
        /// Becomes true once GetSelectQuery takes its cross-product branch. After that the join
        /// branch is skipped even though SvcJoin is non-null.
        /// </summary>
        bool _isCartesian;

        /// <summary>
        /// The one-row table built by GetDataReader. This object keeps it and releases it in
        /// Dispose.
        /// </summary>
        DataTable _resultTable;

        /// <summary>
        /// A 0/1 flag swapped with Interlocked.Exchange, so the body of Dispose runs at most once
        /// even if it is called repeatedly or concurrently.
        /// </summary>
        int _isDisposed;
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Constructor
        /// </summary>
        internal SmartObjectResult(BrokerPackage smartObject)
        {
            // The package is dereferenced at once, so a null argument throws here. Its Guid and
            // Name seed the public properties, which callers may later overwrite.
            _smartObject = smartObject;
            _smartobjectguid = smartObject.Guid;
            _smartobjectname = smartObject.Name;
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~SmartObjectResult()
        {
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the smart object name
        /// </summary>
        public string SmartObjectName
        {
            get { return _smartobjectname; }
            set { _smartobjectname = value; }
        }
        /// <summary>
        /// Gets or sets the smart object guid
        /// </summary>
        public Guid SmartObjectGuid
        {
            get { return _smartobjectguid; }
            set { _smartobjectguid = value; }
        }
        /// <summary>
        /// Gets or sets the result name of this SmartObject
        /// </summary>
        public string ResultName
        {
            get
            {
                // Falls back to the SmartObject name when no result name is set. For example, name
                // "Customer" with an empty result name yields "Customer".
                if (string.IsNullOrEmpty(_resultname))
                {
                    return _smartobjectname;
                }
                return _resultname;
            }
            set { _resultname = value; }
        }
        /// <summary>
        /// Gets the formatted result name
        /// </summary>
        public string FormatedResultName
        {
            get
            {
                // GetSelectQuery uses this formatted form inside the brackets of its label, and
                // SmartObjectResultCollection uses it for lookups.
                return ServiceListsHelper.FormatSQLName(ResultName);
            }
        }
        /// <summary>
        /// Gets or sets the Status of this smart object. True = Success, False = Error
        /// </summary>
        public bool Status
        {
            get { return _totalstatus; }
            set { _totalstatus = value; }
        }
        /// <summary>
        /// Gets or sets the filter xml of this smart object.
        /// </summary>
        public string FilterXML
        {
            get { return _filter; }
            set { _filter = value; }
        }
        /// <summary>
        /// Collection of SmartObjectServiceResults, each item is a result from a broker service
        /// </summary>
        public SmartObjectServiceResultCollection SmartObjectServiceResults
        {
            get
            {
                // Lazy creation means reading this property never returns null unless a caller
                // assigns null through the setter.
                if (_serviceresults == null)
                {
                    _serviceresults = new SmartObjectServiceResultCollection();
                }
                return _serviceresults;
            }
            set
            {
                _serviceresults = value;
            }
        }
        /// <summary>
        /// Smart Object Level Exception
        /// </summary>
        public Exception SmartObjectException
        {
            get { return _exception; }
            set { _exception = value; }

        }
        /// <summary>
        /// ReadOnly: get the select command
        /// </summary>
        public string SelectCommand
        {
            get
            {
                // The query is rebuilt on every read. Building it has side effects: it sets
                // OrderPreservationColumnName and, in the cross-product case, replaces SvcJoin and
                // sets _isCartesian.
                return GetSelectQuery();
            }

        }
        /// <summary>
        /// Gets the Service Broker Join Details
        /// </summary>
        public ServiceJoin SvcJoin
        {
            get
            {
                return _joinDetails;
            }
            set
            {
                _joinDetails = value;
            }
        }
        /// <summary>
        /// Gets a bool indicating if there is any return data for this SmartObject
        /// </summary>
        public bool HasReturnRows
        {
            get
            {
                // True as soon as any service result has rows. An empty collection gives false.
                foreach (SmartObjectServiceResult sorsr in SmartObjectServiceResults)
                {
                    if (sorsr.HasReturnRows)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the Brokerpackage checked out.
        /// </summary>
        internal BrokerPackage SmartObject
        {
            get
            {
                return _smartObject;
            }
        }

        /// <summary>
        /// True if the ServiceObject implemented the paging.
        /// </summary>
        public bool ServiceHandledPaging { get; set; }

        /// <summary>
        /// The total number of records.
        /// </summary>
        public int ServiceTotalRecords { get; set; }

        /// <summary>
        /// Gets the column name used to preserve order for child entities.
        /// This column is omitted from the returned result.
        /// </summary>
        public string OrderPreservationColumnName { get; private set; }

        /// <summary>
        /// Indicates if it is a RowQuery.
        /// </summary>
        public bool IsSqlQuery { get; set; }

        #endregion

        #region Public Functions

        /// <summary>
        /// Builds the Service Object Transaction Join SQL Statement
        /// </summary>
        /// <param name="joinXML">string joinXML</param>
        /// <returns>ServiceJoin object</returns>
        public ServiceJoin BuildServiceSQL(string joinXML)
        {

            // Each call replaces any previous join details, including an alias map left by
            // GetSelectQuery.
            SvcJoin = new ServiceJoin();

            JoinTableCollection collection = new JoinTableCollection();
            string fromStatement = String.Empty;

            XmlDocument xdoc = new XmlDocument();
            // Clearing the resolver stops LoadXml from fetching external resources named in the
            // XML.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(joinXML);

            XPathNavigator root = xdoc.CreateNavigator();
            // Moves to the document element, so the relative path "from" below is looked up under
            // it.
            root.MoveToFirstChild();

            // select items in begin select
            XPathExpression resultNameXPath, serviceNameXPath, serviceGuidXPath, serviceObjectXPath, execBlockXPath;
            // Collects result names already placed on either side of a join. When no chained join
            // is found, it decides which side of an arbitrary remaining join becomes the left.
            List<string> leftVisited = new List<string>();

            // These attribute expressions are compiled once and reused for the <from> element and
            // for each join's <table> element.
            resultNameXPath = root.Compile("@resultname");
            serviceNameXPath = root.Compile("@servicename");
            serviceGuidXPath = root.Compile("@serviceguid");
            serviceObjectXPath = root.Compile("@serviceobject");
            execBlockXPath = root.Compile("@execblock");

            // variables to begin join
            string fromResultName, fromServiceName, fromServiceGuid, fromServiceObject, fromExecblock;
            // The left side of the previous join. It is the fallback when the current right table
            // has no join starting from it, i.e. when several joins branch from one table.
            string lastLeftResultName = "", lastLeftServiceName = "", lastLeftServiceGuid = "", lastLeftServiceObject = "", lastLeftExecBlock = "";
            string[] refColumnNames, newColumnNames;
            // True only during the first pass of the loop. On later passes the condition columns
            // are read with swapped attribute names.
            bool from = true;
            // The <from> element must carry all five attributes; a missing one makes
            // SelectSingleNode return null and .Value throw.
            XPathNavigator from1 = root.SelectSingleNode("from");
            fromResultName = from1.SelectSingleNode(resultNameXPath).Value;
            fromServiceName = from1.SelectSingleNode(serviceNameXPath).Value;
            fromServiceGuid = from1.SelectSingleNode(serviceGuidXPath).Value;
            fromServiceObject = from1.SelectSingleNode(serviceObjectXPath).Value;
            fromExecblock = from1.SelectSingleNode(execBlockXPath).Value;
            // Maps the service object and execution block to the temp table of a matching service
            // result. It throws when none matches.
            string tableName = GetTableName(fromServiceObject, fromExecblock);

            // Names maps each temp table to its alias. Only the first alias seen for a table is
            // kept.
            if (!SvcJoin.Names.ContainsKey(tableName))
            {
                SvcJoin.Names.Add(tableName, fromResultName);
            }

            // Notes: In every service not all of the results will be used in the join
            fromStatement = String.Format("{0} as {1}", tableName, ServiceListsHelper.InsertBrackets(fromResultName));

            // Only the first JoinTable created gets From = true.
            bool newTable = true;
            // Each pass deletes the join it used, so the loop ends when <joins> is empty. A
            // missing <joins> element throws here.
            while (from1.SelectSingleNode("joins").HasChildren)
            {
                // create the sql select statement
                bool start = false;
                // First tries to chain: find a join whose left side is the current table, which
                // after the first pass is the previous right table (A to B, then B to C).
                XPathNavigator join1 = from1.SelectSingleNode(String.Format("joins/join[@fromresultname = '{0}' and @fromservicename = '{1}' and @fromserviceobject = '{2}' and @fromserviceguid = '{3}']", fromResultName, fromServiceName, fromServiceObject, fromServiceGuid));
                // create from statement
                if (join1 == null)
                {
                    // Branching fallback: look for another join from the previous left. For A to B
                    // and A to C, after A to B the current table is B; no join starts from B, so A
                    // to C is found and the left is reset to A.
                    join1 = from1.SelectSingleNode(String.Format("joins/join[@fromresultname = '{0}' and @fromservicename = '{1}' and @fromserviceobject = '{2}' and @fromserviceguid = '{3}']", lastLeftResultName, lastLeftServiceName, lastLeftServiceObject, lastLeftServiceGuid));

                    fromResultName = lastLeftResultName;
                    fromServiceGuid = lastLeftServiceGuid;
                    fromServiceName = lastLeftServiceName;
                    fromServiceObject = lastLeftServiceObject;
                    fromExecblock = lastLeftExecBlock;

                }
                if (join1 == null)
                {
                    // Last resort: take the first remaining join. If its left side was already
                    // visited it is used as written. Otherwise it is flipped: its <table> becomes
                    // the left, and start = true makes its from attributes the right side.
                    join1 = from1.SelectSingleNode("joins/join");
                    var leftResultName = join1.GetAttribute("fromresultname", "");
                    string rightResultName = join1.SelectSingleNode("table/@resultname").Value;
                    if (leftVisited.Contains(leftResultName))
                    {
                        fromResultName = join1.GetAttribute("fromresultname", "");
                        fromServiceGuid = join1.GetAttribute("fromserviceguid", "");
                        fromServiceName = join1.GetAttribute("fromservicename", "");
                        fromServiceObject = join1.GetAttribute("fromserviceobject", "");
                        fromExecblock = join1.GetAttribute("execblock", "");
                        start = false;
                    }
                    else
                    {
                        fromResultName = join1.SelectSingleNode("table/@resultname").Value;
                        fromServiceGuid = join1.SelectSingleNode("table/@serviceguid").Value;
                        fromServiceName = join1.SelectSingleNode("table/@servicename").Value;
                        fromServiceObject = join1.SelectSingleNode("table/@serviceobject").Value;
                        fromExecblock = join1.SelectSingleNode("table/@execblock").Value;
                        start = true;
                    }

                }
                // Marks both sides as visited for later passes of the last-resort lookup.
                if (join1 != null)
                {
                    leftVisited.Add(fromResultName);
                    string rightResultName = join1.SelectSingleNode("table/@resultname").Value;
                    leftVisited.Add(rightResultName);
                }

                JoinType joinType;

                // `&&` binds tighter than `||`, so LeftOuterJoin covers type "outer" with scope
                // "none", or any non-inner type with scope "left". Right and full need type
                // "outer". Anything else becomes InnerJoin. For example, type "inner" with scope
                // "left" is InnerJoin because the first test wins.
                if (join1.GetAttribute("type", "").Equals("inner"))
                {
                    joinType = JoinType.InnerJoin;
                }
                else if (join1.GetAttribute("type", "").Equals("outer") && join1.GetAttribute("scope", "").Equals("none") || join1.GetAttribute("scope", "").Equals("left"))
                {
                    joinType = JoinType.LeftOuterJoin;
                }
                else if (join1.GetAttribute("type", "").Equals("outer") && join1.GetAttribute("scope", "").Equals("right"))
                {
                    joinType = JoinType.RightOuterJoin;
                }
                else if (join1.GetAttribute("type", "").Equals("outer") && join1.GetAttribute("scope", "").Equals("full"))
                {
                    joinType = JoinType.FullOuterJoin;
                }
                else
                {
                    joinType = JoinType.InnerJoin;
                }
                // Type "none" overrides every branch above; no ON conditions are then emitted for
                // this pair.
                if (join1.GetAttribute("type", "").Equals("none"))
                {
                    joinType = JoinType.None;
                }

                // The navigator now stands on <table>. The right-side attributes and the
                // <conditions> child are read relative to it.
                join1.MoveToChild("table", "");

                // get the right table details
                string toResultName, toServiceName, toServiceGuid, toServiceObject, toExecblock;
                // In the normal orientation the right side is the <table> element. In the flipped
                // case it is the join's own from attributes: the navigator climbs to <join>, reads
                // them, and returns to its first child.
                if (!start)
                {
                    toResultName = join1.SelectSingleNode(resultNameXPath).Value;
                    toServiceName = join1.SelectSingleNode(serviceNameXPath).Value;
                    toServiceGuid = join1.SelectSingleNode(serviceGuidXPath).Value;
                    toServiceObject = join1.SelectSingleNode(serviceObjectXPath).Value;
                    toExecblock = join1.SelectSingleNode(execBlockXPath).Value;
                }
                else
                {
                    join1.MoveToParent();
                    toResultName = join1.SelectSingleNode("@fromresultname").Value;
                    toServiceGuid = join1.SelectSingleNode("@fromserviceguid").Value;
                    toServiceName = join1.SelectSingleNode("@fromservicename").Value;
                    toServiceObject = join1.SelectSingleNode("@fromserviceobject").Value;
                    toExecblock = join1.SelectSingleNode("@execblock").Value;
                    join1.MoveToFirstChild();
                }
                string toTableName;
                toTableName = GetTableName(toServiceObject, toExecblock);
                if (!SvcJoin.Names.ContainsKey(toTableName))
                {
                    SvcJoin.Names.Add(toTableName, toResultName);
                }

                // A fresh entry is used only when neither the pair nor the right table is already
                // in the collection; otherwise the existing entry is reused.
                JoinTable jTable = new JoinTable(TableType.ServiceObject);
                // Keys join service object name and block number by plain concatenation. For
                // example, "Orders" with block "1" gives "Orders1".
                if (!collection.Contains(fromServiceObject + fromExecblock, toServiceObject + toExecblock))
                {
                    // A right table already added through another join reuses that entry instead
                    // of adding a second one.
                    if (collection.Contains(toServiceObject + toExecblock))
                    {
                        jTable = collection[toServiceObject + toExecblock];
                    }
                    else
                    {
                        // From/ToResultName hold temp table names. From/ToTableName hold "temp as
                        // [alias]" text for the SQL builder.
                        jTable.FromResultName = GetTableName(fromServiceObject, fromExecblock);
                        jTable.ToResultName = GetTableName(toServiceObject, toExecblock);
                        jTable.FromTableName = String.Format("{0} as {1}", jTable.FromResultName, ServiceListsHelper.InsertBrackets(fromResultName));
                        jTable.ToTableName = String.Format("{0} as {1}", jTable.ToResultName, ServiceListsHelper.InsertBrackets(toResultName));
                        // Throws FormatException when the serviceguid attribute is not a valid
                        // GUID string.
                        jTable.ObjectGuid = new Guid(toServiceGuid);
                        jTable.ObjectName = toServiceObject;
                        jTable.JoinType = joinType;
                        jTable.From = newTable;
                        collection.Add(jTable);

                    }

                }
                else
                {
                    jTable = collection[fromServiceName, toServiceName];
                }
                newTable = false;
                // The condition text below uses bracketed aliases. These bracketed values also
                // move into the from/lastLeft variables at the end of the pass.
                fromResultName = ServiceListsHelper.InsertBrackets(fromResultName);
                toResultName = ServiceListsHelper.InsertBrackets(toResultName);


                // add the join conditions
                if (joinType != JoinType.None)
                {

                    // One condition yields one column pair, so both arrays are sized to the
                    // condition count.
                    XPathNodeIterator conditions = join1.SelectSingleNode("conditions").SelectChildren("condition", "");
                    refColumnNames = new string[conditions.Count];
                    newColumnNames = new string[conditions.Count];
                    int condcounter = 0;
                    while (conditions.MoveNext())
                    {
                        // In the normal orientation the left column comes from frompropertyname
                        // and the right from propertyname. For example, frompropertyname "Id" and
                        // propertyname "CustId" on aliases [A] and [B] give [A].Id = [B].CustId,
                        // after FormatProperty formatting. In the flipped case the two attributes
                        // trade sides.
                        if (start)
                        {
                            refColumnNames[condcounter] = String.Format("{0}.{1}", fromResultName,
                                                            FormatProperty(conditions.Current.GetAttribute("propertyname", "")));
                        }
                        else
                        {
                            newColumnNames[condcounter] = String.Format("{0}.{1}", toResultName,
                                                                FormatProperty(conditions.Current.GetAttribute("propertyname", "")));
                        }
                        // If a Left workflow and a right workflow are joining,
                        // and the specified property has been mapped  differently on the each of the methods then we use the XML attributes to get the Property names
                        // swapped around
                        if (!from)
                        {
                            if (start)
                            {
                                newColumnNames[condcounter] = String.Format("{0}.{1}", toResultName,
                                                                       FormatProperty(
                                                                           conditions.Current.GetAttribute(
                                                                               "frompropertyname", "")));
                            }
                            else
                            {
                                refColumnNames[condcounter] = String.Format("{0}.{1}", fromResultName,
                                                                       FormatProperty(
                                                                           conditions.Current.GetAttribute(
                                                                               "frompropertyname", "")));
                            }
                        }
                        else
                        {
                            refColumnNames[condcounter] = String.Format("{0}.{1}", fromResultName,
                                                                  FormatProperty(
                                                                      conditions.Current.GetAttribute(
                                                                          "frompropertyname", "")));
                        }

                        condcounter++;
                    }

                    // The first condition of an entry with no conditions yet gets "ON"; every
                    // other one gets "AND". Two conditions on a fresh entry give "ON a = b " then
                    // "AND c = d ".
                    for (int j = 0; j < refColumnNames.Length; j++)
                    {
                        if (j == 0)
                        {
                            if (collection[jTable.FromResultName, jTable.ToResultName].Conditions.Count > 0)
                            {
                                collection[jTable.FromResultName, jTable.ToResultName].Conditions.Add(
                                    String.Format("AND {0} = {1} ", refColumnNames[j], newColumnNames[j]));
                            }
                            else
                            {
                                collection[jTable.FromResultName, jTable.ToResultName].Conditions.Add(
                                    String.Format("ON {0} = {1} ", refColumnNames[j], newColumnNames[j]));

                            }
                        }
                        else
                        {
                            collection[jTable.FromResultName, jTable.ToResultName].Conditions.Add(
                                String.Format("AND {0} = {1} ", refColumnNames[j], newColumnNames[j]));

                        }

                    }
                }


                // Climbs from <table> to <join> and deletes it from the in-memory document; this
                // removal is what ends the while loop.
                join1.MoveToParent();
                join1.DeleteSelf();


                // Shift for the next pass: the current left is kept as the fallback, and the right
                // table becomes the new left.
                lastLeftResultName = fromResultName;
                lastLeftServiceObject = fromServiceObject;
                lastLeftServiceGuid = fromServiceGuid;
                lastLeftServiceName = fromServiceName;
                lastLeftExecBlock = fromExecblock;
                fromResultName = toResultName;
                fromServiceName = toServiceName;
                fromServiceObject = toServiceObject;
                fromExecblock = toExecblock;
                fromServiceGuid = toServiceGuid;
                from = false;

            }
            // The SQL starts from the first table's "temp as [alias]" text and appends the
            // collected joins.
            SvcJoin.SQL = ServiceListsHelper.BuildSQLQuery(fromStatement, collection);
            SvcJoin.JoinTables = collection;
            return SvcJoin;
        }
        /// <summary>
        /// Returns the temp table of the first service result whose ResultName and ExecutionBlockNo
        /// equal the arguments, compared with ordinal ==. It throws if there is none.
        /// </summary>
        private string GetTableName(string fromServiceResult, string executionBlockNo)
        {
            foreach (SmartObjectServiceResult service in SmartObjectServiceResults)
            {
                if (service.ResultName == fromServiceResult)
                {
                    if (service.ExecutionBlockNo == executionBlockNo)
                    {
                        return service.TempTableName;
                    }
                }
            }
            throw new Exception(String.Format("Table name not found: {0}", fromServiceResult));

        }
        private string FormatProperty(string property)
        {
            return ServiceListsHelper.FormatProperty(property);
        }
        /// <summary>
        /// Chooses between three shapes: the join SQL when SvcJoin exists and no cross product was
        /// used, a single temp table, or a comma list of every temp table with rows.
        /// </summary>
        private string GetSelectQuery()
        {
            StringBuilder sbuilder = new StringBuilder();
            // Output looks like "[Name] as (" then "Select cols From source" then ")", each on its
            // own line. Only the cross-product branch can return an empty string instead.
            sbuilder.AppendLine(String.Format("[{0}] as (", FormatedResultName));
            if (SvcJoin != null && !_isCartesian)
            {
                string cols = ReturnServiceMapping();
                sbuilder.AppendLine(String.Format("Select {0} From {1}", cols, SvcJoin.SQL));
            }
            else if (SmartObjectServiceResults.Count == 1)
            {
                // A single result is selected directly from its temp table, whether or not it has
                // rows.
                SmartObjectServiceResult sosr = SmartObjectServiceResults[0];
                string cols = ReturnServiceMapping();
                var format = "Select {0} From {1}";
                // Order preservation is skipped for raw SQL queries. Example: temp table "[#t1]"
                // is unbracketed to "#t1" and re-bracketed as "[#t1__X_K2_Order_Specifier__]". The
                // select becomes "Select cols, [__X_K2_Order_Specifier__] AS
                // [#t1__X_K2_Order_Specifier__] From [#t1]".
                if (sosr.HasOrderPreservation && !IsSqlQuery)
                {
                    // Get the qualifier from the temp table: if bracketed, remove first to get standard prefix form
                    this.OrderPreservationColumnName = sosr.TempTableName.StartsWith("[", StringComparison.Ordinal) && sosr.TempTableName.EndsWith("]", StringComparison.Ordinal)
                        ? sosr.TempTableName.Substring(1, sosr.TempTableName.Length - 2)
                        : sosr.TempTableName;

                    // Append our order specifier and re-bracket the qualified temp table name
                    this.OrderPreservationColumnName = "[" + this.OrderPreservationColumnName + OrderSpecifier + "]";

                    // Have to include our order column as part of the output
                    format = "Select {0}, [{2}] AS {3} From {1}";
                }

                // Without order preservation the format has only {0} and {1}; String.Format
                // ignores the extra arguments.
                sbuilder.AppendLine(String.Format(CultureInfo.InvariantCulture, format, cols, sosr.TempTableName, OrderSpecifier, this.OrderPreservationColumnName));

            }
            else
            {
                // SvcJoin is replaced with one whose Names map each temp table to its formatted
                // name. ReturnServiceMapping therefore emits "[formatted].[col]" and never reads
                // the join SQL.
                StringBuilder tables = new StringBuilder();
                SvcJoin = new ServiceJoin();

                string split = string.Empty;
                string t;
                foreach (SmartObjectServiceResult sosr in SmartObjectServiceResults)
                {
                    // Only results with both rows and a temp table take part. Listing their tables
                    // with commas makes the query a cross product.
                    if (sosr.HasReturnRows && sosr.HasTempTable)
                    {
                        t = ServiceListsHelper.FormatSQLName(sosr.TempTableName);
                        SvcJoin.Names.Add(sosr.TempTableName, t);
                        tables.AppendLine(split);
                        tables.Append(sosr.TempTableName);
                        split = ",";
                    }
                }
                string cols = ReturnServiceMapping();

                // Set before the empty check, so the join branch stays disabled even when this
                // call returns "".
                _isCartesian = true;
                if (tables.ToString().Length == 0)
                {
                    // No qualifying temp table: an empty string, with no label or parentheses.
                    return "";
                }
                sbuilder.AppendLine(String.Format("Select {0} From {1}", cols, tables.ToString()));
            }
            sbuilder.AppendLine(")");
            return sbuilder.ToString();
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose of the result
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is empty, so suppressing it only saves the finalization pass.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposing SmartObjectResult
        /// </summary>
        /// <param name="disposing">bool: Disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the first caller sees 0 and does the cleanup; later calls do nothing.
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                // Cleanup happens only for an explicit Dispose; nothing here calls Dispose(false).
                if (disposing)
                {
                    _smartobjectname = null;
                    _resultname = null;
                    _exception = null;
                    _filter = null;

                    if (_resultTable != null)
                    {
                        // Rows are cleared before disposal, so any DataTableReader still open over
                        // this table sees no data.
                        _resultTable.Clear();
                        _resultTable.Dispose();
                        _resultTable = null;
                    }

                    if (_serviceresults != null)
                    {
                        // The service result collection disposes each of its items before being
                        // dropped.
                        _serviceresults.Dispose();
                        _serviceresults = null;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Empties the service result list without disposing its items. It does nothing when the
        /// list was never created.
        /// </summary>
        internal void Clear()
        {
            if (_serviceresults != null)
            {
                _serviceresults.Clear();
            }
        }
        /// <summary>
        /// Walks each execution block and each service result with rows and a temp table whose
        /// block number and service object name match it. Every returned property's property-type
        /// mapping yields one select expression keyed by "[mapping name]". A later hit for the same
        /// key replaces the earlier one. With no hits it returns "*" so the query stays valid.
        /// </summary>
        internal string ReturnServiceMapping()
        {
            Dictionary<string, string> cols = new Dictionary<string, string>();

            foreach (ExecutionBlock eb in SmartObject.ExecutionBlocks)
            {
                string execBlockName = eb.ExecutionBlockNo;
                string svoName = eb.ServiceObjectName;

                foreach (SmartObjectServiceResult sosr in SmartObjectServiceResults)
                {
                    if (sosr.HasReturnRows && sosr.HasTempTable)
                    {
                        string temptable;
                        if (SvcJoin != null)
                        {
                            // The qualifier is "[alias].[" through the SvcJoin map when join
                            // details exist, otherwise "temptable.[". The closing bracket is added
                            // after the property name below.
                            temptable = string.Format("[{0}].[", SvcJoin.Names[sosr.TempTableName]);
                        }
                        else
                        {
                            temptable = string.Format("{0}.[", sosr.TempTableName);
                        }
                        // This stays empty, so every column alias is just the bracketed mapping
                        // name.
                        string executionblock = string.Empty;
                        if (sosr.ExecutionBlockNo == execBlockName && sosr.ServiceObject.Name == svoName)
                        {
                            foreach (ExecutionBlockProperty prop in eb.Properties)
                            {
                                foreach (Mapping map in prop.Mappings)
                                {
                                    // Properties the service did not return are skipped even when
                                    // the block maps them.
                                    var indexOf = sosr.ReturnProperties.IndexOf(prop.Name);
                                    string mname = string.Format("[{0}{1}]", executionblock, map.Name);
                                    if (indexOf != -1)
                                    {
                                        // An XPath mapping reads inside the XML column. The XML
                                        // type uses .query(); other types use .value() as
                                        // nvarchar(max). For example, qualifier "[A].[", property
                                        // "Data", XPath "/r/n" and mapping "Name" give
                                        // "[A].[Data].value('(/r/n)[1]','nvarchar(max)') as
                                        // [Name]".
                                        if (map.XPath != null && (int)map.Type == (int)MappingType.property)
                                        {
                                            string xpath = map.XPath;
                                            if (cols.ContainsKey(mname))
                                            {
                                                cols.Remove(mname);
                                            }
                                            if (map.XmlMappingType == XmlMappingType.XML)
                                            {
                                                cols.Add(mname,
                                                         string.Format("{0}{1}].query('{2}') as [{3}{4}]", temptable,
                                                                       prop.Name, xpath, executionblock, map.Name));

                                            }
                                            else
                                            {
                                                cols.Add(mname,
                                                         string.Format(
                                                             "{0}{1}].value('({2})[1]','nvarchar(max)') as [{3}{4}]",
                                                             temptable, prop.Name, xpath, executionblock,
                                                             map.Name));
                                            }
                                        }
                                        else if ((int)map.Type == (int)MappingType.property)
                                        {
                                            if (cols.ContainsKey(mname))
                                            {
                                                cols.Remove(mname);
                                            }
                                            // A plain mapping renames the column. For example,
                                            // "[A].[Cust] as [CustomerName]".
                                            cols.Add(mname, String.Format("{0}{1}] as [{2}{3}]", temptable,
                                                prop.Name, executionblock, map.Name));
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            StringBuilder output = new StringBuilder();
            string split = string.Empty;
            if (cols.Count == 0)
            {
                return "*";
            }
            // One expression per line, each after the first prefixed with a comma.
            foreach (KeyValuePair<string, string> col in cols)
            {
                output.AppendLine(string.Format("{0}{1}", split, col.Value));
                split = ",";
            }
            return output.ToString();
        }

        /// <summary>
        /// Uses the same walk as ReturnServiceMapping but returns only the "[mapping name]"
        /// aliases. Remove followed by Add moves a repeated name to the end of the list. It throws
        /// instead of returning "*" when nothing qualifies.
        /// </summary>
        internal string GetReturnColumns()
        {
            List<string> cols = new List<string>();

            foreach (ExecutionBlock eb in SmartObject.ExecutionBlocks)
            {
                string execBlockName = eb.ExecutionBlockNo;
                string svoName = eb.ServiceObjectName;

                foreach (SmartObjectServiceResult sosr in SmartObjectServiceResults)
                {
                    if (sosr.HasReturnRows && sosr.HasTempTable)
                    {

                        string executionblock = string.Empty;
                        if (sosr.ExecutionBlockNo == execBlockName && sosr.ServiceObject.Name == svoName)
                        {
                            foreach (ExecutionBlockProperty prop in eb.Properties)
                            {
                                foreach (Mapping map in prop.Mappings)
                                {
                                    var indexOf = sosr.ReturnProperties.IndexOf(prop.Name);
                                    string mname = string.Format("[{0}{1}]", executionblock, map.Name);
                                    if (indexOf != -1)
                                    {
                                        if (map.XPath != null && (int)map.Type == (int)MappingType.property)
                                        {
                                            if (cols.Contains(mname))
                                            {
                                                cols.Remove(mname);
                                            }
                                            cols.Add(mname);
                                        }
                                        else if ((int)map.Type == (int)MappingType.property)
                                        {
                                            if (cols.Contains(mname))
                                            {
                                                cols.Remove(mname);
                                            }
                                            cols.Add(mname);
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
            }
            StringBuilder output = new StringBuilder();
            string split = string.Empty;
            if (cols.Count == 0)
            {
                throw new Exception(
                    string.Format("No return properties.  SmartObject: [{0}] Method: [{1}]", _smartObject.Name,
                                  _smartObject.Method.Name));
            }
            foreach (string col in cols)
            {
                output.AppendLine(string.Format("{0}{1}", split, col));
                split = ",";
            }
            return output.ToString();
        }
        /// <summary>
        /// Returns "[mapping name]" for the first property-type mapping of a returned property, in
        /// block, result, property and mapping order. Unlike the methods above, it does not check
        /// XPath. It throws when nothing qualifies.
        /// </summary>
        internal string FirstColumnName()
        {
            foreach (ExecutionBlock eb in SmartObject.ExecutionBlocks)
            {
                string execBlockName = eb.ExecutionBlockNo;
                string svoName = eb.ServiceObjectName;
                foreach (SmartObjectServiceResult sosr in SmartObjectServiceResults)
                {
                    if (sosr.HasReturnRows && sosr.HasTempTable)
                    {
                        // This stays empty, so the result carries no table qualifier.
                        string temptable = String.Empty;
                        if (sosr.ExecutionBlockNo == execBlockName && sosr.ServiceObject.Name == svoName)
                        {
                            foreach (ExecutionBlockProperty prop in eb.Properties)
                            {
                                foreach (Mapping map in prop.Mappings)
                                {

                                    if ((int)map.Type == (int)MappingType.property && sosr.ReturnProperties.IndexOf(prop.Name) != -1)
                                    {
                                        return string.Format("[{0}{1}]", temptable, map.Name);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            throw new Exception("Could not get first column name");

        }
        /// <summary>
        /// Only results with a data table, return rows, a known execution block and at least one
        /// row contribute, and only their first row is read. Each value is written into the
        /// ExecuteSmartObject properties; the one-row table is then filled from those properties.
        /// </summary>
        internal DbDataReader GetDataReader()
        {
            _resultTable = new DataTable();
            ExecuteSmartObject es = SmartObject.ExecuteSmartObject;
            foreach (SmartObjectServiceResult sosr in SmartObjectServiceResults)
            {

                if (sosr.HasDataTable && sosr.HasReturnRows && SmartObject.ExecutionBlocks.Exists(sosr.ExecutionBlockNo) && sosr.ResultTable.Rows.Count >= 1)
                {
                    var executionBlock = SmartObject.ExecutionBlocks.GetExecutionBlock(sosr.ExecutionBlockNo);
                    var props = executionBlock.Properties;

                    foreach (DataColumn c in sosr.ResultTable.Columns)
                    {

                        object o = sosr.ResultTable.Rows[0][c];
                        string value = null;
                        if (o != DBNull.Value)
                        {
                            // A DateTime is round-tripped through its current-culture text and
                            // written in sortable "s" form (yyyy-MM-ddTHH:mm:ss). If parsing fails
                            // the value stays null.
                            if (o is DateTime)
                            {
                                DateTime dt;
                                if (DateTime.TryParse(o.ToString(), CultureInfo.CurrentCulture.DateTimeFormat, DateTimeStyles.None, out dt))
                                {
                                    value = String.Format("{0:s}", dt);
                                }
                            }
                            else
                            {
                                value = sosr.ResultTable.Rows[0][c].ToString();
                            }
                        }

                        // Columns with no matching block property are dropped; their computed
                        // value is unused.
                        if (!props.Contains(c.ColumnName))
                        {
                            continue;
                        }

                        var prop = props[c.ColumnName];
                        // The property type name is compared with the Xml type name
                        // case-insensitively.
                        var isXml = prop.Type.ToString().ToLowerInvariant() == SoType.Xml.ToString().ToLowerInvariant();
                        foreach (Mapping map in prop.Mappings)
                        {
                            if ((int)map.Type == (int)MappingType.property)
                            {
                                string propertyName = map.Name;
                                if (isXml)
                                {
                                    // Empty values or mappings without an XPath leave the property
                                    // untouched. LoadXml throws on malformed XML, and an XPath
                                    // that matches nothing also leaves the property unchanged.
                                    if (!String.IsNullOrEmpty(value) && !String.IsNullOrEmpty(map.XPath))
                                    {
                                        XmlDocument temp = new XmlDocument();
                                        temp.XmlResolver = null;
                                        temp.LoadXml(value);
                                        string xPath = map.XPath;
                                        if (temp.SelectSingleNode(xPath) != null)
                                        {
                                            string propValue = "";
                                            // The XML mapping type takes the node's inner markup.
                                            // A text node gives its value, and any other node
                                            // falls back to inner markup.
                                            if (map.XmlMappingType == XmlMappingType.XML)
                                            {
                                                propValue = temp.SelectSingleNode(xPath).InnerXml;

                                            }
                                            else if (temp.SelectSingleNode(xPath).NodeType == XmlNodeType.Text)
                                            {
                                                propValue = temp.SelectSingleNode(xPath).Value;
                                            }
                                            else
                                            {
                                                propValue = temp.SelectSingleNode(xPath).InnerXml;
                                            }
                                            es.Properties[propertyName].Value = propValue;
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-XML properties get the raw text, which is null for
                                    // DBNull or an unparsed date.
                                    es.Properties[propertyName].Value = value;
                                }

                                // A column is added once per mapping name. If several blocks map
                                // the same name, the row gets whichever value was written to the
                                // property last.
                                if (!_resultTable.Columns.Contains(propertyName))
                                {
                                    _resultTable.Columns.Add(propertyName);
                                }
                            }
                        }
                    }
                }
            }
            // Null, not an empty reader, when no column was mapped.
            if (_resultTable.Columns.Count == 0)
            {
                return null;
            }
            // Cells are read back from the ExecuteSmartObject properties, so they show whatever
            // those properties hold, not only values set in this call.
            DataRow dr = _resultTable.NewRow();
            foreach (DataColumn col in _resultTable.Columns)
            {
                dr[col] = es.Properties[col.ColumnName].Value;
            }
            _resultTable.Rows.Add(dr);
            // The reader wraps _resultTable, which this object still owns and clears on Dispose.
            return new DataTableReader(_resultTable);
        }

        /// <summary>
        /// Collection of special columns which will be omitted from the returned results.
        /// </summary>
        internal static readonly HashSet<string> SpecialColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { SmartObjectResult.OrderSpecifier };
    }
}
