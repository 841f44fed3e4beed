/*
 * Builds an application description from one database read and serializes it to XML.
 * GenerateAppObject loads a DataSet through a stored procedure. InitializeAppDetail then writes
 * the header values and type-specific options. After that, survey apps become a list of questions,
 * while other apps become data-source objects, lookup objects and optional workflow steps. The
 * objects under construction and the name registries live in instance fields, so each helper
 * writes into what the previous step left there, and the steps must run in the order
 * GenerateAppObject uses. ToXML turns the finished tree into a string.
 */
#region using region

using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using SourceCode.Data;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Linq;
using System.IO;
using SourceCode.Forms.Management;
using System.Collections.Generic;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;

#endregion

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Per-run state sits in instance fields, so one instance should run one generation at a time.
    /// A new call rebuilds MainApp, clears the reused-lookup map and recreates the object-name
    /// registry in CreateDataSources.
    /// </summary>
    public class CreateXMLFromDatabase
    {
        /// <summary>
        /// Filled once per GenerateAppObject call. Every later step reads its tables by the names
        /// in Constants, so its shape is set by the stored procedure.
        /// </summary>
        internal DataSet dsApplicationDetails;
        /// <summary>
        /// Used to select this application's rows from the option tables. The comparison is done on
        /// the string form of the ID.
        /// </summary>
        private Guid ApplicationHeaderID = Guid.Empty;
        /// <summary>
        /// Object system names already handed out in this run. CreateDataSources creates it, and
        /// the lookup objects built afterwards share it, so a lookup cannot take a data source's
        /// name without getting a counter.
        /// </summary>
        private List<string> arrApplicationSmartObjects;
        /// <summary>
        /// Property system names for the object being built. It is replaced for each data source,
        /// so property names only have to be unique within one object.
        /// </summary>
        private List<string> arrSmartObjectProperties;
        /// <summary>
        /// Set from the header row. It is compared with the type IDs in Constants to choose the app
        /// options and the appType value.
        /// </summary>
        private Guid ApplicationTypeID;

        /// <summary>
        /// The result tree. InitializeAppDetail recreates it, and GenerateAppObject returns it.
        /// </summary>
        private Generation.XmlAppObject MainApp;
        private Generation.XmlAppDetail AppDetail;
        /// <summary>
        /// AppDataSource and AppDataSourceDetail hold the object currently being built.
        /// AddObjectProperty and the lookup column helpers append to AppDataSource.properties, so
        /// these fields must be set before those helpers are called.
        /// </summary>
        private Generation.XmlSmartObject AppDataSource;
        private Generation.XmlSmartObjectDetail AppDataSourceDetail;
        /// <summary>
        /// Scratch slot for the property the builder helpers are creating. Each helper overwrites
        /// it before adding the property to the current object.
        /// </summary>
        private Generation.XmlProperty DataSourceField;
        private Generation.XmlWorkflow WorkflowSettings;
        private Generation.XmlWorkflowStep WorkflowStep;
        /// <summary>
        /// Lookup fields that reuse another field's list, keyed as "sourceFieldID|fieldID".
        /// CreateDataSourceFields adds entries, and CreateLookupDataSource sets their relatedLookup
        /// once the source lookup object exists. Dictionary.Add throws if the same pair is added
        /// twice in one run.
        /// </summary>
        private Dictionary<string, Generation.XmlProperty> _reusedLookupFields = new Dictionary<string, Generation.XmlProperty>();
        /// <summary>
        /// Copied from the header row by InitializeAppDetail and read later by
        /// CreateWorkflowDetail, together with WorkflowSystemName.
        /// </summary>
        private string WorkflowFriendlyName;
        private string WorkflowSystemName;
        /// <summary>
        /// Matches names that end in an underscore followed by digits, such as "Order_3". It is
        /// used both to spot a name that already carries a counter and to collect the existing
        /// counters.
        /// </summary>
        private static readonly Regex regexObjectNameTest = new Regex(@"_\d+$", RegexOptions.Compiled);
        /// <summary>
        /// Matches a leading digit. Such names get an underscore prefix, so "1stQuarter" becomes
        /// "_1stQuarter".
        /// </summary>
        private static readonly Regex regexWorkingName = new Regex(@"^\d", RegexOptions.Compiled);
        /// <summary>
        /// Each listed punctuation mark becomes an underscore in ConvertFriendlyNameToSystemName.
        /// Characters not in the table, including spaces, pass through unchanged here, and spaces
        /// are removed afterwards.
        /// </summary>
        private readonly Dictionary<char, char>
        replacements = new Dictionary<char, char> {
                { '~', '_' },
                {'`', '_' },
                { '!', '_' },
                { '@', '_' },
                { '#', '_' },
                { '$', '_' },
                { '%', '_' },
                { '^', '_' },
                { '&', '_' },
                { '*', '_' },
                { ')', '_' },
                { '-', '_' },
                { '=', '_' },
                { '+', '_' },
                { '[', '_' },
                { ']', '_' },
                { '{', '_' },
                { '}', '_' },
                { '\\', '_' },
                { '|', '_' },
                { ':', '_' },
                { ';', '_' },
                { '\'', '_' },
                { '"', '_' },
                { ',', '_' },
                { '<', '_' },
                { '>', '_' },
                { '.', '_' },
                { '/', '_' },
                { '?', '_' },
                { '£', '_' },
                { '(', '_' } };

        #region Public Methods
        /// <summary>
        /// Reads the whole configuration with one stored-procedure call and builds the tree from
        /// it. If the header table has no rows, nothing is rebuilt, so the return value is whatever
        /// MainApp already held. That is null on a new instance, or the previous result when the
        /// instance was used before.
        /// </summary>
        public Generation.XmlAppObject GenerateAppObject(Guid AppHeaderID)
        {
            ApplicationHeaderID = AppHeaderID;         

            // The Dac is disposed as soon as the DataSet is filled. A DataSet is disconnected from
            // its connection, so every later step works from memory.
            using (Dac appBase = new DacSettings { ConnectionString = BuildConnectionString(), CommandTimeout = Constants.CommandTimeout, UseThreadUserForConnection = true }.Create())
            {
                dsApplicationDetails = appBase.ExecuteDataSet(CommandType.StoredProcedure, Constants.AppConfigSP, new SqlParameter("ApplicationHeaderID", ApplicationHeaderID));
            }

            if (dsApplicationDetails.Tables[Constants.AppHeaderTable].Rows.Count > 0)
            {
                // Without this, reused-lookup links left from an earlier run on this instance
                // would be matched against this run's lookup objects.
                _reusedLookupFields.Clear();
                InitializeAppDetail();

                // InitializeAppDetail wrote appType from ApplicationTypeID. Only surveys get
                // questions; every other value, including the empty string for an unknown type,
                // takes the data-source path.
                if (MainApp.detail.details.Find(x => x.name == "appType").text == Generation.AppType.Survey.ToString())
                {
                    CreateQuestions();
                }
                else
                {
                    // The order matters. CreateDataSources creates the object-name registry and
                    // records reused lookup fields, and CreateLookupDataSource needs both. On a
                    // fresh instance, calling the lookup step first would find
                    // arrApplicationSmartObjects null.
                    CreateDataSources();
                    CreateLookupDataSource();
                    CreateWorkflowDetail();
                }
            }

            return MainApp;
        }

        /// <summary>
        /// Returns null only when GenerateAppObject does, which happens when a new instance finds
        /// no header row.
        /// </summary>
        public string GenerateAppXML(Guid AppHeaderID)
        {
            Generation.XmlAppObject gen = GenerateAppObject(AppHeaderID);
            if (gen != null)
                return ToXML(gen);
            return null;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Starts a fresh result tree and records the header values. appType must be added before
        /// SetAppOptions runs, because the later steps look entries up by name in this list with
        /// Find.
        /// </summary>
        private void InitializeAppDetail()
        {
            MainApp = new Generation.XmlAppObject();
            AppDetail = new Generation.XmlAppDetail();
            MainApp.detail = AppDetail;
            DataRow AppHeaderRow = dsApplicationDetails.Tables[Constants.AppHeaderTable].Rows[0];

            // Guid.Parse throws FormatException when the column does not hold GUID text. For
            // example, DBNull gives an empty string from ToString.
            ApplicationTypeID = Guid.Parse(AppHeaderRow["ApplicationTypeID"].ToString());
            
            AppDetail.details = new List<Generation.XmlValue>();
            AppDetail.details.Add(new Generation.XmlValue() { name = "appType", text = GetAppTypeName() });
            AppDetail.details.Add(new Generation.XmlValue() { name = "appName", text = AppHeaderRow["Name"].ToString() });
            // The header's SystemName is cleaned with the same character table as object names. It
            // is not checked for uniqueness or given the leading-digit prefix.
            AppDetail.details.Add(new Generation.XmlValue() { name = "appSystemName", text = ConvertFriendlyNameToSystemName(AppHeaderRow["SystemName"].ToString()) });
            if (AppHeaderRow["Description"] != null)
                AppDetail.details.Add(new Generation.XmlValue() { name = "appDescription", text = AppHeaderRow["Description"].ToString() });
            AppDetail.details.Add(new Generation.XmlValue() { name = "systemNameSpacePrefix", text = Constants.SystemNameSpace });
            AppDetail.details.Add(new Generation.XmlValue() { name = "appAbbreviation", text = AppHeaderRow["AppAbbreviation"].ToString() });

            AppDetail.details.Add(new Generation.XmlValue() { name = "appOwnerFQN", text = AppHeaderRow["CreatedByUniqueName"].ToString() });

            // Adds the option entries (Attachments, Comment, isDeletePhysical and others) that
            // CreateDataSources later reads by name.
            SetAppOptions(AppHeaderRow);

            WorkflowFriendlyName = AppHeaderRow["WorkflowDisplayName"].ToString();
            WorkflowSystemName = AppHeaderRow["WorkflowSystemName"].ToString();

            // Created here even for surveys, so the serialized tree always contains the list.
            MainApp.smartObjects = new List<Generation.XmlSmartObject>();
        }

        /// <summary>
        /// A type ID matching none of the three adds no options. In that case the Find for
        /// isDeletePhysical in CreateDataSources returns null.
        /// </summary>
        private void SetAppOptions(DataRow HeaderDetail)
        {
            if (ApplicationTypeID == Constants.MasterDetailAppTypeID)
            {
                SetAppOptionsForMasterDetail(HeaderDetail);
            }
            else if(ApplicationTypeID == Constants.SurveyAppTypeID)
            {
                SetAppOptionsForSurvey(HeaderDetail);
            }
            else if (ApplicationTypeID == Constants.DataListAppTypeID)
            {
                //Data Collaboration
                SetAppOptionsForDataCollaboration(HeaderDetail);
            }
        }

        /// <summary>
        /// Uses the stored options only when exactly one MasterDetailOption row matches this
        /// application. Zero or several matching rows fall back to the defaults: physical delete,
        /// with drafts, comments and attachments off.
        /// </summary>
        private void SetAppOptionsForMasterDetail(DataRow HeaderDetail)
        {
            var AppAddon = dsApplicationDetails.Tables[Constants.MasterDetailOption].AsEnumerable().Where(o => o["ApplicationHeaderID"].ToString() == ApplicationHeaderID.ToString());
            AppDetail.appAddons = new List<Generation.XmlAppAddon>();
            if (AppAddon.Count() == 1)
            {
                DataRow Addon = AppAddon.First();
                // bool.Parse accepts only "True" or "False" in any case. Other text, including the
                // empty string from DBNull, throws FormatException.
                if ((Addon["UseAttachments"] != null) && (bool.Parse(Addon["UseAttachments"].ToString())))
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "Attachments", text = "True" });
                else
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "Attachments", text = "False" });


                if ((Addon["UseComments"] != null) && (bool.Parse(Addon["UseComments"].ToString())))
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "Comment", text = "True" });
                else
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "Comment", text = "False" });

                if ((Addon["EnableDraft"] != null) && (bool.Parse(Addon["EnableDraft"].ToString())))
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "isDraftEnabled", text = "True" });
                else
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "isDraftEnabled", text = "False" });

                // Any DeleteOption other than Constants.PhysicalDeleteOption counts as logical
                // delete. That makes CreateDataSources add an IsDeleted property to every object.
                if (Addon["DeleteOption"].ToString() == Constants.PhysicalDeleteOption)
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "isDeletePhysical", text = "True" });
                else
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "isDeletePhysical", text = "False" });
            }
            else
            {
                //Default Options
                MainApp.detail.details.Add(new Generation.XmlValue { name = "isDeletePhysical", text = "True" });
                MainApp.detail.details.Add(new Generation.XmlValue { name = "isDraftEnabled", text = "False" });
                MainApp.detail.details.Add(new Generation.XmlValue { name = "Comment", text = "False" });
                MainApp.detail.details.Add(new Generation.XmlValue { name = "Attachments", text = "False" });
            }
        }

        /// <summary>
        /// Counts every row of the field table as a question. This matches CreateQuestions, which
        /// turns each of those rows into a question regardless of its data source.
        /// </summary>
        private void SetAppOptionsForSurvey(DataRow HeaderDetail)
        {
            string Questions = dsApplicationDetails.Tables[Constants.DataSourceFieldTable].Rows.Count.ToString();

            if (dsApplicationDetails.Tables[Constants.SurveyOption].Rows.Count > 0)
            {
                // Only the first SurveyOption row is read. A layout of "0" puts all questions on
                // one page: with 12 field rows and layout "0", questionsPerPage becomes "12",
                // while layout "3" stays "3".
                string PerPage = dsApplicationDetails.Tables[Constants.SurveyOption].Rows[0]["SelectedLayout"].ToString();
                if (PerPage == "0")
                    PerPage = Questions;
                MainApp.detail.details.Add(new Generation.XmlValue { name = "questionsPerPage", text = PerPage });
            }
            else
            {
                // Without a survey option row, questionsPerPage is "0" and is not replaced by the
                // question count.
                MainApp.detail.details.Add(new Generation.XmlValue { name = "questionsPerPage", text = "0" });
            }
            MainApp.detail.details.Add(new Generation.XmlValue { name = "totalQuestions", text = Questions});
        }

        /// <summary>
        /// Attachments and comments are always off and deletes always physical here, so list
        /// objects never get an IsDeleted property. Drafts, access rights and workflow options come
        /// from the single matching DataListOption row, or from defaults when the count is not
        /// exactly one.
        /// </summary>
        private void SetAppOptionsForDataCollaboration(DataRow HeaderDetail)
        {
            var AppAddon = dsApplicationDetails.Tables[Constants.DataListOption].AsEnumerable().Where(o => o["ApplicationHeaderID"].ToString() == ApplicationHeaderID.ToString());
            AppDetail.appAddons = new List<Generation.XmlAppAddon>();
            MainApp.detail.details.Add(new Generation.XmlValue { name = "Attachments", text = "False" });
            MainApp.detail.details.Add(new Generation.XmlValue { name = "Comment", text = "False" });
            MainApp.detail.details.Add(new Generation.XmlValue { name = "isDeletePhysical", text = "True" });
            if (AppAddon.Count() == 1)
            {
                DataRow Addon = AppAddon.First();

                if ((Addon["EnableDraft"] != null) && (bool.Parse(Addon["EnableDraft"].ToString())))
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "isDraftEnabled", text = "True" });
                else
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "isDraftEnabled", text = "False" });

                MainApp.detail.details.Add(new Generation.XmlValue { name = "accessRights", text = Addon["AccessRights"].ToString() });
                // The workflow start and pending-record options are written only when approval
                // steps exist. This matches CreateWorkflowDetail, which builds a workflow only in
                // that case.
                if (dsApplicationDetails.Tables[Constants.WorkflowApproval].Rows.Count > 0)
                {
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "startWorkflowOn", text = Addon["StartWorkflowOption"].ToString() });
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "showPendingRecords", text = Addon["PendingDeleteShowOption"].ToString() });
                }
            }
            else
            {
                //Default Options
                MainApp.detail.details.Add(new Generation.XmlValue { name = "isDraftEnabled", text = "true" });
                // Default access is full control, written as the Guid text of that AccessRight
                // value.
                MainApp.detail.details.Add(new Generation.XmlValue { name = "accessRights", text = Generation.AccessRight.FullControl.Guid.ToString() });
                if (dsApplicationDetails.Tables[Constants.WorkflowApproval].Rows.Count > 0)
                {
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "startWorkflowOn", text = "AddedDeleted"});
                    MainApp.detail.details.Add(new Generation.XmlValue { name = "showPendingRecords", text = "Show" });
                }
            }
        }

        /// <summary>
        /// Builds a system name from a display name and makes it unique within the chosen registry.
        /// "SmO" checks object names, and any other value checks the current object's property
        /// names. The result is registered, so a later call with the same display name gets a
        /// different name.
        /// </summary>
        private string GetUniqueSystemNameForObject(string DisplayName, string ObjectType)
        {
            string cleanName = ConvertFriendlyNameToSystemName(DisplayName);

            // The prefix is applied before the uniqueness check, so the prefixed form is what gets
            // compared and registered.
            if (regexWorkingName.IsMatch(cleanName))
            {
                cleanName = "_" + cleanName;
            }

            // Loops until the name is free, appending a counter on each pass. For example, a taken
            // "Order" becomes "Order_1". If that is taken too, the next pass sees the counter
            // suffix and takes the branch below.
            while (ObjectType == "SmO" ? arrApplicationSmartObjects.Contains(cleanName) : arrSmartObjectProperties.Contains(cleanName))
            {
                // A name that already ends in a counter or an underscore gets one more than the
                // largest counter among all registered names with a numeric suffix, not only those
                // sharing its stem. With "Order_1" and "Item_4" registered, a clash on "Order_1"
                // yields "Order_1_5", and a clash on "Order_" yields "Order_5".
                if (regexObjectNameTest.IsMatch(cleanName) || cleanName.EndsWith("_"))
                {
                    int max;
                    IEnumerable<string> list;
                    if (ObjectType == "SmO")
                        list = arrApplicationSmartObjects.Where(n => regexObjectNameTest.IsMatch(n));
                    else
                        list = arrSmartObjectProperties.Where(n => regexObjectNameTest.IsMatch(n));

                    if (list.Count() > 0)
                    {
                        // parse all the values that are valid ints and get the max.
                        max = list.Select(v => int.Parse(v.Substring(v.LastIndexOf("_") + 1))).Max();
                        cleanName += cleanName.EndsWith("_") ? (max + 1).ToString() : string.Concat("_", (max + 1));
                    }
                    else
                    {
                        // No registered name carries a counter yet, so counting starts at 1.
                        cleanName += cleanName.EndsWith("_") ? "1" : "_1";
                    }
                }
                else if (cleanName.EndsWith("_"))
                {
                    cleanName += "1";
                }
                else
                {
                    cleanName += "_1";
                }
            }
            // add to list to check against for any future issues
            if (ObjectType == "SmO")
                arrApplicationSmartObjects.Add(cleanName);
            else
                arrSmartObjectProperties.Add(cleanName);

            return cleanName;
        }

        /// <summary>
        /// Turns each data-source row into an object, with key, link and system properties placed
        /// around the user fields. Rows are sorted by ParentDataSourceID so that rows without a
        /// parent come first and PrimaryObject is set before any secondary row reads it. With
        /// several primaries, every secondary links to the last primary processed.
        /// </summary>
        private void CreateDataSources()
        {
            Boolean IsPrimaryObject;
            string PrimaryObject = string.Empty;
            //Get the primary data sources first
            DataView dvDataSources = dsApplicationDetails.Tables[Constants.DataSourceTable].DefaultView;
            dvDataSources.Sort = "ParentDataSourceID ASC";
            // ToTable copies the rows in sorted order. The Sort stays set on the table's
            // DefaultView afterwards.
            DataTable dtDataSources = dvDataSources.ToTable();

            arrApplicationSmartObjects = new List<string>();
            
            foreach (DataRow drDS in dtDataSources.Rows)
            {
                AppDataSource = new Generation.XmlSmartObject();
                AppDataSourceDetail = new Generation.XmlSmartObjectDetail();
                AppDataSource.detail = AppDataSourceDetail;

                // A blank or DBNull IsNew counts as a new source. Only a value that parses as
                // false marks the source Existing.
                if ((drDS["IsNew"] == null) || (drDS["IsNew"].ToString() == string.Empty) || (bool.Parse(drDS["IsNew"].ToString())))
                {
                    AppDataSourceDetail.dataSource = Generation.SmartObjectDataSource.New.ToString();
                }
                else
                {
                    AppDataSourceDetail.dataSource = Generation.SmartObjectDataSource.Existing.ToString();
                }
                if ((drDS["ParentDataSourceID"] == null) || (drDS["ParentDataSourceID"].ToString() == string.Empty))
                {
                    AppDataSourceDetail.appComponentType = Generation.AppComponentType.AppPrimary.ToString();
                }
                else
                {
                    AppDataSourceDetail.appComponentType = Generation.AppComponentType.AppSecondary.ToString();
                }
                // rowsRequired is 1 only when RequireAtLeastOne parses as true; a blank value
                // gives 0.
                if ((drDS["RequireAtLeastOne"].ToString() == string.Empty) || (!bool.Parse(drDS["RequireAtLeastOne"].ToString())))
                {
                    AppDataSourceDetail.rowsRequired = 0;
                }
                else
                {
                    AppDataSourceDetail.rowsRequired = 1;
                }

                AppDataSourceDetail.friendlyName = drDS["Name"].ToString();
                AppDataSourceDetail.systemName = GetUniqueSystemNameForObject(AppDataSourceDetail.friendlyName, "SmO");
                AppDataSourceDetail.description = drDS["Description"].ToString();
                // The key property is named from the unique system name plus "ID", so "Order_1"
                // gives "Order_1ID". Secondary objects reference their parent the same way, with
                // the parent's system name plus "ID".
                AppDataSourceDetail.idColumn = AppDataSourceDetail.systemName + "ID";
                AppDataSource.properties = new List<Generation.XmlProperty>();
                // A fresh property registry for each object, so shared names such as CreatedOn
                // appear on every object without counters.
                arrSmartObjectProperties = new List<string>();

                // Properties keep their insertion order in the output. A primary gets: key, then
                // ApplicationID, ProcessInstanceID and ApplicationReference, then user fields,
                // optional approval and IsDeleted columns, then Stage, State, CompletedOn,
                // IsSubmitted and tracking columns. A secondary gets: key, parent key, user
                // fields, IsDeleted, then tracking columns.
                AddObjectProperty(AppDataSourceDetail.idColumn, AppDataSourceDetail.idColumn, Generation.SmartObjectDataType.AutoGUID.ToString(), "The key used to identify a specific record");

                if ((drDS["ParentDataSourceID"] == null) || (drDS["ParentDataSourceID"].ToString() == string.Empty))
                {
                    AddTopPrimaryObjectProperties();
                    IsPrimaryObject = true;
                    PrimaryObject = AppDataSourceDetail.systemName;
                }
                else
                {
                    IsPrimaryObject = false;
                    // PrimaryObject holds the last primary's system name. It is still empty if no
                    // primary row came first, and then the parent key is named just "ID".
                    AppDataSourceDetail.parentObject = PrimaryObject;
                    AddObjectProperty(AppDataSourceDetail.parentObject + "ID", AppDataSourceDetail.parentObject + "ID", Generation.SmartObjectDataType.Guid.ToString(), "Parent object ID");
                }

                CreateDataSourceFields(drDS["DataSourceID"].ToString(), AppDataSource, IsPrimaryObject);

                if (IsPrimaryObject)
                {
                    // Approval tracking columns are added only to the primary object of a List app
                    // whose header row has a WorkflowTemplateID.
                    if (MainApp.detail.details.Find(x => x.name == "appType").text == Generation.AppType.List.ToString())
                    {
                        if (dsApplicationDetails.Tables[Constants.AppHeaderTable].Rows[0]["WorkflowTemplateID"].ToString().Length > 0)
                        {
                            AddObjectProperty("ApprovalStatus", "ApprovalStatus", Generation.SmartObjectDataType.Text.ToString(), "Column tracking request's approval status from Workflow");
                            AddObjectProperty("PendingApproval", "PendingApproval", Generation.SmartObjectDataType.YesNo.ToString(), "Column tracking request's state");
                        }
                    }
                }
                // Find relies on SetAppOptions having added isDeletePhysical for this app type.
                if (MainApp.detail.details.Find(x => x.name == "isDeletePhysical").text == "False")
                {
                    AddObjectProperty("IsDeleted", "IsDeleted", Generation.SmartObjectDataType.YesNo.ToString(), "Logical delete flag");
                }

                if ((drDS["ParentDataSourceID"] == null) || (drDS["ParentDataSourceID"].ToString() == string.Empty))
                {
                    AddBottomPrimaryObjectProperties();
                }
                else
                {
                    AddTrackingProperties();
                }

                // Runs after all properties exist, because it marks existing properties by their
                // friendly name.
                SetListDisplayColumns(drDS["DataSourceID"].ToString(), AppDataSource);

                MainApp.smartObjects.Add(AppDataSource);
            }
        }
        /// <summary>
        /// Marks built-in columns as list columns for this source's rows flagged IsSystem, after
        /// mapping each row's display name to a property name. Find returns null when no property
        /// has that name, and the assignment then throws. ApplicationReference on a secondary
        /// object is one such case, since only primaries get that property.
        /// </summary>
        private void SetListDisplayColumns(string DataSourceID, Generation.XmlSmartObject AppDataSource)
        {
            foreach (DataRow drField in dsApplicationDetails.Tables[Constants.DataSourceFieldTable].AsEnumerable().Where(dfs => (dfs["DataSourceID"].ToString() == DataSourceID) && ((dfs["IsSystem"].ToString() != string.Empty) && (bool.Parse(dfs["IsSystem"].ToString())))))
            {
                AppDataSource.properties.Find(f => f.friendlyName == GetSystemNameForListColumn(drField["Name"].ToString())).isListColumn = "True";                
            }
        }

        /// <summary>
        /// Unknown display names throw, so every IsSystem row must carry one of these five names.
        /// </summary>
        private string GetSystemNameForListColumn(string ColumnName)
        {
            switch (ColumnName)
            {
                case "App Reference (System)":
                    return "ApplicationReference";
                case "Created On (System)":
                    return "CreatedOn";
                case "Created By (System)":
                    return "CreatedByDisplayName";
                case "Modified On (System)":
                    return "ModifiedOn";
                case "Modified By (System)":
                    return "ModifiedByDisplayName";
                default:
                    throw (new Exception("Invalid Display Name for System Field"));
            }
        }

        /// <summary>
        /// Builds one question per field-table row in SortBy order, across all data sources. Each
        /// row needs a parsable IsLookupType and a DataTypeID the survey switches know; otherwise
        /// bool.Parse or the switch throws.
        /// </summary>
        private void CreateQuestions()
        {
            MainApp.questions = new List<Generation.XmlQuestion>();

            //Get the Questions
            DataView dvQuestions = dsApplicationDetails.Tables[Constants.DataSourceFieldTable].DefaultView;
            dvQuestions.Sort = "SortBy ASC";
            DataTable dtQuestions = dvQuestions.ToTable();

            Generation.XmlQuestion Question;
            
            foreach (DataRow drQuestion in dtQuestions.Rows)
            {
                Question = new Generation.XmlQuestion();
                // The question is added before its values are set. Because the list holds the same
                // object, the later assignments still appear in the output.
                MainApp.questions.Add(Question);

                Question.index = drQuestion["SortBy"].ToString();
                Question.title = drQuestion["Name"].ToString();
                if (drQuestion["Description"].ToString().Length > 0)
                    Question.description = drQuestion["Description"].ToString();
                Question.isRequired = drQuestion["IsRequired"].ToString();
                Question.k2Type = SwitchK2TypeForSurvey(drQuestion["DataTypeID"].ToString(), drQuestion["DataTypeOptionID"].ToString()).ToString();

                // Star-rating questions get a fixed maximum of 5. If the row is also a lookup
                // type, the subType set here is replaced further down.
                if (drQuestion["DataTypeID"].ToString() == Constants.StarRatingTypeID)
                {
                    Question.subType = Generation.SurveyControlType.RatingStar.ToString();
                    //Add Details Rating Amount
                    Question.details = new List<Generation.XmlValue>();
                    Question.details.Add(new Generation.XmlValue { name = "maximumRating", text = "5" });
                }
                //Options
                if (bool.Parse(drQuestion["IsLookupType"].ToString()))
                {
                    Question.options = new List<Generation.XmlValue>();
                    Question.subType = SwitchSubTypeForSurvey(drQuestion["DataTypeID"].ToString(), drQuestion["DataTypeOptionID"].ToString()).ToString();

                    // Splitting on both carriage return and line feed, with empty entries removed,
                    // turns "Red\r\nGreen\r\n\r\nBlue" into three options.
                    foreach (string option in drQuestion["LookupValues"].ToString().Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        Question.options.Add(new Generation.XmlValue { name = "User", text = option });
                    }

                    // IncludeOther may be blank here. A set flag adds "Other" as the last option,
                    // tagged System rather than User.
                    if (drQuestion["IncludeOther"].ToString() != "" && bool.Parse(drQuestion["IncludeOther"].ToString()) == true)
                    {
                        Question.options.Add(new Generation.XmlValue { name = "System", text = "Other" });
                    }
                }
            }
        }

        /// <summary>
        /// Added directly after the key column of a primary object, before its user fields.
        /// </summary>
        private void AddTopPrimaryObjectProperties()
        {
            AddObjectProperty("ApplicationID", "ApplicationID", Generation.SmartObjectDataType.Guid.ToString(), "Application Identifier");
            AddObjectProperty("ProcessInstanceID", "ProcessInstanceID", Generation.SmartObjectDataType.Number.ToString(), "ID of Process Instance associated with request");
            AddObjectProperty("ApplicationReference", "ApplicationReference", Generation.SmartObjectDataType.Text.ToString(), "Unique reference associated with request");
        }

        /// <summary>
        /// Added to primaries after the user fields and optional columns. It ends with the same
        /// tracking columns that secondaries get.
        /// </summary>
        private void AddBottomPrimaryObjectProperties()
        {
            AddObjectProperty("Stage", "Stage", Generation.SmartObjectDataType.Text.ToString(), "Current Stage of item");
            AddObjectProperty("State", "State", Generation.SmartObjectDataType.Text.ToString(), "Current State of item");
            AddObjectProperty("CompletedOn", "CompletedOn", Generation.SmartObjectDataType.DateTime.ToString(), "Date and Time item was completed");
            AddObjectProperty("IsSubmitted", "IsSubmitted", Generation.SmartObjectDataType.YesNo.ToString(), "Indicates whether request has been submitted");
            AddTrackingProperties();
        }

        /// <summary>
        /// Each name passes through the property registry. A user field already named CreatedOn
        /// would therefore push this column's system name to CreatedOn_1, while its friendly name
        /// stays CreatedOn.
        /// </summary>
        private void AddTrackingProperties()
        {
            AddObjectProperty("CreatedOn", "CreatedOn", Generation.SmartObjectDataType.DateTime.ToString(), "Date and Time item was created");
            AddObjectProperty("CreatedByUniqueName", "CreatedByUniqueName", Generation.SmartObjectDataType.Text.ToString(), "Unique Name of user that created item");            
            AddObjectProperty("CreatedByDisplayName", "CreatedByDisplayName", Generation.SmartObjectDataType.Text.ToString(), "Display Name of user that created item");
            AddObjectProperty("ModifiedOn", "ModifiedOn", Generation.SmartObjectDataType.DateTime.ToString(), "Date and Time item was last changed created");
            AddObjectProperty("ModifiedByUniqueName", "ModifiedByUniqueName", Generation.SmartObjectDataType.Text.ToString(), "Unique Name of user that last changed item");
            AddObjectProperty("ModifiedByDisplayName", "ModifiedByDisplayName", Generation.SmartObjectDataType.Text.ToString(), "Display Name of user that last changed item");
        }

        /// <summary>
        /// Appends to AppDataSource, the object currently being built. The friendly name is kept as
        /// given, and only the system name is made unique in the current property registry.
        /// </summary>
        private void AddObjectProperty(string FriendlyName, string SystemName, string K2Type, string Description)
        {
            DataSourceField = new Generation.XmlProperty();
            DataSourceField.friendlyName = FriendlyName;
            DataSourceField.systemName = GetUniqueSystemNameForObject(SystemName, "Property");
            DataSourceField.k2Type = K2Type;
            DataSourceField.description = Description;
            AppDataSource.properties.Add(DataSourceField);
        }

        /// <summary>
        /// Adds the user fields of one data source: rows with that ID whose UseInApp is blank or
        /// true, ordered by SortBy, skipping rows whose IsSystem text is exactly "True". Lookup
        /// fields become Guid properties with "ID" appended to both names after the unique name was
        /// registered. So "Status" is stored as "StatusID", while the registry holds "Status".
        /// </summary>
        private void CreateDataSourceFields(string DataSourceID, Generation.XmlSmartObject AppDataSource, bool IsPrimaryObject)
        {
            foreach (DataRow drField in dsApplicationDetails.Tables[Constants.DataSourceFieldTable].AsEnumerable().Where(dfs => (dfs["DataSourceID"].ToString() == DataSourceID) && ((dfs["UseInApp"].ToString() == string.Empty) || (bool.Parse(dfs["UseInApp"].ToString())))).OrderBy(dfs => dfs["SortBy"]))
            {
                if (drField["IsSystem"].ToString() != "True")
                {
                    DataSourceField = new Generation.XmlProperty();
                    DataSourceField.friendlyName = drField["Name"].ToString();
                    DataSourceField.systemName = GetUniqueSystemNameForObject(DataSourceField.friendlyName, "Property");
                    DataSourceField.isRequired = drField["IsRequired"].ToString();
                    DataSourceField.description = drField["Description"].ToString();
                    // ShowInList must parse as a boolean for every included field. On primaries a
                    // true value also sets isPrimaryColumn.
                    if ((IsPrimaryObject) && (bool.Parse(drField["ShowInList"].ToString())))
                    {
                        DataSourceField.isPrimaryColumn = "True";
                    }
                    DataSourceField.isListColumn = drField["ShowInList"].ToString();
                    if (bool.Parse(drField["IsLookupType"].ToString()))
                    {
                        //Check to see if this is a reused list
                        if (drField["ReusedDataSourceFieldID"].ToString() == string.Empty)
                        {
                            // relatedLookup gets the field's system name before "ID" is appended
                            // to it.
                            DataSourceField.relatedLookup = DataSourceField.systemName;
                        }
                        else
                        {
                            // A reused lookup is resolved later, once the source lookup object
                            // exists. The key joins the source ID and this field's ID, so several
                            // fields can reuse the same source.
                            _reusedLookupFields.Add(drField["ReusedDataSourceFieldID"].ToString() + "|" + drField["DataSourceFieldID"].ToString(), DataSourceField);
                        }
                        DataSourceField.friendlyName += "ID";
                        DataSourceField.systemName += "ID";
                        DataSourceField.k2Type = Generation.SmartObjectDataType.Guid.ToString();
                    }
                    else
                    {
                        try
                        {
                            // SwitchK2Type throws for an unknown type. The message is rethrown
                            // with the field and data source names added, so the failing row can
                            // be identified.
                            DataSourceField.k2Type = SwitchK2Type(drField["DataTypeID"].ToString(), drField["DataTypeOptionID"].ToString()).ToString();
                        }
                        catch (Exception ex)
                        {
                            throw (new Exception(string.Format("{0}: Data Source Field: {1} - Data Source: {2} ", ex.Message, drField["Name"].ToString(), AppDataSource.detail.friendlyName)));
                        }
                    }
                    AppDataSource.properties.Add(DataSourceField);
                }
            }
        }

        private void ConfiguredReusedDataSourceFields()
        {
        }

        /// <summary>
        /// Creates one lookup object per field that is in use, has ReuseOption "New", is a lookup
        /// type and does not reuse another field. A name ending in "ID" loses it for the object
        /// name, so "StatusID" gives the object "Status". Object names share the registry with data
        /// sources, so a lookup named like a data source gets a counter.
        /// </summary>
        private void CreateLookupDataSource()
        {
            var LookupList = dsApplicationDetails.Tables[Constants.DataSourceFieldTable].AsEnumerable().Where(dfs => ((dfs["UseInApp"].ToString() == string.Empty) || (bool.Parse(dfs["UseInApp"].ToString()))) && (dfs["ReuseOption"].ToString() == "New") && ((dfs["IsLookupType"].ToString() != string.Empty) && (bool.Parse(dfs["IsLookupType"].ToString()))) && (dfs["ReusedDataSourceFieldID"].ToString() == string.Empty));

            foreach (DataRow field in LookupList)
            {
                AppDataSource = new Generation.XmlSmartObject();
                AppDataSourceDetail = new Generation.XmlSmartObjectDetail();
                AppDataSource.detail = AppDataSourceDetail;
                AppDataSourceDetail.appComponentType = Generation.AppComponentType.AppLookup.ToString();
                AppDataSourceDetail.description = field["Description"].ToString();
                AppDataSourceDetail.friendlyName = (field["Name"].ToString().EndsWith("ID")) ? field["Name"].ToString().Substring(0, field["Name"].ToString().Length -2) : field["Name"].ToString();
                AppDataSourceDetail.systemName = GetUniqueSystemNameForObject(AppDataSourceDetail.friendlyName, "SmO");
                AppDataSourceDetail.idColumn = AppDataSourceDetail.systemName + "ID";
                AppDataSourceDetail.dataSource = "New";

                // IncludeOther must parse as a boolean here. Blank text throws FormatException,
                // unlike in CreateQuestions, which checks for blank first.
                AddLookupFieldValues(field["LookupValues"].ToString(), bool.Parse(field["IncludeOther"].ToString()));
                // Both helpers write into the AppDataSource and AppDataSourceDetail created above.
                // They must run before those fields are reassigned for the next lookup row.
                BuildLookupObject(field);                
                
                MainApp.smartObjects.Add(AppDataSource);
                // Every reused field whose key starts with this field's ID followed by "|" now
                // points at the new lookup object's system name. The separator stops an ID from
                // matching a longer ID that begins with it. Reused fields whose source never
                // becomes a new lookup keep relatedLookup unset.
                foreach (var reusedField in _reusedLookupFields.Where(r => r.Key.StartsWith(field["DataSourceFieldID"].ToString() + "|")))
                {
                    reusedField.Value.relatedLookup = AppDataSourceDetail.systemName;
                }
            }
        }

        /// <summary>
        /// Each non-empty line becomes a default row holding one Title value. With IncludeOther, an
        /// extra row tagged System with the text "Other" is added last.
        /// </summary>
        private void AddLookupFieldValues(string LookupData, bool IncludeOther)
        {
            string[] LookupList = LookupData.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            AppDataSourceDetail.defaultValues = new List<List<Generation.XmlValue>>();
            foreach (string li in LookupList)
            {
                List<Generation.XmlValue> DefaultValueRow = new List<Generation.XmlValue>();
                DefaultValueRow.Add(new Generation.XmlValue { name = "Title", text = li });
                AppDataSourceDetail.defaultValues.Add(DefaultValueRow);
            }

            if (IncludeOther)
            {
                List<Generation.XmlValue> DefaultValueRow = new List<Generation.XmlValue>();
                DefaultValueRow.Add(new Generation.XmlValue { name = "System", text = "Other" });
                AppDataSourceDetail.defaultValues.Add(DefaultValueRow);
            }
        }

        /// <summary>
        /// Lookup objects always get the same five columns in this order. Their names go only
        /// through ConvertFriendlyNameToSystemName, not through the property registry.
        /// </summary>
        private void BuildLookupObject(DataRow Field)
        {
            AppDataSource.properties = new List<Generation.XmlProperty>();
            AddIDColumn(Field["Name"].ToString());
            AddTitleColumn("True");
            AddDescriptionColumn("True");
            AddIsDeletedColumn("False");
            AddSortByColumn("True");
        }

        private void AddIDColumn(string Name)
        {
            DataSourceField = new Generation.XmlProperty();
            // "Status" becomes "StatusID", while "StatusID" is kept as it is.
            DataSourceField.friendlyName = (Name.EndsWith("ID")) ? Name : Name + "ID";
            DataSourceField.systemName = ConvertFriendlyNameToSystemName(DataSourceField.friendlyName);
            DataSourceField.k2Type = Generation.SmartObjectDataType.AutoGUID.ToString();
            DataSourceField.description = "Unique identifier for Lookup field";
            AppDataSource.properties.Add(DataSourceField);
        }

        private void AddTitleColumn(string IsListColumn)
        {
            DataSourceField = new Generation.XmlProperty();
            DataSourceField.friendlyName = "Title";
            DataSourceField.systemName = ConvertFriendlyNameToSystemName(DataSourceField.friendlyName);
            DataSourceField.k2Type = Generation.SmartObjectDataType.Text.ToString();
            DataSourceField.isRequired = "True";
            // An empty argument leaves isListColumn unset instead of writing an empty value; the
            // sibling column helpers do the same.
            if (IsListColumn.Length > 0)
                DataSourceField.isListColumn = IsListColumn;
            DataSourceField.description = "Title of Lookup item";
            AppDataSource.properties.Add(DataSourceField);
        }

        private void AddDescriptionColumn(string IsListColumn)
        {
            DataSourceField = new Generation.XmlProperty();
            DataSourceField.friendlyName = "Description";
            DataSourceField.systemName = ConvertFriendlyNameToSystemName(DataSourceField.friendlyName);
            DataSourceField.k2Type = Generation.SmartObjectDataType.Memo.ToString();
            if (IsListColumn.Length > 0)
                DataSourceField.isListColumn = IsListColumn;
            DataSourceField.description = "Desciption of Lookup item";
            AppDataSource.properties.Add(DataSourceField);
        }

        private void AddIsDeletedColumn(string IsListColumn)
        {
            DataSourceField = new Generation.XmlProperty();
            DataSourceField.friendlyName = "IsDeleted";
            DataSourceField.systemName = ConvertFriendlyNameToSystemName(DataSourceField.friendlyName);
            DataSourceField.k2Type = Generation.SmartObjectDataType.YesNo.ToString();
            if (IsListColumn.Length > 0)
                DataSourceField.isListColumn = IsListColumn;
            DataSourceField.description = "Logical delete flag";
            AppDataSource.properties.Add(DataSourceField);
        }

        private void AddSortByColumn(string IsListColumn)
        {
            DataSourceField = new Generation.XmlProperty();
            DataSourceField.friendlyName = "SortBy";
            DataSourceField.systemName = ConvertFriendlyNameToSystemName(DataSourceField.friendlyName);
            DataSourceField.k2Type = Generation.SmartObjectDataType.Number.ToString();
            DataSourceField.isRequired = "True";
            if (IsListColumn.Length > 0)
                DataSourceField.isListColumn = IsListColumn;
            DataSourceField.description = "Display sort order";
            AppDataSource.properties.Add(DataSourceField);
        }
        
        /// <summary>
        /// A workflow is attached only when approval steps exist. Its type comes from the
        /// WorkflowName of the first approval row.
        /// </summary>
        private void CreateWorkflowDetail()
        {
            if (dsApplicationDetails.Tables[Constants.WorkflowApproval].Rows.Count > 0)
            {
                WorkflowSettings = new Generation.XmlWorkflow();
                WorkflowSettings.workflowType = GetWorkflowTypeName(dsApplicationDetails.Tables[Constants.WorkflowApproval].Rows[0]["WorkflowName"].ToString());
                WorkflowSettings.friendlyName = WorkflowFriendlyName;
                WorkflowSettings.systemName = WorkflowSystemName;
                WorkflowSettings.steps = new List<Generation.XmlWorkflowStep>();

                CreateWorkflowSteps();

                // Assigned only after all steps are built, so an exception while building steps
                // leaves MainApp.workflow unset.
                MainApp.workflow = WorkflowSettings;
            }
        }

        /// <summary>
        /// Unknown names give an empty workflowType instead of an error.
        /// </summary>
        private string GetWorkflowTypeName(string WorkflowName)
        {
            switch (WorkflowName)
            {
                case "One Step Approval":
                    return Generation.WorkflowType.OneStep.ToString();
                case "Two Step Approval":
                    return Generation.WorkflowType.TwoStep.ToString();
                case "One Step Approval with Rework":
                    return Generation.WorkflowType.OneStepRework.ToString();
                case "Two Step Approval with Rework":
                    return Generation.WorkflowType.TwoStepRework.ToString();
                default:
                    return "";
            }
        }
        
        /// <summary>
        /// Steps follow ApprovalIndex order. A DesignTime step must have at least one participant
        /// row matched by WorkflowApprovalID. Only the first such row is read, and its
        /// semicolon-separated unique names and display names are paired by position.
        /// </summary>
        private void CreateWorkflowSteps()
        {
            foreach (DataRow drStep in dsApplicationDetails.Tables[Constants.WorkflowApproval].AsEnumerable().OrderBy(stp => stp["ApprovalIndex"]))
            {
                WorkflowStep = new Generation.XmlWorkflowStep();
                WorkflowStep.friendlyName = drStep["StepName"].ToString().Trim();
                WorkflowStep.systemName = ConvertFriendlyNameToSystemName(WorkflowStep.friendlyName);
                WorkflowStep.type = (drStep["ParticipantSelection"].ToString() == "DesignTime") ? Generation.WorkflowStepType.DesignTime.ToString() : Generation.WorkflowStepType.Runtime.ToString();

                if (WorkflowStep.type == Generation.WorkflowStepType.DesignTime.ToString())
                {
                    WorkflowStep.defaultValues = new List<List<Generation.XmlValue>>();
                    var Approver = dsApplicationDetails.Tables[Constants.ApprovalParticipan].AsEnumerable().Where(d => d["WorkflowApprovalID"].ToString() == drStep["WorkflowApprovalID"].ToString());

                    if (Approver.Count() == 0)
                    {
                        throw (new Exception("No Approvers configured for Workflow Step " + drStep["StepName"].ToString()));
                    }
                    else
                    {
                        string[] ApproverName = Approver.First()["ParticipantUniqueName"].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                        string[] ApproverDisplayName = Approver.First()["ParticipantDisplayName"].ToString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                        for (int i = 0; i < ApproverName.Count(); i++)
                        {
                            if (string.IsNullOrEmpty(ApproverName[i]))
                            {
                                throw (new Exception("The configured Approver does not have a Unique Name configured. Unable to copmplete Workflow Configuration."));
                            }
                            else
                            {
                                List<Generation.XmlValue> ApprovalParticipant = new List<Generation.XmlValue>();
                                ApprovalParticipant.Add(new Generation.XmlValue { name = "UniqueName", text = ApproverName[i] });
                                ApprovalParticipant.Add(new Generation.XmlValue { name = "DisplayName", text = ((i < ApproverDisplayName.Length) ? ApproverDisplayName[i] : (ApproverName[i].Substring(ApproverName[i].IndexOf(':') + 1))) });
                                WorkflowStep.defaultValues.Add(ApprovalParticipant);
                            }
                        }
                    }
                }
                WorkflowSettings.steps.Add(WorkflowStep);
            }
        }

        #region Data Conversion Methods
        /// <summary>
        /// The display name is set to the same text as the property name.
        /// </summary>
        private Property CreateProperty(string Name, SoType soType)
        {
            Property property = new Property(Name) { MetaData = { DisplayName = Name }, SoType = soType };
            return property;
        }

        /// <summary>
        /// The content is stored as a Base64 string. A null array makes Convert.ToBase64String
        /// throw ArgumentNullException.
        /// </summary>
        public FileProperty ToFilePropertyValue(string propName, string filename, byte[] content)
        {
            FileProperty filePropValue = new FileProperty(propName, new MetaData(), filename, Convert.ToBase64String(content));
            return filePropValue;
        }

        #endregion //Data Converion Methods

        /// <summary>
        /// Maps a field's data type ID and option ID to a property type. Both are upper-cased
        /// first, so lowercase GUID text such as Guid.ToString output still matches. Each pair of
        /// type IDs shares one mapping, the option ID picks the variant, and any unlisted option
        /// takes the else branch. Unknown type IDs throw.
        /// </summary>
        private Generation.SmartObjectDataType SwitchK2Type(string TypeID, string TypeOptionID)
        {
            TypeOptionID = TypeOptionID.ToUpper();

            switch (TypeID.ToUpper())
            {
                case "BA58A921-20DE-468C-8584-07362E8E5F69":
                case "ADD7A326-2A1D-49C4-9A89-66BB8BB04DFE":
                    if ((TypeOptionID == "597C3D90-AD91-49E1-89AA-0EE55FF02166") || (TypeOptionID == "B49E5B98-824A-4018-B2CF-EE645B24B7FC"))
                    {
                        return Generation.SmartObjectDataType.Text;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Memo;
                    }
                case "166F9AB9-5732-4015-924E-3B618C4D8465":
                case "BF9C4615-6417-4A3D-A878-CF07F99949B1":
                    if ((TypeOptionID == "007C1243-E038-4AED-9236-AB288880770B") || (TypeOptionID == "0285165D-E33C-40D3-9CAF-6C4E0C856005"))
                    {
                        return Generation.SmartObjectDataType.Decimal;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Number;
                    }
                case "9E4D90F4-FB4E-4F0D-A5DB-40F6E9B7EA80":
                case "6C969E13-6AD8-4DFD-B269-7D3276A12DA8":
                    if (TypeOptionID == "47B29704-E89F-48AC-804C-6AE8CDEF2F77" || TypeOptionID == "1DD4103B-38EB-4E35-AF88-A635E359C127")
                    {
                        return Generation.SmartObjectDataType.DateTime;
                    }
                    else if (TypeOptionID == "E0D0FEFB-B2F7-4FBE-B042-14CC34445FCB" || TypeOptionID == "4B421DE6-E79D-4492-A8C9-32B8C1BB2A6F")
                    {
                        return Generation.SmartObjectDataType.Date;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Time;
                    }
                case "6F4267AB-2D20-4069-82DD-0459B94860C6":
                case "945A14FD-2EA7-4FB8-945F-0508B627DC4B":
                    return Generation.SmartObjectDataType.YesNo;
                case "0B907580-DE8A-40B0-9931-A8336F0D0789":
                case "8FA36096-19F0-453B-BDF6-797318B74FA4":
                    if (TypeOptionID == "7E615447-AAFE-4A2F-A7F1-3FAA77F35988" || TypeOptionID == "C6C47E67-E502-4CCC-A2F2-AEB707522F05")
                    {
                        return Generation.SmartObjectDataType.File;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Image;
                    }
                case "E26D4EDB-33E7-47FA-A5BF-544CBA37C6FB":
                case "04415942-3E5C-4111-9786-DB1B96E03228":
                    return Generation.SmartObjectDataType.Guid;                
                case "D4F87B5A-15FF-4E3E-804C-D767D44E2AD6":
                case "4668FEDA-BAC5-4D18-B993-7D17AB8378D3":
                    return Generation.SmartObjectDataType.Guid;
                default:
                    throw (new Exception("Invalid Data Type"));
            }
        }

        /// <summary>
        /// Survey version of the same mapping, with one ID per type. Only the sub-type ID is
        /// upper-cased besides the type, and unknown type IDs throw.
        /// </summary>
        private Generation.SmartObjectDataType SwitchK2TypeForSurvey(string TypeID, string SubTypeID)
        {
            SubTypeID = SubTypeID.ToUpper();

            switch (TypeID.ToUpper())
            {
                case "B69A64CB-A3D3-42C3-98BE-9F91906C8A6A":
                    if (SubTypeID == "1B9A8227-2899-4D88-979C-CDE329852C60")
                    {
                        return Generation.SmartObjectDataType.Memo;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Text;
                    }
                case "D7E7B3A3-97D6-42A1-B421-5EB6796CEB2E":
                    if(SubTypeID == "28FFECAC-C612-45FC-8620-F6F8AD681FC9")
                    {
                        return Generation.SmartObjectDataType.DateTime;
                    }
                    else if(SubTypeID == "60BB45CE-DC0E-42B3-A272-974840FE257B")
                    {
                        return Generation.SmartObjectDataType.Date;
                    }
                    return Generation.SmartObjectDataType.Time;                                   
                case "59E33E39-A6EF-4148-899E-DE2860546778":
                    if(SubTypeID == "3CC7AB85-6CC5-40E9-904D-5538C8829495")
                    {
                        return Generation.SmartObjectDataType.Decimal;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Number;
                    }
                case "C63F9E73-BEA7-4058-A249-087DAAAFA4A9":
                    return Generation.SmartObjectDataType.Memo;
                case "0F9AE47D-EF01-4470-BF7C-CCC3902BA975":
                    return Generation.SmartObjectDataType.Number;
                case "78FAF2C2-874E-4364-9E9A-43691722E6AE":
                    return Generation.SmartObjectDataType.Memo;
                case "132CFF4F-6C6B-4E6C-80C0-FE7EC7DE46CC":
                    return Generation.SmartObjectDataType.Memo;
                case "90A58E79-E209-49DC-B0F7-76AB4A3A28EF":
                    return Generation.SmartObjectDataType.Memo;
                case "FA54DF87-BC38-44BF-B624-E98F07765157":
                    return Generation.SmartObjectDataType.Memo;
                case "6CCB451F-1394-44CC-B1FA-646D9CD3AA33":
                    if (SubTypeID == "DBC0269F-4065-462E-8CD3-2AEEE634CD84")
                    {
                        return Generation.SmartObjectDataType.File;
                    }
                    else
                    {
                        return Generation.SmartObjectDataType.Image;
                    }
                default:
                    throw (new Exception("Invalid Data Type"));
            }
        }

        /// <summary>
        /// Chooses the control for lookup-type questions. Where the option ID is not listed, the
        /// last branch of that case is used. Unknown type IDs throw, so every lookup question's
        /// type must appear here.
        /// </summary>
        private Generation.SurveyControlType SwitchSubTypeForSurvey(string TypeID, string TypeOptionID)
        {
            TypeOptionID = TypeOptionID.ToUpper();

            switch (TypeID.ToUpper())
            {
                case "0F9AE47D-EF01-4470-BF7C-CCC3902BA975":
                    return Generation.SurveyControlType.RatingStar;
                case "78FAF2C2-874E-4364-9E9A-43691722E6AE":
                    if (TypeOptionID == "8607FBFE-1273-4EED-B057-90A033A186CD")
                    {
                        return Generation.SurveyControlType.SingleHorizontal;
                    }
                    else if (TypeOptionID == "7FB1247A-8255-41CB-881F-93F4CECFD452")
                    {
                        return Generation.SurveyControlType.SingleVertical;
                    }
                    else
                    {
                        return Generation.SurveyControlType.SingleDropDown;
                    }
                case "132CFF4F-6C6B-4E6C-80C0-FE7EC7DE46CC":
                    if (TypeOptionID == "0398AE94-DEC1-4D1F-87E1-5CEA75B8AC19")
                    {
                        return Generation.SurveyControlType.SingleHorizontal;
                    }
                    else if (TypeOptionID == "CA53C4E5-0A10-4FEB-BF8D-FAF8A9315F77")
                    {
                        return Generation.SurveyControlType.SingleVertical;
                    }
                    else
                    {
                        return Generation.SurveyControlType.SingleDropDown;
                    }
                case "90A58E79-E209-49DC-B0F7-76AB4A3A28EF":
                    if (TypeOptionID == "23C58B16-47FB-4FF7-BA66-3C51AF8499D7")
                    {
                        return Generation.SurveyControlType.AllHorizontal;
                    }
                    else
                    {
                        return Generation.SurveyControlType.AllVertical;
                    }
                case "FA54DF87-BC38-44BF-B624-E98F07765157":
                    if (TypeOptionID == "99B99EC3-F298-4096-8632-2344EB4C1F95")
                    {
                        return Generation.SurveyControlType.SingleHorizontal;
                    }
                    else if (TypeOptionID == "FFF57D22-C571-44A9-9DA5-91EF82FE3816")
                    {
                        return Generation.SurveyControlType.SingleVertical;
                    }
                    else
                    {
                        return Generation.SurveyControlType.SingleDropDown;
                    }
                case "C63F9E73-BEA7-4058-A249-087DAAAFA4A9":
                    if (TypeOptionID == "3FE9EC8B-7697-45EF-B88E-CBDA2FCD48A1")
                    {
                        return Generation.SurveyControlType.SingleHorizontal;
                    }
                    else if (TypeOptionID == "0BAA102E-4AF6-41D7-BF03-1C7BBE49C974")
                    {
                        return Generation.SurveyControlType.SingleVertical;
                    }
                    else
                    {
                        return Generation.SurveyControlType.SingleDropDown;
                    }
                default:
                    throw (new Exception("Invalid Data Type for Survey Sub Type"));
            }
        }

        /// <summary>
        /// "Order Date (Local)" becomes "OrderDate_Local_": the parentheses map to underscores and
        /// the spaces are removed. Characters are looked up in Name while the copy is edited, which
        /// works because both have the same length.
        /// </summary>
        private string ConvertFriendlyNameToSystemName(string Name)
        {
            char[] _cleanName = Name.ToCharArray();

            for (int i = 0; i < _cleanName.Length; i++)
            {
                if (replacements.TryGetValue(Name[i], out char newChar))
                {
                    _cleanName[i] = newChar;
                }
            }

            Name = new string(_cleanName);
            Name = Name.Replace(" ", string.Empty);
            return Name;
        }

        /// <summary>
        /// Returns an empty string for a type ID that matches none of the three in Constants.
        /// </summary>
        private string GetAppTypeName()
        {
            string AppType = string.Empty;

            if (ApplicationTypeID == Constants.MasterDetailAppTypeID)
            {
                AppType = Generation.AppType.DataApproval.ToString();
            }
            else if(ApplicationTypeID == Constants.SurveyAppTypeID)
            {
                AppType = Generation.AppType.Survey.ToString();
            }            
            else if (ApplicationTypeID == Constants.DataListAppTypeID)
            {
                AppType = Generation.AppType.List.ToString();
            }
            return AppType;
        }

        /// <summary>
        /// StringWriter reports UTF-16, so the XML declaration in the result says utf-16 whatever
        /// encoding the caller later uses.
        /// </summary>
        public string ToXML(Generation.XmlAppObject App)
        {
            StringWriter sw = new StringWriter();
            XmlSerializer xmlSer = new XmlSerializer(App.GetType());

            xmlSer.Serialize(sw, App);

            return sw.ToString();
        }

        /// <summary>
        /// Reads the "HostServerDB" entry from the application configuration. If the entry is
        /// missing, the indexer returns null and reading ConnectionString throws.
        /// </summary>
        public static string BuildConnectionString()
        {
            return ConfigurationManager.ConnectionStrings["HostServerDB"].ConnectionString;
        }


        #endregion
    }
}
