/*
 * Exposes survey reporting as a SmartObject service. Each public method reads HeaderID, QuestionID
 * and AppNamespace from the current instance, runs one of the SQL batches below against tables
 * whose names come from AppNamespace, and turns the returned DataSet into result items. The list
 * methods create a new SurveyReports per output row and fill only the properties they report.
 * GetUsageStats instead writes its two counts onto the instance itself and returns it. Every
 * method reaches the database through GenerateReport, which also keeps the last DataSet in
 * dsReportDetails, while skipped counts, answered counts and percentages are worked out in memory
 * with DataTable filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Data;
using System.Data;

namespace SourceCode.SmartObjects.Services.AppWizard {
    /// <summary>
    /// The same class serves as the input object, whose key properties are set before a method
    /// runs, and as the item type of every returned array.
    /// </summary>
    [ServiceObject("SurveyReports", "Survey Reports", "Survey Reports")]
    public class SurveyReports {
        /// <summary>
        /// Backing fields for the SO properties; AppNamespace, HeaderID and QuestionID are read as
        /// inputs, and the rest are only filled on result items.
        /// </summary>
        private Guid _questionID;
        private string _AppNamespace;
        private Guid _headerID;
        private Guid _instanceID;
        private string _answerChoice;
        private int _answerResponseCount;
        private int _questionAnsweredCount;
        private int _questionSkippedCount;
        private int _totalRespondents;
        private decimal _answerResponsePrecentage;
        private DateTime _responseDate;
        private Guid _participantID;
        private string _participantDisplayName;
        private int _completedCount;
        private int _accessedCount;
        private decimal _starRatingAverage;
        private bool _isOther;
        private string _attachment;

        #region SO Properties

        /// <summary>
        /// Selects which question's responses and options the queries read; GetUsageStats does not
        /// filter on it.
        /// </summary>
        [Property("QuestionID", SoType.Guid, "Question ID", "")]
        public Guid QuestionID {
            get { return _questionID; }
            set { _questionID = value; }
        }

        [Property("HeaderID", SoType.Guid, "Header ID", "Header Item ID.")]
        public Guid HeaderID {
            get { return _headerID; }
            set { _headerID = value; }
        }

        [Property("InstanceID", SoType.Guid, "Instance ID", "Instance Item ID.")]
        public Guid InstanceID {
            get { return _instanceID; }
            set { _instanceID = value; }
        }

        [Property("ParticipantID", SoType.Guid, "Participant ID", "Participant ID.")]
        public Guid ParticipantID {
            get { return _participantID; }
            set { _participantID = value; }
        }

        /// <summary>
        /// Dots are replaced by underscores and the result prefixes every table name, so
        /// "Acme.Survey" reads from Acme_Survey_SmartObject_Response and its siblings; a null value
        /// makes every report method throw on the Replace call.
        /// </summary>
        [Property("AppNamespace", SoType.Text, "App Namespace", "App Namespace.")]
        public string AppNamespace {
            get { return _AppNamespace; }
            set { _AppNamespace = value; }
        }

        [Property("AnswerChoice", SoType.Memo, "Answer Choice", "Answer Choice.")]
        public string AnswerChoice {
            get { return _answerChoice; }
            set { _answerChoice = value; }
        }

        /// <summary>
        /// Number of response rows matched to one option or star value; how a row is matched
        /// differs per method.
        /// </summary>
        [Property("AnswerResponseCount", SoType.Number, "Answer Response Count", "Answer Response Count.")]
        public int AnswerResponseCount {
            get { return _answerResponseCount; }
            set { _answerResponseCount = value; }
        }

        /// <summary>
        /// Response rows minus skipped rows, the same value on every item of one result.
        /// </summary>
        [Property("QuestionAnsweredCount", SoType.Number, "Question Answered Count", "Number of times this question was answered.")]
        public int QuestionAnsweredCount {
            get { return _questionAnsweredCount; }
            set { _questionAnsweredCount = value; }
        }

        [Property("QuestionSkippedCount", SoType.Number, "Question Skipped Count", "Number of times this question was skipped.")]
        public int QuestionSkippedCount {
            get { return _questionSkippedCount; }
            set { _questionSkippedCount = value; }
        }

        /// <summary>
        /// Set from the number of response rows for the question and header, which includes skipped
        /// rows.
        /// </summary>
        [Property("TotalRespondents", SoType.Number, "Total Respondents", "Total Respondents.")]
        public int TotalRespondents {
            get { return _totalRespondents; }
            set { _totalRespondents = value; }
        }

        /// <summary>
        /// Percentage on a 0–100 scale, rounded to two places, with QuestionAnsweredCount as the
        /// divisor; zero when nothing was answered.
        /// </summary>
        [Property("AnswerResponsePrecentage", SoType.Decimal, "Answer Response Precentage", "Answer Response Precentage.")]
        public decimal AnswerResponsePrecentage {
            get { return _answerResponsePrecentage; }
            set { _answerResponsePrecentage = value; }
        }

        /// <summary>
        /// Average of all non-null ratings rounded to one decimal place, repeated on each of the
        /// five rating rows.
        /// </summary>
        [Property("StarRatingAverage", SoType.Decimal, "Star Rating Average", "Star Rating Average.")]
        public decimal StarRatingAverage {
            get { return _starRatingAverage; }
            set { _starRatingAverage = value; }
        }

        /// <summary>
        /// Stays DateTime.MinValue, the default, when the participant's CompletedOn is null.
        /// </summary>
        [Property("ResponseDate", SoType.DateTime, "Response Date", "Response Date.")]
        public DateTime ResponseDate {
            get { return _responseDate; }
            set { _responseDate = value; }
        }

        /// <summary>
        /// Count of participant rows for the header, whether or not they finished.
        /// </summary>
        [Property("AccessedCount", SoType.Number, "Survey Access Count", "Number of people who accessed the survey.")]
        public int AccessedCount {
            get { return _accessedCount; }
            set { _accessedCount = value; }
        }

        /// <summary>
        /// Count of participant rows for the header whose CompletedOn is set.
        /// </summary>
        [Property("CompletedCount", SoType.Number, "Survey Completed Count", "Number of people who completed the survey.")]
        public int CompletedCount {
            get { return _completedCount; }
            set { _completedCount = value; }
        }

        [Property("ParticipantDisplayName", SoType.Text, "Participant Display Name", "Participant Display Name.")]
        public string ParticipantDisplayName {
            get { return _participantDisplayName; }
            set { _participantDisplayName = value; }
        }

        /// <summary>
        /// Copied from the option's IsSystemOther column so callers can tell which option collects
        /// free text.
        /// </summary>
        [Property("IsOther", SoType.YesNo, "Is Other Option", "Results could include freetext option.")]
        public bool IsOther {
            get { return _isOther; }
            set { _isOther = value; }
        }

        [Property("Attachment", SoType.File, "File Type Answer", "File contents.")]
        public string Attachment {
            get { return _attachment; }
            set { _attachment = value; }
        }
        #endregion SO Properties

        #region Private methods

        internal static readonly string SelectOneQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT [ResponseID], [ParticipantID], [QuestionResponse], [AdditionalDetail] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + 'WHERE [QuestionID] = ''' + @QuestionID + ''' AND [HeaderID] = ''' + @HeaderID + '''; SELECT [QuestionOptionID], [SortBy], [Title], [IsSystemOther] FROM [SmartBoxData].' + QUOTENAME(@QuestionOptionTableName) + ' WHERE [QuestionID] = ''' + @QuestionID + ''' ORDER BY [SortBy] ASC; SELECT r.[QuestionResponse], p.[DisplayName] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' r INNER JOIN [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' p ON r.ParticipantID = p.ParticipantID WHERE r.QuestionID = ''' + @QuestionID + ''' AND r.HeaderID = ''' + @HeaderID + ''';' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Returns one result set in which each response is joined to its participant's CompletedOn
        /// and DisplayName. The inner join drops responses that have no matching participant row.
        /// </summary>
        internal static readonly string FeedbackQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT r.[ResponseID], r.[ParticipantID], r.[QuestionResponse], r.[AdditionalDetail], p.[CompletedOn], p.[DisplayName] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' r INNER JOIN [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' p ON r.[ParticipantID] = p.[ParticipantID] WHERE r.[QuestionID] = ''' + @QuestionID + ''' AND r.[HeaderID] = ''' + @HeaderID + ''';' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Returns four result sets: responses, options sorted by SortBy, the participant count for
        /// the header as TotalRespondents, and responses with display names.
        /// GenerateAllOptionsReport reads only the first two.
        /// </summary>
        internal static readonly string AllThatApplyQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT [ResponseID], [ParticipantID], [QuestionResponse], [AdditionalDetail] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' WHERE [QuestionID] = ''' + @QuestionID + ''' AND [HeaderID] = ''' + @HeaderID + '''; SELECT [QuestionOptionID], [SortBy], [Title], [IsSystemOther] FROM [SmartBoxData].' + QUOTENAME(@QuestionOptionTableName) + ' WHERE [QuestionID] = ''' + @QuestionID + ''' ORDER BY [SortBy] ASC; SELECT COUNT([ParticipantID]) [TotalRespondents] FROM [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' WHERE [HeaderID] = ''' + @HeaderID + '''; SELECT r.[QuestionResponse], p.[DisplayName] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' r INNER JOIN [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' p ON r.ParticipantID = p.ParticipantID WHERE r.QuestionID = ''' + @QuestionID + ''' AND r.HeaderID = ''' + @HeaderID + ''';' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Two single-row result sets; since COUNT always yields a row, Rows[0] exists in each,
        /// even when the header has no participants.
        /// </summary>
        internal static readonly string UsageStatsQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT COUNT([ParticipantID]) [AccessedCount] FROM [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' WHERE [HeaderID] = ''' + @HeaderID + '''; SELECT COUNT([ParticipantID]) [CompletedCount] FROM [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + '  WHERE [HeaderID] = ''' + @HeaderID + ''' AND NOT [CompletedOn] IS NULL;' EXEC sp_executesql @Sql;";
        /// <summary>
        /// QuestionResponse is cast to DECIMAL(10,2), so the DataTable column is numeric and
        /// GenerateRatingReport can average it and compare it with the star values.
        /// </summary>
        internal static readonly string StarRatingQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT [ResponseID], [ParticipantID], CAST([QuestionResponse] AS DECIMAL(10,2)) [QuestionResponse] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' WHERE [QuestionID] = ''' + @QuestionID + ''' AND [HeaderID] = ''' + @HeaderID + '''; SELECT r.[QuestionResponse], p.[DisplayName] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' r INNER JOIN [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' p ON r.ParticipantID = p.ParticipantID WHERE r.QuestionID = ''' + @QuestionID + ''' AND r.HeaderID = ''' + @HeaderID + ''';' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Same shape as the feedback query, but it returns the Attachment column instead of the
        /// text response.
        /// </summary>
        internal static readonly string AttachmentQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT r.[ResponseID], r.[ParticipantID], r.[Attachment], p.[CompletedOn], p.[DisplayName] FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' r INNER JOIN [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' p ON r.[ParticipantID] = p.[ParticipantID] WHERE r.[QuestionID] = ''' + @QuestionID + ''' AND r.[HeaderID] = ''' + @HeaderID + ''';' EXEC sp_executesql @Sql;";
        /// <summary>
        /// Returns the free-text AdditionalDetail of each response whose QuestionResponse contains
        /// "Other", joined to the participant's name.
        /// </summary>
        internal static readonly string OtherValuesQuery = @"DECLARE @Sql NVARCHAR(MAX); SELECT @Sql = 'SELECT r.[AdditionalDetail], r.[ParticipantID], p.DisplayName FROM [SmartBoxData].' + QUOTENAME(@ResponseTableName) + ' r INNER JOIN [SmartBoxData].' + QUOTENAME(@ParticipantTableName) + ' p ON r.ParticipantID = p.ParticipantID WHERE r.QuestionID = ''' + @QuestionID + ''' AND r.HeaderID = ''' + @HeaderID + ''' AND r.QuestionResponse like ''%Other%''' EXEC sp_executesql @Sql;";

        /// <summary>
        /// Maps a question type to its query text; a type with no case here leaves the initial
        /// empty string, which is then passed on as the command.
        /// </summary>
        private string CreateCommandText(QuestionType questionType) {
            string commandText = string.Empty;

            switch (questionType) {
            case QuestionType.SelectOne:
                commandText = SelectOneQuery;
                break;
            case QuestionType.Feedback:
                commandText = FeedbackQuery;
                break;
            case QuestionType.AllThatApply:
                commandText = AllThatApplyQuery;
                break;
            case QuestionType.StarRating:
                commandText = StarRatingQuery;
                break;
            case QuestionType.Attachment:
                commandText = AttachmentQuery;
                break;
            }

            return commandText;
        }

        /// <summary>
        /// Substitutes the {AppNS}, {QID} and {HID} tokens wherever they appear in the query, using
        /// the same dot-to-underscore rule for the namespace that GenerateReport uses for table
        /// names.
        /// </summary>
        private string CreateCommandText(string query) {
            query = query.Replace("{AppNS}", AppNamespace.Replace('.', '_'));
            query = query.Replace("{QID}", QuestionID.ToString());
            query = query.Replace("{HID}", HeaderID.ToString());

            return query;
        }

        private string GetFileNameFromColumnValue(string fileValue) {
            int endIndex = fileValue.IndexOf("</name><content>");
            if(endIndex == -1) { return ""; }

            string tag = "<file><name>";
            int startIndex = fileValue.IndexOf(tag) + tag.Length;
            return fileValue.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Holds the DataSet from the most recent GenerateReport call on this instance; each call
        /// overwrites it.
        /// </summary>
        internal DataSet dsReportDetails;

        /// <summary>
        /// Entry point for the question-type reports; GetUsageStats and GetOtherValues pass their
        /// query text directly to the string overload instead.
        /// </summary>
        internal DataSet GenerateReport(QuestionType questionType){
            string commandText = CreateCommandText(questionType);
            return GenerateReport(commandText);
        }

        /// <summary>
        /// Derives the three table names, opens a Dac with the thread user's identity and runs the
        /// command with five named parameters. It returns the DataSet after the using block has
        /// disposed the Dac, and the DataSet stays readable because it is disconnected from the
        /// connection.
        /// </summary>
        private DataSet GenerateReport(string commandText) {
            // For AppNamespace "My.App" this gives "My_App_SmartObject_Response"; the option and
            // participant tables follow the same pattern.
            string responseTable = AppNamespace.Replace('.', '_') + "_SmartObject_Response";
            string questionOptionTable = AppNamespace.Replace('.', '_') + "_SmartObject_QuestionOption";
            string participantTable = AppNamespace.Replace('.', '_') + "_SmartObject_Participant";

            DacSettings dacSettings = new DacSettings();
            dacSettings.ConnectionString = CreateXMLFromDatabase.BuildConnectionString();
            dacSettings.CommandTimeout = Constants.CommandTimeout;
            dacSettings.UseThreadUserForConnection = true;    //Use identity for connection

            // The using block disposes the Dac even though the method returns from inside it.
            using (Dac dac = dacSettings.Create()) {
                dsReportDetails = dac.ExecuteDataSet(CommandType.Text, commandText,
                                                    "ResponseTableName", responseTable,
                                                    "ParticipantTableName", participantTable,
                                                    "QuestionID", QuestionID.ToString(),
                                                    "QuestionOptionTableName", questionOptionTable.ToString(),
                                                    "HeaderID", HeaderID.ToString());
                return dsReportDetails;
            }
        }
        #endregion Private methods

        #region SO Methods
        /// <summary>
        /// Multi-select report: it returns one item per option of the question, and the last
        /// attribute array matches the properties filled on each item.
        /// </summary>
        [Method("GenerateAllOptionsReport", MethodType.List, "Generate Report for All That Apply Question", "Generate Report for All That Apply Question.", new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "AnswerChoice", "AnswerResponseCount", "AnswerResponsePrecentage", "TotalRespondents", "QuestionAnsweredCount", "QuestionSkippedCount", "IsOther" })]
        public SurveyReports[] GenerateAllOptionsReport() {
            List<SurveyReports> reportDetails = new List<SurveyReports>();
            DataSet dsResults = GenerateReport(QuestionType.AllThatApply);
            SurveyReports soReport;
            //Tables: [0] Response, [1] Options, [2] Total Respondents
            //Table 1: ResponseID,   ParticipantID, QuestionResponse, AdditionalDetail
            //Table 2: QuestionOptionID,    SortBy, Title,    IsSystemOther
            int questionSkippedCount = dsResults.Tables[0].Select("QuestionResponse not like '%<value>%' OR QuestionResponse IS NULL").Count();
            // A response counts as skipped when its text contains no "<value>" marker or is null.
            // Every response row counts toward the total, so with 10 rows and 2 skipped,
            // QuestionAnsweredCount becomes 8.
            int questionAnsweredCount = dsResults.Tables[0].Rows.Count;

            foreach (DataRow dr in dsResults.Tables[1].Rows) {
                soReport = new SurveyReports();
                // TotalRespondents here is the response row count, not the participant count from
                // the third result set.
                soReport.TotalRespondents = questionAnsweredCount;
                soReport.QuestionAnsweredCount = soReport.TotalRespondents - questionSkippedCount;
                soReport.QuestionSkippedCount = questionSkippedCount;
                // The option title is then matched with LIKE '%title%', so a response counts
                // toward every option whose title appears anywhere in its text, and one response
                // can add to several options. Doubling single quotes keeps a title such as "Don't
                // know" valid inside the filter string.
                soReport.AnswerChoice = dr["Title"].ToString();
                //when there is a single quote in the response, replacing it with two single quotes ''
                soReport.AnswerResponseCount = dsResults.Tables[0].Select("QuestionResponse LIKE '%" + soReport.AnswerChoice.Replace("'", "''") + "%'").Count();
                // For 3 matches among 8 answered this gives 3 × 100 / 8 = 37.50. Because one
                // response can match several options, the percentages across options may add up to
                // more than 100.
                soReport.AnswerResponsePrecentage = soReport.QuestionAnsweredCount > 0 ?
                                                    Math.Round((decimal.Parse(soReport.AnswerResponseCount.ToString()) * 100) / (decimal.Parse(soReport.QuestionAnsweredCount.ToString())), 2) : decimal.Zero;
                // bool.Parse accepts "True" or "False"; a null IsSystemOther gives an empty
                // string, which throws a FormatException and ends the whole report.
                soReport.IsOther = bool.Parse(dr["IsSystemOther"].ToString());
                reportDetails.Add(soReport);
            }

            return reportDetails.ToArray();
        }

        /// <summary>
        /// Single-select report: it returns one item per option, sorted as the options query orders
        /// them.
        /// </summary>
        [Method("GenerateSingleOptionReport", MethodType.List, "Generate Report for Select One Question", "Generate Report for Select One Question.", new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "AnswerChoice", "AnswerResponseCount", "AnswerResponsePrecentage", "QuestionAnsweredCount", "QuestionSkippedCount", "IsOther" })]
        public SurveyReports[] GenerateSingleOptionReport() {
            List<SurveyReports> reportDetails = new List<SurveyReports>();
            DataSet dsResults = GenerateReport(QuestionType.SelectOne);
            SurveyReports soReport;
            //Tables: [0] Response, [1] Options
            //Table 1: ResponseID,   ParticipantID, QuestionResponse, AdditionalDetail
            //Table 2: QuestionOptionID,    SortBy, Title,    IsSystemOther
            int questionSkippedCount = dsResults.Tables[0].Select("QuestionResponse = '' OR QuestionResponse IS NULL").Count();
            // A skip here is an empty or null response, because a select-one response holds the
            // chosen title itself rather than a "<value>" wrapper.
            int questionAnsweredCount = dsResults.Tables[0].Rows.Count;

            foreach (DataRow dr in dsResults.Tables[1].Rows) {
                soReport = new SurveyReports();
                soReport.QuestionAnsweredCount = questionAnsweredCount - questionSkippedCount;
                soReport.QuestionSkippedCount = questionSkippedCount;
                soReport.AnswerChoice = dr["Title"].ToString();
                //when there is a single quote in the response, replacing it with two single quotes ''
                soReport.AnswerResponseCount = dsResults.Tables[0].Select("QuestionResponse = '" + soReport.AnswerChoice.Replace("'", "''") + "'").Count();
                // With 4 of 16 answered responses matching, the percentage is 25.00; zero answered
                // gives zero and avoids dividing by zero.
                soReport.AnswerResponsePrecentage = soReport.QuestionAnsweredCount > 0 ?
                                                    Math.Round((decimal.Parse(soReport.AnswerResponseCount.ToString()) * 100) / (decimal.Parse(soReport.QuestionAnsweredCount.ToString())), 2) : decimal.Zero;
                soReport.IsOther = bool.Parse(dr["IsSystemOther"].ToString());
                reportDetails.Add(soReport);
            }
            return reportDetails.ToArray();
        }

        /// <summary>
        /// Free-text report: it returns one item per response row rather than per option, and
        /// carries the participant's name, ID and completion date.
        /// </summary>
        [Method("GenerateSingleValueReport", MethodType.List, "Generate Report for Single Value Question", "Generate Report for Single Value Question.", new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "AnswerChoice", "ResponseDate", "TotalRespondents", "ParticipantID", "QuestionAnsweredCount", "QuestionSkippedCount", "ParticipantDisplayName" })]
        public SurveyReports[] GenerateSingleValueReport() {
            List<SurveyReports> reportDetails = new List<SurveyReports>();
            DataSet dsResults = GenerateReport(QuestionType.Feedback);
            SurveyReports soReport;
            //Tables: [0] Response
            //Table 1: ResponseID, ParticipantID, QuestionResponse, AdditionalDetail, CompletedOn, DisplayName
            int questionSkippedCount = dsResults.Tables[0].Select("QuestionResponse = '' OR QuestionResponse IS NULL").Count();
            int questionAnsweredCount = dsResults.Tables[0].Rows.Count;

            foreach (DataRow dr in dsResults.Tables[0].Rows) {
                soReport = new SurveyReports();
                // A null response converts to an empty string as well, so both null and empty
                // responses show Constants.NoAnswerFillText instead of a blank.
                soReport.AnswerChoice = dr["QuestionResponse"].ToString().Length == 0 ? Constants.NoAnswerFillText : dr["QuestionResponse"].ToString();
                // ResponseDate is parsed only when CompletedOn has a value, which keeps
                // DateTime.Parse away from the empty string that a null gives.
                if (dr["CompletedOn"].ToString().Length > 0)
                {
                    soReport.ResponseDate = DateTime.Parse(dr["CompletedOn"].ToString());
                }
                soReport.TotalRespondents = dsResults.Tables[0].Rows.Count;
                // Guid.Parse cannot meet a null here, because the inner join matches
                // ParticipantID, so it is non-null on every returned row.
                soReport.ParticipantID = Guid.Parse(dr["ParticipantID"].ToString());
                soReport.ParticipantDisplayName = dr["DisplayName"].ToString();
                // Answered and skipped totals repeat on every row, so a caller can read them from
                // any item.
                soReport.QuestionAnsweredCount = questionAnsweredCount - questionSkippedCount;
                soReport.QuestionSkippedCount = questionSkippedCount;
                reportDetails.Add(soReport);
            }

            return reportDetails.ToArray();
        }

        /// <summary>
        /// Attachment report: it returns one item per response row, with the raw attachment value
        /// and the extracted file name.
        /// </summary>
        [Method("GenerateAttachmentReport", MethodType.List, "Generate Report for Attachment Question", "Generate Report for Attachment Value Question.", new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "Attachment", "AnswerChoice", "ResponseDate", "TotalRespondents", "ParticipantID", "QuestionAnsweredCount", "QuestionSkippedCount", "ParticipantDisplayName" })]
        public SurveyReports[] GenerateAttachmentReport() {
            List<SurveyReports> reportDetails = new List<SurveyReports>();
            DataSet dsResults = GenerateReport(QuestionType.Attachment);
            SurveyReports soReport;
            //Tables: [0] Response
            //Table 1: ResponseID, ParticipantID, Attachment
            int questionSkippedCount = dsResults.Tables[0].Select("Attachment = '' OR Attachment IS NULL").Count();
            // An empty or null Attachment counts as skipped. The loop below also reads CompletedOn
            // and DisplayName, which the join in AttachmentQuery supplies.
            int questionAnsweredCount = dsResults.Tables[0].Rows.Count;

            foreach (DataRow dr in dsResults.Tables[0].Rows) {
                soReport = new SurveyReports();
                // The raw value is kept in full for download, while AnswerChoice below shows only
                // the file name.
                soReport.Attachment = dr["Attachment"].ToString();
                // Empty attachments get Constants.NoAnswerFillText; otherwise, a value without the
                // expected markers leaves AnswerChoice empty.
                soReport.AnswerChoice = dr["Attachment"].ToString().Length == 0 ? Constants.NoAnswerFillText : GetFileNameFromColumnValue(dr["Attachment"].ToString());
                if (dr["CompletedOn"].ToString().Length > 0)
                {
                    soReport.ResponseDate = DateTime.Parse(dr["CompletedOn"].ToString());
                }
                soReport.TotalRespondents = dsResults.Tables[0].Rows.Count;
                soReport.ParticipantID = Guid.Parse(dr["ParticipantID"].ToString());
                soReport.ParticipantDisplayName = dr["DisplayName"].ToString();
                soReport.QuestionAnsweredCount = questionAnsweredCount - questionSkippedCount;
                soReport.QuestionSkippedCount = questionSkippedCount;
                reportDetails.Add(soReport);
            }

            return reportDetails.ToArray();
        }

        /// <summary>
        /// Star-rating report: it always returns exactly five items, from "1 Star" through "5
        /// Stars", whatever ratings the data holds.
        /// </summary>
        [Method("GenerateRatingReport", MethodType.List, "Generate Report for Rating Question", "Generate Report for Rating Question.", new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "AnswerChoice", "AnswerResponseCount", "AnswerResponsePrecentage", "TotalRespondents", "StarRatingAverage", "QuestionAnsweredCount", "QuestionSkippedCount" })]
        public SurveyReports[] GenerateRatingReport() {
            List<SurveyReports> reportDetails = new List<SurveyReports>();
            DataSet dsResults = GenerateReport(QuestionType.StarRating);
            SurveyReports soReport;
            //Tables: [0] Response
            //Table 1: ResponseID,   ParticipantID, QuestionResponse
            object avg = dsResults.Tables[0].Compute("AVG(QuestionResponse)", string.Empty);
            // DataTable.Compute averages the decimal column and returns DBNull when there are no
            // rows or no non-null values, and DBNull converts to an empty string.
            decimal decAvgReading ;
            if (avg.ToString().Length > 0)
            {
                // Math.Round with one place uses banker's rounding by default: ratings 4, 5 and 5
                // average 4.666… and give 4.7, while an exact 4.25 gives 4.2.
                decAvgReading = Math.Round(decimal.Parse(avg.ToString()), 1);
            }
            else
            {
                decAvgReading = decimal.Zero;
            }
            // A null rating converts to an empty string, so this counts null responses as skipped.
            int questionSkippedCount = dsResults.Tables[0].AsEnumerable().Where(dr => dr["QuestionResponse"].ToString().Length == 0).Count();
            int questionAnsweredCount = dsResults.Tables[0].Rows.Count;

            // Buckets are fixed at 1 to 5; a rating outside that range adds to the average and to
            // TotalRespondents but to no bucket.
            for (int i = 1; i <= 5; i++) {
                soReport = new SurveyReports();
                soReport.QuestionAnsweredCount = questionAnsweredCount - questionSkippedCount;
                // Singular "Star" only for 1, so the labels read "1 Star", "2 Stars" and so on.
                soReport.AnswerChoice = i.ToString() + (i == 1 ? " Star" : " Stars");
                // The quoted star value is compared with the decimal column, so a stored 4.00
                // counts toward "4 Stars".
                soReport.AnswerResponseCount = dsResults.Tables[0].Select("QuestionResponse = '" + i.ToString() + "'").Count();
                soReport.TotalRespondents = dsResults.Tables[0].Rows.Count;
                // With 2 of 4 answered ratings at 5, the "5 Stars" row gets 50.00.
                soReport.AnswerResponsePrecentage = soReport.QuestionAnsweredCount > 0 ?
                                                            Math.Round((decimal.Parse(soReport.AnswerResponseCount.ToString()) * 100) / (decimal.Parse(soReport.QuestionAnsweredCount.ToString())), 2) : decimal.Zero;
                              
                soReport.StarRatingAverage = decAvgReading;
                soReport.QuestionSkippedCount = questionSkippedCount;
                reportDetails.Add(soReport);
            }

            return reportDetails.ToArray();
        }

        /// <summary>
        /// Read method: it fills AccessedCount and CompletedCount on this instance and returns the
        /// instance itself rather than a new item.
        /// </summary>
        [Method("GetUsageStats", MethodType.Read, "Get Usage Stats for Survey", "Get Usage Stats for Survey.", new string[] { "HeaderID", "AppNamespace" }, new string[] { "HeaderID", "AppNamespace" }, new string[] { "AccessedCount", "CompletedCount" })]
        public SurveyReports GetUsageStats() {
            // The usage query is passed through token substitution, then run directly instead of
            // being chosen by question type.
            string commandText = CreateCommandText(UsageStatsQuery);
            DataSet dsResults = GenerateReport(commandText);
            //Tables: [0] AccessedCount, [1] CompletedCount
            AccessedCount = int.Parse(dsResults.Tables[0].Rows[0][0].ToString());
            // int.Parse works on the COUNT results because each result set holds exactly one
            // non-null row.
            CompletedCount = int.Parse(dsResults.Tables[1].Rows[0][0].ToString());
            return this;
        }

        /// <summary>
        /// Lists the free-text details of responses that chose an "Other" option, one item per
        /// matching response.
        /// </summary>
        [Method("GetOtherValues", MethodType.List, "Get Other Values for Question", "Get Values for Question that had Other as an option.", new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "HeaderID", "QuestionID", "AppNamespace" }, new string[] { "AnswerChoice", "ParticipantDisplayName", "ParticipantID" })]
        public SurveyReports[] GetOtherValues() {
            List<SurveyReports> reportDetails = new List<SurveyReports>();
            // The filtering on "Other" happens in SQL, so every row returned here is turned into
            // an item.
            string commandText = CreateCommandText(OtherValuesQuery);
            DataSet dsResults = GenerateReport(commandText);
            SurveyReports soReport;
            //Tables: [0] Response
            //Table 1: AdditionalDetail, ParticipantID, DisplayName
            foreach (DataRow dr in dsResults.Tables[0].Rows) {
                soReport = new SurveyReports();
                // AdditionalDetail holds the free text; a null value becomes an empty
                // AnswerChoice.
                soReport.AnswerChoice = dr["AdditionalDetail"].ToString();
                soReport.ParticipantDisplayName = dr["DisplayName"].ToString();
                // As in the other joined queries, ParticipantID is non-null on every row, so
                // Guid.Parse receives a value.
                soReport.ParticipantID = Guid.Parse(dr["ParticipantID"].ToString());
                reportDetails.Add(soReport);
            }

            return reportDetails.ToArray();
        }
        #endregion
    }
}
