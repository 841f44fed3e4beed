/*
 * Exports an app's data tables as CSV files and decides whether a user may export them.
 * ExportDataToCSV branches on AppType. Survey apps go through ExportDataForSurvey, which builds
 * per-instance summary and breakdown reports from question responses and adds the raw survey
 * tables. Other apps go through ExportDataForDataApp, which finds every table sharing the primary
 * object's namespace and reads each one, with optional date and user filters. Both paths render
 * tables into shared StringBuilder fields and wrap each text into a FileProperty, one DataExport
 * per file. ValidateUserAccess stores Export, UserOnly or Denied in UserAccess.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SourceCode.Data;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using System.Linq;
using System.Configuration;

namespace SourceCode.SmartObjects.Services.AppWizard
{

    #region Service Description
    /// <summary>
    /// Registered as a service object; every property marked with PropertyAttribute is an input or
    /// output of the service methods, and each exported file is returned as a separate DataExport
    /// whose ResultCSV and TableName carry the file.
    /// </summary>
    [ServiceObject("ExportAppData", "Export App Data", "Export data related to app")]
    internal class DataExport
    {

        #region Constructor

        /// <summary>
        /// Parameterless so the service layer can create the object; the export methods also use it
        /// to build the result objects they return.
        /// </summary>
        public DataExport() { }

        #endregion

        #region Private Properties
        /// <summary>
        /// Lists the app's tables, those whose names start with the namespace followed by
        /// _SmartObject_, leaving out names ending in Reviewer, sorted by name so the export order
        /// stays stable; the namespace is passed as a parameter rather than concatenated.
        /// </summary>
        private static readonly string _getDataTablesForApp = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE @NameSpace + ''_SmartObject_%'' AND TABLE_NAME NOT LIKE ''%Reviewer'' ORDER BY TABLE_NAME;' EXEC sp_executesql @Sql, N'@NameSpace NVARCHAR(MAX)', @NameSpace = @NameSpace;";
        /// <summary>
        /// Command timeout in seconds, applied to every Dac created in this class.
        /// </summary>
        private static readonly int _commandTimeout = 30;
        /// <summary>
        /// Name suffixes of tables skipped by GetTableNames; a table named
        /// Sales_SmartObject_Attachment ends with Attachment and is therefore never exported.
        /// </summary>
        private static readonly string[] _systemTables = new string[] { "AppSetting", "Administrator", "AppReference", "Attachment" };
        /// <summary>
        /// Filter template for child tables: rows are selected when their primary object key
        /// appears among rows that pass the date and user filter, so a child row is kept or dropped
        /// together with the rows it links to. The bracketed placeholders are filled by
        /// ReplaceTableFilterStrings and the table name goes through QUOTENAME.
        /// </summary>
        private static readonly string _getTableDataWithFilter = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@TableName) + ' WHERE [{PrimaryObjectKey}] IN (SELECT [{PrimaryObjectKey}] FROM [SmartBoxData].' + QUOTENAME(@TableName) + ' WHERE [{StartDate}][{EndDate}][{FQN}]);' EXEC sp_executesql @Sql, N'@UserFQN NVARCHAR(MAX)', @UserFQN = @UserFQN;";
        /// <summary>
        /// Filter template for the primary table, where the date and user conditions apply directly
        /// to its own rows.
        /// </summary>
        private static readonly string _getMainDataSourceTableDataWithFilter = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@TableName) + ' WHERE [{StartDate}][{EndDate}][{FQN}]; ' EXEC sp_executesql @Sql, N'@UserFQN NVARCHAR(MAX)', @UserFQN = @UserFQN;";
        /// <summary>
        /// Reads a whole table; used when no filter is set or the table has no CreatedOn column to
        /// filter on.
        /// </summary>
        private static readonly string _getTableDataNoFilter = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@TableName) + '; ' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Returns 1 when the table has a CreatedOn column and 0 otherwise; the table name is
        /// placed into the placeholder as text before execution, not passed as a parameter.
        /// </summary>
        private static readonly string _getTestCreatedOnColumn = @"IF EXISTS(SELECT 1 FROM sys.columns WHERE Name = N'CreatedOn' AND OBJECT_ID = OBJECT_ID(N'[SmartBoxData].[[{TableName}]]')) BEGIN SELECT 1; END ELSE BEGIN SELECT 0; END";
        /// <summary>
        /// Authorization data is read in full and never filtered by date or user.
        /// </summary>
        private static readonly string _getAuthorizationTableData = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@TableName) + ';' EXEC sp_executesql @Sql;";
        private static readonly string _getSurveyTableData = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@TableName) + ';' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Response rows for one survey instance, selected by HeaderID, with the column list
        /// spelled out instead of SELECT *.
        /// </summary>
        private static readonly string _getSurveyDetailsByInstanceNoAttachments = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT  [ResponseID], [QuestionID], [ParticipantID], [HeaderID], [QuestionResponse], [AdditionalDetail] FROM [SmartBoxData].' + QUOTENAME(@TableName) + ' WHERE HeaderID = @PrimaryKeyID;' EXEC sp_executesql @Sql, N'@PrimaryKeyID NVARCHAR(MAX)', @PrimaryKeyID = @PrimaryKeyID;";
        /// <summary>
        /// All columns of a survey table for one instance, selected by HeaderID.
        /// </summary>
        private static readonly string _getSurveyDetailsByInstance = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@TableName) + ' WHERE HeaderID = @PrimaryKeyID;' EXEC sp_executesql @Sql, N'@PrimaryKeyID NVARCHAR(MAX)', @PrimaryKeyID = @PrimaryKeyID;";
        /// <summary>
        /// Survey instance rows from the header table; [{Where}] becomes WHERE only when at least
        /// one filter is set, so an unfiltered export produces a plain SELECT.
        /// </summary>
        private static readonly string _getSurveyInstances = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@HeaderTableName) + ' [{Where}] [{StartDate}][{EndDate}][{FQN}];' EXEC sp_executesql @Sql, N'@UserFQN NVARCHAR(MAX)', @UserFQN = @UserFQN;";
        /// <summary>
        /// After the namespace is substituted, this is split on commas into the four survey tables
        /// that are exported raw for each instance.
        /// </summary>
        private static readonly string _surveyTables = @"[{NameSpace}]_SmartObject_Question,[{NameSpace}]_SmartObject_QuestionOption,[{NameSpace}]_SmartObject_Response,[{NameSpace}]_SmartObject_Participant";
        private static readonly string _questionTableName = @"[{NameSpace}]_SmartObject_Question";
        /// <summary>
        /// Returns 1 when the user has a non-deleted row in the app's administrator table; callers
        /// test only whether the scalar is null.
        /// </summary>
        private static readonly string _dataApprovalAndSurveyAdminQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT 1 FROM [SmartBoxData].' + QUOTENAME(@AdminTableName) + ' WHERE UniqueName = @UserFQN AND IsDeleted = 0;' EXEC sp_executesql @Sql, N'@UserFQN NVARCHAR(MAX)', @UserFQN = @UserFQN;";
        /// <summary>
        /// Returns two result sets: every authorization level, then the authorization rows of the
        /// given user.
        /// </summary>
        private static readonly string _dataCollaborationAdminQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@AuthLevelTableName) + '; SELECT * FROM [SmartBoxData].' + QUOTENAME(@UserAuthTableName) + ' WHERE UniqueName = @UserFQN;' EXEC sp_executesql @Sql, N'@UserFQN NVARCHAR(MAX)', @UserFQN = @UserFQN;";
        /// <summary>
        /// Written in place of an empty answer in the free-text report so the respondent's line is
        /// not blank.
        /// </summary>
        private static readonly string _noResponseValue = "- No Response -";
        /// <summary>
        /// Written before each instance in the combined survey summary so the instances can be told
        /// apart.
        /// </summary>
        private static readonly string _instanceSeperator = "#####     Instance     #####";
        #endregion

        #region Private Fields
        private Guid _appID;
        /// <summary>
        /// Always holds the name with dots already replaced by underscores.
        /// </summary>
        private string _primaryObjectName;
        private string _userFQN;
        private string _appType;
        /// <summary>
        /// DateTime.MinValue means no start filter; the same holds for _endDate.
        /// </summary>
        private DateTime _startDate = DateTime.MinValue;
        private DateTime _endDate = DateTime.MinValue;
        private bool _filePerDataObject;
        /// <summary>
        /// Holds the serialized FileProperty value of one exported file.
        /// </summary>
        private string _resultCSV;
        private string _tableName;
        private bool _includeColumnNames;
        /// <summary>
        /// Stays empty until ValidateUserAccess runs; that method returns null only while this is
        /// still empty.
        /// </summary>
        private string _userAccess = string.Empty;
        /// <summary>
        /// The part of PrimaryObjectName before _SmartObject_, set by ExportDataForSurvey and
        /// ValidateUserAccess and used to build the app's other table names.
        /// </summary>
        private string _nameSpace = string.Empty;
        /// <summary>
        /// Key column name of the primary object, such as OrderID for Sales_SmartObject_Order, used
        /// to link child tables in filtered queries.
        /// </summary>
        private string _primaryObjectKey = string.Empty;
        /// <summary>
        /// Collects the CSV text of the table data; it is replaced for every file, so it holds only
        /// what belongs to the file being built.
        /// </summary>
        private StringBuilder _sb;
        /// <summary>
        /// Survey summary report text; the breakdown builder below receives the per-participant
        /// lines for the same questions.
        /// </summary>
        private StringBuilder _sbSurveySummaryData;
        private StringBuilder _sbSurveyBreakdownData;
        /// <summary>
        /// Holds the result sets of the question most recently loaded by one of the
        /// Write...Responses methods.
        /// </summary>
        private DataSet _dsQuestionData;
        /// <summary>
        /// Compared with AuthorizationLevelID values to pick the user-specific rule in
        /// GetUserAccessForDataCollaboration; _accessDenied is compared the same way.
        /// </summary>
        private static readonly string _accessUserSpecific = "9590694F-61C3-4B78-BB7E-F27437734B7A";
        private static readonly string _accessDenied = "0887B0D4-CC4A-4675-AF31-AB98EC6246F4";
        #endregion

        #region Properties

        //Application related properties
        [PropertyAttribute("AppID", SoType.Guid, "App ID", "Application ID to retrieve data for")]
        public Guid AppID
        {
            get { return _appID; }
            set { _appID = value; }
        }

        /// <summary>
        /// The setter turns every dot into an underscore, so Sales.App_SmartObject_Order is stored
        /// as Sales_App_SmartObject_Order; assigning null throws NullReferenceException.
        /// </summary>
        [PropertyAttribute("PrimaryObjectName", SoType.Text, "Primary Object Name", "Name of Primary SmartObject")]
        public string PrimaryObjectName { get { return _primaryObjectName; } set { _primaryObjectName = value.Replace('.', '_'); } }

        /// <summary>
        /// When null or empty, no creator filter is applied; when set, only rows whose
        /// CreatedByUniqueName equals it are exported.
        /// </summary>
        [PropertyAttribute("UserFQN", SoType.Text, "User Unique Name", "User Unique Name")]
        public string UserFQN { get { return _userFQN; } set { _userFQN = value; } }

        /// <summary>
        /// Compared case-insensitively with the app type IDs in Constants to choose the export path
        /// and the access rule.
        /// </summary>
        [PropertyAttribute("AppType", SoType.Text, "App Type", "App Type")]
        public string AppType { get { return _appType; } set { _appType = value; } }

        //Data scope and filters related properties
        [PropertyAttribute("FilePerDataObject", SoType.YesNo, "File Per Data Object", "Export each data table in a separate file")]
        public bool FilePerDataObject { get { return _filePerDataObject; } set { _filePerDataObject = value; } }

        /// <summary>
        /// Left at DateTime.MinValue, no lower CreatedOn bound is applied.
        /// </summary>
        [PropertyAttribute("StartDate", SoType.DateTime, "Start Date", "Date to start retrieving data on")]
        public DateTime StartDate { get { return _startDate; } set { _startDate = value; } }

        /// <summary>
        /// Left at DateTime.MinValue, no upper CreatedOn bound is applied.
        /// </summary>
        [PropertyAttribute("EndDate", SoType.DateTime, "End Date", "Date to end retrieving data on")]
        public DateTime EndDate { get { return _endDate; } set { _endDate = value; } }

        /// <summary>
        /// When true, a header row of column names follows each table-name line in the CSV.
        /// </summary>
        [PropertyAttribute("IncludeColumnNames", SoType.YesNo, "Include Column Names", "Include column headers as the first row in the resulting file")]
        public bool IncludeColumnNames { get { return _includeColumnNames; } set { _includeColumnNames = value; } }

        //Data exportation related properties
        [PropertyAttribute("ResultCSV", SoType.File, "Result CSV File", "Result CSV File")]
        public string ResultCSV { get { return _resultCSV; } set { _resultCSV = value; } }

        /// <summary>
        /// Name of the exported file without its .csv extension.
        /// </summary>
        [PropertyAttribute("TableName", SoType.Text, "Table Name", "Name of table exported")]
        public string TableName { get { return _tableName; } set { _tableName = value; } }

        //Data access related properties
        [PropertyAttribute("UserAccess", SoType.Text, "User Access", "User Access Level")]
        public string UserAccess { get { return _userAccess; } set { _userAccess = value; } }

        #endregion

        #region Private methods
        /// <summary>
        /// Reads the HostServerDB entry from the application configuration; if that entry is
        /// missing, the indexer returns null and this line throws.
        /// </summary>
        private static string BuildConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString;
        }

        /// <summary>
        /// Builds the export list with the primary table first, then every other table of the same
        /// namespace in the name order the query returns. The primary table is skipped when the
        /// query returns it, so it appears only once, and tables ending with a system suffix are
        /// left out. For Sales_SmartObject_Order the namespace is Sales; a name without
        /// _SmartObject_ makes IndexOf return -1 and Substring throw.
        /// </summary>
        private List<string> GetTableNames(Dac dac)
        {
            List<string> TableNames = new List<string>();

            TableNames.Add(PrimaryObjectName);
            string NameSpace = PrimaryObjectName.Substring(0, PrimaryObjectName.IndexOf("_SmartObject_"));
            DataTable dt = dac.ExecuteDataTable(CommandType.Text, _getDataTablesForApp, "NameSpace", NameSpace);

            foreach (DataRow Row in dt.Rows)
            {
                if (Row["TABLE_NAME"].ToString() != PrimaryObjectName)
                {
                    //Ignore system tables
                    if (_systemTables.Any(Row["TABLE_NAME"].ToString().EndsWith) != true)
                    {
                        TableNames.Add(Row["TABLE_NAME"].ToString());
                    }
                }
            }

            return TableNames;
        }

        private string ReplaceTableFilterStrings(string Query)
        {
            bool NoFilter = true;

            //Replace Start Date
            if (StartDate > DateTime.MinValue)
            {
                NoFilter = false;
                // The fragment lands inside the quoted string that builds @Sql, so each tripled
                // quote closes that string, concatenates the value and opens it again, leaving the
                // date quoted in the generated statement.
                Query = Query.Replace("[{StartDate}]", "[CreatedOn] >= ''' + @StartDate + '''");
            }
            else
            {
                Query = Query.Replace("[{StartDate}]", "");
            }

            // With both dates set, the token is wrapped in AND and kept, so the end-date step that
            // follows replaces it and the two conditions join with AND.
            if ((StartDate > DateTime.MinValue) && (EndDate > DateTime.MinValue))
            {
                Query = Query.Replace("[{EndDate}]", " AND [{EndDate}] ");
            }


            //Replace End Date
            if (EndDate > DateTime.MinValue)
            {
                NoFilter = false;
                // Survey apps compare the end timestamp inclusively. Other apps cast it to a date
                // and add one day, so an end date of day D includes every row created at any time
                // on D.
                if (AppType.Equals(SourceCode.SmartObjects.Services.AppWizard.Constants.SurveyAppTypeID.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    Query = Query.Replace("[{EndDate}]", "[CreatedOn] <= ''' + @EndDate + ''' ");
                }
                else
                {
                    Query = Query.Replace("[{EndDate}]", "[CreatedOn] < DATEADD(DAY, 1, CAST(''' + @EndDate + ''' AS DATE))");
                }
            }
            else
            {
                Query = Query.Replace("[{EndDate}]", "");
            }

            //Replace User FQN
            if ((UserFQN != null) && (UserFQN.Length > 0))
            {
                NoFilter = false;
                // AND is prefixed only when a date condition comes before, so a user-only filter
                // does not start with a dangling AND.
                Query = Query.Replace("[{FQN}]", ((StartDate > DateTime.MinValue) || (EndDate > DateTime.MinValue) ? " AND " : "") + "[CreatedByUniqueName] = @UserFQN");
            }
            else
            {
                Query = Query.Replace("[{FQN}]", "");
            }

            //Replace Primary Object key
            Query = Query.Replace("[{PrimaryObjectKey}]", "' + QUOTENAME(@PrimaryObjectKey) + '");

            // [{Where}] appears only in _getSurveyInstances; the other templates already contain a
            // literal WHERE.
            if (NoFilter)
            {
                Query = Query.Replace("[{Where}]", "");
            }
            else
            {
                Query = Query.Replace("[{Where}]", "WHERE");
            }

            return Query;
        }


        /// <summary>
        /// Picks the template for one of the raw survey tables by name suffix. Question and
        /// QuestionOption are read whole, because they are shared by every instance. Response is
        /// read for one HeaderID with its explicit column list, and any other table, Participant in
        /// this file, is read for one HeaderID with all columns.
        /// </summary>
        private string GetSurveyTableDataQuery(string TableName, string InstanceID)
        {
            string Query = "";

            if ((TableName.EndsWith("_SmartObject_Question")) || TableName.EndsWith("_SmartObject_QuestionOption"))
            {
                Query = _getSurveyTableData;
            }
            else if (TableName.EndsWith("SmartObject_Response"))
            {
                Query = _getSurveyDetailsByInstanceNoAttachments;
            }
            else
            {
                Query = _getSurveyDetailsByInstance;
            }

            return Query;
        }

        /// <summary>
        /// Chooses the read query for one data-app table. Authorization tables are never filtered.
        /// When any date or user filter is set, the primary table is filtered on its own columns.
        /// Other tables are filtered through the primary object key only if they have a CreatedOn
        /// column, and are read in full otherwise. With no filter at all, every table is read in
        /// full.
        /// </summary>
        private string GetTableDataQuery(Dac dac, string TableName, bool isMainDataSource)
        {
            //Authorization Table is a special case and should not be filtered
            if (TableName.EndsWith("_SmartObject_UserAuthorization"))
            {
                return _getAuthorizationTableData.Replace("[{TableName}]", TableName);
            }

            string Query;
            if ((StartDate > DateTime.MinValue) || (EndDate > DateTime.MinValue) || !string.IsNullOrEmpty(UserFQN))
            {
                if (isMainDataSource)
                {
                    Query = ReplaceTableFilterStrings(_getMainDataSourceTableDataWithFilter);
                }
                else  //Check to see if the table contains the default columns needed to filter on
                {
                    // One extra round trip per non-primary table, made only when a filter is
                    // active.
                    var Result = dac.ExecuteScalar(CommandType.Text, _getTestCreatedOnColumn.Replace("[{TableName}]", TableName));
                    if (Result.ToString() == "1") //Query to test column returns 1 if columns are there and 0 is columns are not
                    {
                        Query = ReplaceTableFilterStrings(_getTableDataWithFilter);
                    }
                    else
                    {
                        Query = _getTableDataNoFilter;
                    }
                }
            }
            else
            {
                Query = _getTableDataNoFilter;
            }

            return Query.Replace("[{TableName}]", TableName);
        }

        /// <summary>
        /// Quotes a value for CSV only when it contains a comma, quote, carriage return or line
        /// feed, doubling every quote inside. For example, a"b,c becomes "a""b,c" and plain text is
        /// returned unchanged.
        /// </summary>
        private static string StringToCSVCell(string str)
        {
            if (str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"");
                foreach (char nextChar in str)
                {
                    sb.Append(nextChar);
                    if (nextChar == '"')
                        sb.Append("\"");
                }
                sb.Append("\"");
                return sb.ToString();
            }

            return str;
        }

        /// <summary>
        /// Escapes text for a LIKE pattern in DataTable.Select: *, %, [ and ] are wrapped in
        /// brackets so they match literally, and single quotes are doubled to stay inside the
        /// quoted pattern. For example, 50% off becomes 50[%] off and it's becomes it''s.
        /// </summary>
        private static string EscapeLikeValue(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '*' || c == '%' || c == '[' || c == ']')
                    sb.Append('[').Append(c).Append(']');
                else if (c == '\'')
                    sb.Append("''");
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends one CSV cell, then either ends the line or adds a comma followed by a space, so
        /// cells written this way carry a leading space after the first one.
        /// </summary>
        private static void AddValueToFile(string value, StringBuilder stringBuilder, bool isLastLine)
        {
            stringBuilder.Append(StringToCSVCell(value));

            if (isLastLine)
            {
                stringBuilder.AppendLine();
            }
            else
            {
                stringBuilder.Append(", ");
            }
        }

        /// <summary>
        /// Writes one table into _sb: a line with the table name, an optional header row, then one
        /// line per row with the cells joined by commas and no spaces. Cell values go through
        /// StringToCSVCell, but column names are written as they are.
        /// </summary>
        private void GetTableData(DataTable table)
        {
            //Table Header is Table Name
            _sb.AppendLine(table.TableName);

            //Next we filter in column names if the Include Column name option is checked
            if (IncludeColumnNames == true)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    _sb.Append(table.Columns[i].ColumnName);
                    if (i < table.Columns.Count - 1)
                    {
                        _sb.Append(',');
                    }
                }
                _sb.AppendLine();
            }

            //Next we filter in the table data with values separated by comma
            //NOte: we first need to quote values containing commas, quotes or line breaks otherwise the resulting file can be seen as corrupted 
            foreach (DataRow row in table.Rows)
            {
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    _sb.Append(StringToCSVCell(row[i].ToString()));

                    if (i < table.Columns.Count - 1)
                    {
                        _sb.Append(',');
                    }
                }
                _sb.AppendLine();
            }
        }

        /// <summary>
        /// Writes one instance's title, reference, description and creation date as a CSV line,
        /// preceded by its own header row when column names are requested, then a blank line.
        /// </summary>
        private void AddSurveyInstanceHeaderDetail(DataRow Row)
        {
            if (IncludeColumnNames)
            {
                _sbSurveySummaryData.AppendLine("Title,ApplicationReference,Description,CreatedOn");
            }

            AddValueToFile(Row["Title"].ToString(), _sbSurveySummaryData, false);
            AddValueToFile(Row["ApplicationReference"].ToString(), _sbSurveySummaryData, false);
            AddValueToFile(Row["Description"].ToString(), _sbSurveySummaryData, false);
            AddValueToFile(Row["CreatedOn"].ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.AppendLine();
        }

        /// <summary>
        /// Reports a select-all-that-apply question for one instance. The query returns four result
        /// sets: responses, options, a row carrying TotalRespondents, and responses with
        /// participant display names. Each chosen option is stored as a
        /// &lt;value&gt;option&lt;/value&gt; fragment, so a response without &lt;value&gt; counts
        /// as skipped. Each option is matched by a LIKE on its own fragment. Percentages are taken
        /// over all respondents with integer division, so 7 of 9 gives 77.
        /// </summary>
        private void WriteAllThatApplyResponses(Dac DataAccess, DataRow Question, string Query, string HeaderID)
        {
            string ResponseTableName = _nameSpace + "_SmartObject_Response";
            string ParticipantTableName = _nameSpace + "_SmartObject_Participant";
            string QuestionOptionTableName = _nameSpace + "_SmartObject_QuestionOption";
            // Dac takes its parameters as alternating name and value arguments.
            _dsQuestionData = DataAccess.ExecuteDataSet(CommandType.Text, Query,
                                                        "ResponseTableName", ResponseTableName, "ParticipantTableName",
                                                        ParticipantTableName, "QuestionOptionTableName",
                                                        QuestionOptionTableName, "QuestionID",
                                                        Question["QuestionID"].ToString(), "HeaderID", HeaderID);

            int TotalSkippedCount = _dsQuestionData.Tables[0].Select("QuestionResponse not like '%<value>%'").Count();
            // The third result set must contain at least one row; otherwise Rows[0] throws.
            int TotalParticipants = int.Parse(_dsQuestionData.Tables[2].Rows[0]["TotalRespondents"].ToString());

            _sbSurveySummaryData.AppendLine("Question Option,Responses (%),Responses (Count)");
            int TotalAnswered = (TotalParticipants - TotalSkippedCount);
            foreach (DataRow QuestionOptions in _dsQuestionData.Tables[1].Rows)
            {
                _sbSurveyBreakdownData.Append(",");
                AddValueToFile(QuestionOptions["Title"].ToString(), _sbSurveyBreakdownData, true);

                // Each participant is listed under the option they picked, two commas in, so the
                // breakdown reads question, option, participant across columns.
                DataRow[] ParticipantsThatResponded =
                    _dsQuestionData.Tables[3].Select("QuestionResponse LIKE '%<value>" +
                                                     EscapeLikeValue(QuestionOptions["Title"].ToString()) + "</value>%'");
                foreach (DataRow Participant in ParticipantsThatResponded)
                {
                    _sbSurveyBreakdownData.Append(",,");
                    AddValueToFile(Participant["DisplayName"].ToString(), _sbSurveyBreakdownData, true);
                }

                int OptionResponseCount =
                    _dsQuestionData.Tables[0].Select("QuestionResponse LIKE '%<value>" +
                                                     EscapeLikeValue(QuestionOptions["Title"].ToString()) + "</value>%'").Count();
                AddValueToFile(QuestionOptions["Title"].ToString(), _sbSurveySummaryData, false);
                AddValueToFile((TotalParticipants > 0 ? (((OptionResponseCount * 100) / TotalParticipants)).ToString() : "0"),
                               _sbSurveySummaryData, false);
                AddValueToFile(OptionResponseCount.ToString(), _sbSurveySummaryData, true);
            }


            _sbSurveySummaryData.Append(" ,Total Respondents:,");
            AddValueToFile(TotalParticipants.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.Append(" ,Total Answered:,");
            AddValueToFile(TotalAnswered.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.Append(" ,Total Skipped:,");
            AddValueToFile(TotalSkippedCount.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.AppendLine();

            _sbSurveyBreakdownData.AppendLine();
        }

        /// <summary>
        /// Reports a single-choice question for one instance. The result sets are responses,
        /// options, and responses with display names. An option matches only when the response
        /// equals its title exactly, with single quotes doubled for the Select filter. A response
        /// is skipped when it is empty or null. Percentages are taken over answered responses only,
        /// so 3 of 4 answered gives 75.
        /// </summary>
        private void WriteSelectOneResponses(Dac DataAccess, DataRow Question, string Query, string HeaderID)
        {
            string ResponseTableName = _nameSpace + "_SmartObject_Response";
            string ParticipantTableName = _nameSpace + "_SmartObject_Participant";
            string QuestionOptionTableName = _nameSpace + "_SmartObject_QuestionOption";

            _dsQuestionData = DataAccess.ExecuteDataSet(CommandType.Text, Query,
                                                        "ResponseTableName", ResponseTableName, "ParticipantTableName",
                                                        ParticipantTableName, "QuestionID",
                                                        Question["QuestionID"].ToString(), "HeaderID", HeaderID,
                                                        "QuestionOptionTableName", QuestionOptionTableName);

            _sbSurveySummaryData.AppendLine("Question Option,Responses (%),Responses (Count)");
            int TotalSkippedCount = _dsQuestionData.Tables[0].Select("QuestionResponse = '' OR QuestionResponse IS NULL").Count();
            int TotalParticipants = _dsQuestionData.Tables[0].Rows.Count;

            _sbSurveySummaryData.Append("Question Option,Reponses (%),Responses (Count)");
            _sbSurveySummaryData.AppendLine();

            int TotalAnswered = (TotalParticipants - TotalSkippedCount);
            foreach (DataRow QuestionOptions in _dsQuestionData.Tables[1].Rows)
            {
                _sbSurveyBreakdownData.Append(",");
                AddValueToFile(QuestionOptions["Title"].ToString(), _sbSurveyBreakdownData, true);

                DataRow[] ParticipantsThatResponded = _dsQuestionData.Tables[2].Select("QuestionResponse = '" + QuestionOptions["Title"].ToString().Replace("'", "''") + "'");
                foreach (DataRow Participant in ParticipantsThatResponded)
                {
                    _sbSurveyBreakdownData.Append(",,");
                    AddValueToFile(Participant["DisplayName"].ToString(), _sbSurveyBreakdownData, true);
                }

                int OptionResponseCount = _dsQuestionData.Tables[0].Select("QuestionResponse = '" + QuestionOptions["Title"].ToString().Replace("'", "''") + "'").Count();
                AddValueToFile(QuestionOptions["Title"].ToString(), _sbSurveySummaryData, false);
                AddValueToFile((TotalAnswered > 0 ? (((OptionResponseCount * 100) / TotalAnswered)).ToString() : "0"), _sbSurveySummaryData, false);
                AddValueToFile(OptionResponseCount.ToString(), _sbSurveySummaryData, true);
            }

            _sbSurveySummaryData.Append(" ,Total:,");
            AddValueToFile(TotalParticipants.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.Append(" ,Total Answered:,");
            AddValueToFile(TotalAnswered.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.Append(" ,Total Skipped:,");
            AddValueToFile(TotalSkippedCount.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.AppendLine();

            _sbSurveyBreakdownData.AppendLine();
        }

        /// <summary>
        /// Reports a star-rating question on a fixed scale of 1 to 5, matching each star value
        /// against the response text exactly. The result sets are responses and responses with
        /// display names. A response is skipped when its text is empty. Percentages are taken over
        /// all participants, skipped ones included, so 2 of 8 gives 25.
        /// </summary>
        private void WriteStarRatingeResponses(Dac DataAccess, DataRow Question, string Query, string HeaderID)
        {
            string ResponseTableName = _nameSpace + "_SmartObject_Response";
            string ParticipantTableName = _nameSpace + "_SmartObject_Participant";
            _dsQuestionData = DataAccess.ExecuteDataSet(CommandType.Text, Query,
                                                        "ResponseTableName", ResponseTableName, "ParticipantTableName",
                                                        ParticipantTableName, "QuestionID",
                                                        Question["QuestionID"].ToString(), "HeaderID", HeaderID);

            _sbSurveySummaryData.AppendLine("Question Option,Responses (%),Responses (Count)");
            object NumberOfStars = _dsQuestionData.Tables[0].Compute("AVG(QuestionResponse)", "");
            if (NumberOfStars.ToString().Length> 0)
            {
                Decimal.Parse(NumberOfStars.ToString());
            }

            // An empty response text counts as skipped, which covers DBNull because its ToString
            // is empty.
            int TotalSkippedCount = _dsQuestionData.Tables[0].AsEnumerable().Where(dr => dr["QuestionResponse"].ToString().Length == 0).Count();
            int TotalParticipants = _dsQuestionData.Tables[0].Rows.Count;

            _sbSurveySummaryData.Append("Rating Option,Reponses (%),Responses (Count)");
            _sbSurveySummaryData.AppendLine();

            int TotalAnswered = (TotalParticipants - TotalSkippedCount);
            for (int StarVal=1;StarVal<=5;StarVal++)
            {
                _sbSurveyBreakdownData.AppendLine("," + StarVal.ToString() + " Star");

                DataRow[] ParticipantsThatResponded = _dsQuestionData.Tables[1].Select("QuestionResponse = '" + StarVal.ToString() + "'");
                foreach (DataRow Participant in ParticipantsThatResponded)
                {
                    _sbSurveyBreakdownData.Append(",,");
                    AddValueToFile(Participant["DisplayName"].ToString(), _sbSurveyBreakdownData, true);
                }

                int OptionResponseCount = _dsQuestionData.Tables[0].Select("QuestionResponse = '" + StarVal.ToString() + "'").Count();
                AddValueToFile(StarVal.ToString() + (StarVal == 1 ? " Star" : " Stars"), _sbSurveySummaryData, false);
                AddValueToFile((TotalParticipants > 0 ? (((OptionResponseCount * 100) / TotalParticipants)).ToString() : "0"), _sbSurveySummaryData, false);
                AddValueToFile(OptionResponseCount.ToString(), _sbSurveySummaryData, true);
            }

            _sbSurveySummaryData.Append(" ,Total Respondents:,");
            AddValueToFile(TotalParticipants.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.Append(" ,Total Answered:,");
            AddValueToFile(TotalAnswered.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.Append(" ,Total Skipped:,");
            AddValueToFile(TotalSkippedCount.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.AppendLine();

            _sbSurveyBreakdownData.AppendLine();
        }

        /// <summary>
        /// Reports a free-text or value question. Each response is written with the respondent's
        /// name to both the summary and the breakdown, and an empty answer is replaced by
        /// _noResponseValue. Only the total number of rows is added after the list.
        /// </summary>
        private void WriteFeedbackResponses(Dac DataAccess, DataRow Question, string Query, string HeaderID)
        {
            string ResponseTableName = _nameSpace + "_SmartObject_Response";
            string ParticipantTableName = _nameSpace + "_SmartObject_Participant";
            _dsQuestionData = DataAccess.ExecuteDataSet(CommandType.Text, Query,
                                                        "ResponseTableName", ResponseTableName, "QuestionID",
                                                        Question["QuestionID"].ToString(), "HeaderID", HeaderID, "ParticipantTableName", ParticipantTableName);

            int TotalSkippedCount = _dsQuestionData.Tables[0].Select("QuestionResponse = '' OR QuestionResponse IS NULL").Count();
            int TotalParticipants = _dsQuestionData.Tables[0].Rows.Count;

            _sbSurveySummaryData.Append("Question Response, Respondent Name");
            _sbSurveySummaryData.AppendLine();

            foreach (DataRow Participant in _dsQuestionData.Tables[0].Rows)
            {
                _sbSurveyBreakdownData.Append(",");
                AddValueToFile((Participant["QuestionResponse"].ToString().Length > 0 ? Participant["QuestionResponse"].ToString() : _noResponseValue), _sbSurveyBreakdownData, false);
                AddValueToFile(Participant["DisplayName"].ToString(), _sbSurveyBreakdownData, true);
                AddValueToFile((Participant["QuestionResponse"].ToString().Length > 0 ? Participant["QuestionResponse"].ToString() : _noResponseValue), _sbSurveySummaryData, false);
                AddValueToFile(Participant["DisplayName"].ToString(), _sbSurveySummaryData, true);
            }

            _sbSurveySummaryData.Append(" ,Total Respondents:,");
            AddValueToFile(TotalParticipants.ToString(), _sbSurveySummaryData, true);
            _sbSurveySummaryData.AppendLine();

            _sbSurveyBreakdownData.AppendLine();
        }

        /// <summary>
        /// Writes the question text to both reports, then sends the question to the writer that
        /// matches its QuestionType. File and Image questions are skipped entirely and add no lines
        /// at all. Any type not listed throws, which ends the whole export.
        /// </summary>
        private void WriteQuestionResponses(Dac DataAccess, DataRow Question, string HeaderID)
        {
            //Images and files are not processed
            if ((Question["QuestionType"].ToString() == "File") || (Question["QuestionType"].ToString() == "Image"))
            {
                return;
            }


            AddValueToFile(Question["Detail"].ToString(), _sbSurveyBreakdownData, true);

            _sbSurveySummaryData.Append("Question:,");
            AddValueToFile(Question["Detail"].ToString(), _sbSurveySummaryData, true);
            AddValueToFile("Summary:", _sbSurveySummaryData, true);

            string Query;
            switch (Question["QuestionType"].ToString())
            {
                case "Select All That Apply (Horizontal list)":
                case "Select All That Apply (Vertical list)":
                    Query = SurveyReports.AllThatApplyQuery;
                    WriteAllThatApplyResponses(DataAccess, Question, Query, HeaderID);
                    break;
                case "Select a Single Value (Vertical list)":
                case "Select a Single Value (Horizontal list)":
                case "Select a Single Value (Dropdown list)":
                    Query = SurveyReports.SelectOneQuery;
                    WriteSelectOneResponses(DataAccess, Question, Query, HeaderID);
                    break;
                case "Star Rating":
                    Query = SurveyReports.StarRatingQuery;
                    WriteStarRatingeResponses(DataAccess, Question, Query, HeaderID);
                    break;
                case "Single Line of Text":
                case "Multiple Lines of Text":
                case "Decimal":
                case "Number":
                case "Date and Time":
                case "Date":
                case "Time":
                    Query = SurveyReports.FeedbackQuery;
                    WriteFeedbackResponses(DataAccess, Question, Query, HeaderID);
                    break;
                default:
                    throw new Exception("Invalid question type");
            }
        }

        /// <summary>
        /// Survey export. For every instance that passes the filters, this writes the summary and
        /// breakdown reports and then the raw survey tables for that instance, either as separate
        /// files or merged into one summary file and one data file. For Poll_SmartObject_Header,
        /// the namespace is Poll and the key is HeaderID; 13 is the length of _SmartObject_.
        /// </summary>
        private List<DataExport> ExportDataForSurvey()
        {
            List<DataExport> Result = new List<DataExport>();

            _sb = new StringBuilder();
            _sbSurveySummaryData = new StringBuilder();
            _sbSurveyBreakdownData = new StringBuilder();

            DataSet Data = new DataSet();

            _nameSpace = PrimaryObjectName.Substring(0, PrimaryObjectName.IndexOf("_SmartObject_"));
            _primaryObjectKey = PrimaryObjectName.Substring(PrimaryObjectName.IndexOf("_SmartObject_") + 13) + "ID";

            DataTable dt;
            string Query;

            string[] ExpectedTables = _surveyTables.Replace("[{NameSpace}]", _nameSpace).Split(',');

            //Get Table Data
            using (Dac dac = new DacSettings() { ConnectionString = BuildConnectionString(), CommandTimeout = _commandTimeout, UseThreadUserForConnection = true }.Create())
            {
                //
                //Now get the survey details for each survey
                //
                var Query2 = ReplaceTableFilterStrings(_getSurveyInstances);
                // The instance filter fills its placeholders through ReplaceTableFilterStrings;
                // UserFQN falls back to an empty string so the parameter always has a value.
                var Instances = dac.ExecuteDataTable(CommandType.Text, Query2, "UserFQN", UserFQN ?? string.Empty, "HeaderTableName", PrimaryObjectName, "StartDate", StartDate.ToString(Constants.SQLDateFormat), "EndDate", EndDate.ToString(Constants.SQLDateFormat));
                // Each instance writes its header and question reports first; its raw tables
                // follow.
                foreach (DataRow Instance in Instances.Rows)
                {
                    //Break between instances if not using one file for all instances
                    if (FilePerDataObject == false)
                    {
                        _sbSurveySummaryData.AppendLine(_instanceSeperator);
                        _sbSurveyBreakdownData.AppendLine("--- Survey Breakdown Report ---");
                    }
                        AddSurveyInstanceHeaderDetail(Instance);


                    Query2 = "DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT * FROM [SmartBoxData].' + QUOTENAME(@QuestionTableName) + ';'; EXEC sp_executesql @Sql; ";

                    // Every row of the Question table is read and each one is reported against
                    // this instance's HeaderID.
                    var Questions = dac.ExecuteDataTable(CommandType.Text, Query2, "QuestionTableName", _questionTableName.Replace("[{NameSpace}]", _nameSpace));
                    _sbSurveyBreakdownData.AppendLine("Question,Option/Value,Participant");
                    foreach (DataRow Question in Questions.Rows)
                    {
                        WriteQuestionResponses(dac, Question, Instance["HeaderID"].ToString());
                    }

                    if (FilePerDataObject == true)
                    {
                        // In per-object mode each instance gets its own Summary and Breakdown
                        // files, and both builders are then renewed so the next instance starts
                        // empty.
                        Result.Add(WriteSurveyHeaderDataToFile(Instance["Title"].ToString()));
                        Result.Add(WriteSurveyHeaderDataToFile(Instance["Title"].ToString(), " Breakdown", _sbSurveyBreakdownData));

                        _sbSurveyBreakdownData = new StringBuilder();
                        _sbSurveySummaryData = new StringBuilder();
                    }
                    else
                    {
                        //For single file append the breakdown at the end
                        if (_sbSurveyBreakdownData.Length > 0)
                        {
                            // In single-file mode the breakdown follows the instance's summary in
                            // the same builder, and only the breakdown builder is renewed.
                            _sbSurveySummaryData.Append(_sbSurveyBreakdownData.ToString());
                        }
                        _sbSurveyBreakdownData = new StringBuilder();
                    }

                    foreach (string TableName in ExpectedTables)
                    {
                        Query = GetSurveyTableDataQuery(TableName, Instance["HeaderID"].ToString() + "");
                        dt = dac.ExecuteDataTable(CommandType.Text, Query, "TableName", TableName, "PrimaryKeyID", Instance["HeaderID"].ToString() + "");
                        // Names each table after the instance title and the part after
                        // _SmartObject_, for example Poll Question.
                        dt.TableName = Instance["Title"].ToString() + " " + TableName.Substring(TableName.IndexOf("_SmartObject_") + 13);

                        if (FilePerDataObject == true)
                        {
                            Result.Add(BuildDataTableFile(dt));
                        }
                        else
                        {
                            // Two instances with the same title would produce the same table name,
                            // and DataSet.Tables.Add throws on a duplicate, so the HeaderID is
                            // appended.
                            if (Data.Tables.Contains(dt.TableName))
                            {
                                dt.TableName = dt.TableName + " " + Instance["HeaderID"].ToString();
                            }
                            Data.Tables.Add(dt);
                        }
                    }
                }

                // The combined summary is named after the namespace. ExportDataToSingleFile finds
                // no table named PrimaryObjectName here, so it also names its file after
                // _nameSpace.
                if (FilePerDataObject == false)
                {
                    Result.Add(WriteSurveyHeaderDataToFile(_nameSpace));
                    Result.Add(ExportDataToSingleFile(Data)[0]);
                }
            }

            return Result;
        }

        /// <summary>
        /// Packs the given text as UTF-8, Base64-encoded, into a FileProperty named FileName plus
        /// FileNameDescription plus .csv. It returns a new DataExport carrying the serialized file
        /// and the name without extension. The shorter overloads default the text to the summary
        /// builder and the description to Summary.
        /// </summary>
        private DataExport WriteSurveyHeaderDataToFile(string FileName, string FileNameDescription, StringBuilder Source)
        {
            var T = new DataExport();

            FileProperty File = new FileProperty();
            File.FileName = FileName + FileNameDescription + ".csv";
            File.Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(Source.ToString()));

            T.ResultCSV = File.Value.ToString();
            T.TableName = FileName + FileNameDescription;

            return T;
        }

        private DataExport WriteSurveyHeaderDataToFile(string FileName, string FileNameDescription)
        {
            return WriteSurveyHeaderDataToFile(FileName, FileNameDescription, _sbSurveySummaryData);
        }

        private DataExport WriteSurveyHeaderDataToFile(string FileName)
        {
            return WriteSurveyHeaderDataToFile(FileName, " Summary");
        }

        /// <summary>
        /// Data-app export: reads every table from GetTableNames into one DataSet, naming each
        /// after its database table so later steps can find the primary table by name. Then,
        /// depending on FilePerDataObject, it emits one file per table or a single combined file.
        /// </summary>
        private List<DataExport> ExportDataForDataApp()
        {
            DataSet Data = new DataSet();
            _primaryObjectKey = PrimaryObjectName.Substring(PrimaryObjectName.IndexOf("_SmartObject_") + 13) + "ID";


            DataTable dt;
            string Query;

            //Get Table Data
            using (Dac dac = new DacSettings() { ConnectionString = BuildConnectionString(), CommandTimeout = _commandTimeout, UseThreadUserForConnection = true }.Create())
            {
                List<string> TableNames = GetTableNames(dac);
                foreach (string TableName in TableNames)
                {
                    // The primary table is identified by a case-insensitive name match and gets
                    // the directly filtered template.
                    Query = GetTableDataQuery(dac, TableName, TableName.Equals(PrimaryObjectName, StringComparison.CurrentCultureIgnoreCase));
                    dt = dac.ExecuteDataTable(CommandType.Text, Query, "TableName", TableName, "StartDate", StartDate.ToString(Constants.SQLDateFormat), "EndDate", EndDate.ToString(Constants.SQLDateFormat), "UserFQN", UserFQN ?? string.Empty, "PrimaryObjectKey", _primaryObjectKey);
                    dt.TableName = TableName;
                    Data.Tables.Add(dt);
                }
            }

            return FilePerDataObject ? ExportDataFilePerObject(Data) : ExportDataToSingleFile(Data);
        }

        /// <summary>
        /// Emits one file per table. The primary table comes first, then tables with a CreatedOn
        /// column, then all the others. The Exluded list keeps any table from being emitted twice.
        /// </summary>
        private List<DataExport> ExportDataFilePerObject(DataSet Data)
        {
            List<DataExport> Result = new List<DataExport>();
            List<string> Exluded = new List<string>();

            Result.Add(BuildDataTableFile(Data.Tables[PrimaryObjectName]));
            _sb.AppendLine();
            Exluded.Add(PrimaryObjectName);

            foreach (DataTable dt in Data.Tables)
            {
                //Add any tables that have a createdon column
                if (!Exluded.Contains(dt.TableName) && dt.Columns.Contains(("CreatedOn")))
                {
                    Result.Add(BuildDataTableFile(dt));
                    Exluded.Add(dt.TableName);
                }
            }

            foreach (DataTable dt in Data.Tables)
            {
                if (!Exluded.Contains(dt.TableName))
                {
                    Result.Add(BuildDataTableFile(dt));
                }
            }

            return Result;
        }

        /// <summary>
        /// Starts a fresh _sb for every file, so each result holds only this table's CSV. The file
        /// is named FileName.csv and the returned TableName is FileName.
        /// </summary>
        private DataExport BuildDataTableFile(DataTable Table, string FileName)
        {
            var T = new DataExport();

            _sb = new StringBuilder();
            GetTableData(Table);

            FileProperty File = new FileProperty();
            File.FileName = FileName + ".csv";
            File.Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(_sb.ToString()));

            T.ResultCSV = File.Value.ToString();
            T.TableName = FileName;

            return T;
        }

        private DataExport BuildDataTableFile(DataTable Table)
        {
            return BuildDataTableFile(Table, Table.TableName);
        }

        /// <summary>
        /// Writes all tables into one CSV, ordered as in ExportDataFilePerObject, with a blank line
        /// after each table. The file is named after the namespace part of PrimaryObjectName. When
        /// no table carries that name, as in the survey export, _nameSpace is used instead.
        /// </summary>
        private List<DataExport> ExportDataToSingleFile(DataSet Data)
        {
            List<DataExport> Result = new List<DataExport>();
            List<string> Exluded = new List<string>();

            string FileName;

            _sb = new StringBuilder();

            if (Data.Tables[PrimaryObjectName] != null)
            {
                GetTableData(Data.Tables[PrimaryObjectName]);
                _sb.AppendLine();
            Exluded.Add(PrimaryObjectName);

                FileName = PrimaryObjectName.Substring(0, PrimaryObjectName.IndexOf("_SmartObject_"));
            }
            else
            {
                FileName = _nameSpace;
            }

            foreach (DataTable dt in Data.Tables)
            {
                //Add any tables that have a createdon column
                if (!Exluded.Contains(dt.TableName) && dt.Columns.Contains(("CreatedOn")))
                {
                    GetTableData(dt);
                    _sb.AppendLine();
                    Exluded.Add(dt.TableName);
                }
            }

            foreach (DataTable dt in Data.Tables)
            {
                if (!Exluded.Contains(dt.TableName))
                {
                    GetTableData(dt);
                    _sb.AppendLine();
                }
            }


            //Store result as a file / resource and return a pointer to the file using the FileProperty class
            FileProperty File = new FileProperty();
            File.FileName = FileName + ".csv";
            File.Content = Convert.ToBase64String(Encoding.UTF8.GetBytes(_sb.ToString()));

            DataExport T = new DataExport();
            T.ResultCSV = File.Value.ToString();
            T.TableName = FileName;

            Result.Add(T);

            return Result;
        }

  
        /// <summary>
        /// Writes the primary table, then tables with a CreatedOn column, then the rest into a
        /// fresh _sb, each preceded by its name, removing each table from the DataSet after it is
        /// written.
        /// </summary>
        private void GetDataSetData(DataSet Data)
        {
            _sb = new StringBuilder();

            //Format Primay Object First
            DataTable t = Data.Tables[PrimaryObjectName];
            _sb.AppendLine(t.TableName);
            GetTableData(t);
            _sb.AppendLine();
            Data.Tables.Remove(t);

            //Next go through data tables that are linked via primary key
            //Note: we only really need to do this the primary or detail level tables
            //since the detail has the link to hyperlink table we do not need to query the hyperlink table separately
            foreach (DataTable dt in Data.Tables)
            {
                if (dt.Columns.Contains(("CreatedOn")))
                {
                    _sb.AppendLine(dt.TableName);
                    GetTableData(dt);
                    _sb.AppendLine();
                    Data.Tables.Remove(dt);
                }
            }

            //Remaining Tables
            foreach (DataTable dt in Data.Tables)
            {
                _sb.AppendLine(dt.TableName);
                GetTableData(dt);
                _sb.AppendLine();
                Data.Tables.Remove(dt);
            }
        }
        /// <summary>
        /// Data approval apps: administrators get Export and everyone else gets UserOnly, so
        /// non-administrators are never denied.
        /// </summary>
        private string GetUserAccessForDataApproval()
        {
            string AdminTableName = _nameSpace + "_SmartObject_Administrator";
            using (Dac dac = new DacSettings() { ConnectionString = BuildConnectionString(), CommandTimeout = _commandTimeout, UseThreadUserForConnection = true }.Create())
            {
                return dac.ExecuteScalar(CommandType.Text, _dataApprovalAndSurveyAdminQuery, "AdminTableName", AdminTableName, "UserFQN", UserFQN ?? string.Empty) != null ? "Export" : "UserOnly";
            }
        }

        /// <summary>
        /// Survey apps: administrators get Export and everyone else is Denied.
        /// </summary>
        private string GetUserAccessForSurvey()
        {
            string AdminTableName = _nameSpace + "_SmartObject_Administrator";
            using (Dac dac = new DacSettings() { ConnectionString = BuildConnectionString(), CommandTimeout = _commandTimeout, UseThreadUserForConnection = true }.Create())
            {
                return dac.ExecuteScalar(CommandType.Text, _dataApprovalAndSurveyAdminQuery, "AdminTableName", AdminTableName, "UserFQN", UserFQN ?? string.Empty) != null ? "Export" : "Denied";
            }
        }

        /// <summary>
        /// Data collaboration apps: the level marked IsListDefault decides the outcome. If it
        /// matches _accessDenied, the user is Denied. If it matches _accessUserSpecific, the user's
        /// own first row decides: no row or a denied level gives Denied, anything else gives
        /// UserOnly. Any other default level gives Export. With no default level, this throws.
        /// </summary>
        private string GetUserAccessForDataCollaboration()
        {
            string AuthLevelTableName = _nameSpace + "_SmartObject_AuthorizationLevel";
            string UserAuthTableName = _nameSpace + "_SmartObject_UserAuthorization";

            using (Dac dac = new DacSettings() { ConnectionString = BuildConnectionString(), CommandTimeout = _commandTimeout, UseThreadUserForConnection = true }.Create())
            {
                DataSet ds = dac.ExecuteDataSet(CommandType.Text, _dataCollaborationAdminQuery, "AuthLevelTableName", AuthLevelTableName, "UserAuthTableName", UserAuthTableName, "UserFQN", UserFQN ?? string.Empty);

                DataRow[] dr = ds.Tables[0].Select("IsListDefault = 1");
                if (dr.Count() == 0)
                {
                    throw new Exception("Unable to get permissions for app, no default permissions set");
                }

                var Result = dr[0]["AuthorizationLevelID"].ToString();
                if (Result.Equals(_accessDenied, StringComparison.CurrentCultureIgnoreCase))
                {
                    return "Denied";
                }
                else if (Result.Equals(_accessUserSpecific, StringComparison.CurrentCultureIgnoreCase))
                {
                    if ((ds.Tables[1].Rows.Count == 0) ||(ds.Tables[1].Rows[0]["AuthorizationLevelID"].ToString().Equals(_accessDenied, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        return "Denied";
                    }
                    else
                    {
                        return "UserOnly";
                    }
                }
                else
                {
                    return "Export";
                }
            }
        }
        #endregion

        #region Service Methods

        /// <summary>
        /// The first array lists the required properties, the second the accepted inputs, and the
        /// third the properties returned on each DataExport of the list.
        /// </summary>
        [MethodAttribute("ExportDataToCSV", MethodType.List, "Export Data To CSV", "Export Data To CSV",
                 new string[] { "PrimaryObjectName", "AppType" },
                 new string[] { "PrimaryObjectName", "AppType", "StartDate", "EndDate", "IncludeColumnNames", "FilePerDataObject", "UserFQN" },
                 new string[] { "ResultCSV", "TableName" })]
        public List<DataExport> ExportDataToCSV()
        {
            // The survey type ID selects the survey report path; every other app type gets the
            // plain table export.
            if (AppType.Equals(SourceCode.SmartObjects.Services.AppWizard.Constants.SurveyAppTypeID.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                return ExportDataForSurvey();
            }
            else
            {
                return ExportDataForDataApp();
            }
        }

        /// <summary>
        /// Read method returning this object with UserAccess set; PrimaryObjectName, AppType and
        /// UserFQN are all required.
        /// </summary>
        [MethodAttribute("ValidateUserAccess", MethodType.Read, "Validate User Access", "Ensure user has access to data to be exported",
                 new string[] { "PrimaryObjectName", "AppType", "UserFQN" },
                 new string[] { "PrimaryObjectName", "AppType", "UserFQN" },
                 new string[] { "UserAccess" })]
        public DataExport ValidateUserAccess()
        {
            // The access helpers build their table names from _nameSpace, so it is set before any
            // of them runs.
            _nameSpace = PrimaryObjectName.Substring(0, PrimaryObjectName.IndexOf("_SmartObject_"));

            //Is this a data approval app?
            if (AppType.Equals(SourceCode.SmartObjects.Services.AppWizard.Constants.MasterDetailAppTypeID.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                UserAccess = GetUserAccessForDataApproval();
            }
            //Is this a survey builder app?
            else if (AppType.Equals(SourceCode.SmartObjects.Services.AppWizard.Constants.SurveyAppTypeID.ToString(), StringComparison.CurrentCultureIgnoreCase))
            {
                UserAccess = GetUserAccessForSurvey();
            }
            //Is this a data contribution app?
            else
            {
                UserAccess = GetUserAccessForDataCollaboration();
            }

            // Each helper returns a non-empty literal or throws, so when this line is reached the
            // object itself is returned.
            return UserAccess != string.Empty ? this : null;
        }
        #endregion
    }
    #endregion
}
