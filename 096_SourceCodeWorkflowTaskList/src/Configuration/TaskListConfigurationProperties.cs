/*
 * Holds the settings of a task list view and converts them to and from XML through one shared
 * XmlSerializer, so a stored XML string round-trips through Deserialize and Serialize. Static
 * helpers map setting text to the ColumnSetup and DateFormatSetup enums and build column
 * definitions, either one by name or as a whole preset list. A deserialized instance can lack
 * styles, criteria or columns, so callers run FillMissingValues before relying on them; the
 * Criteria and SecurityLabel getters also fill themselves on first read. Four path getters swap
 * specific stored values for replacement paths, and because the serializer reads through those
 * getters, saved XML carries the replaced values.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using SourceCode.Workflow.TaskList.Tables.Columns;
using SourceCode.Workflow.TaskList.Configuration.Styles;
using System.Text.RegularExpressions;
using System.Configuration;
using SourceCode.Workflow.Management;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using SourceCode.Workflow.Client;

namespace SourceCode.Workflow.TaskList.Configuration {
	[System.Serializable]
	public class TaskListConfigurationProperties : IDisposable {
		/// <summary>
		/// These initial values stay in effect for any setting whose element is missing from
		/// deserialized XML, because the serializer only assigns the elements it finds.
		/// </summary>
		String mConnectionString = "";

		String mK2Server = "localhost";
		int mK2ServerPort = 5252;
		string mK2HostServerName = "localhost";
		InstallationTypes mInstalledProduct = InstallationTypes.k2belbera;
		int mK2HostServerPort = 5555;
		string mWebServiceServerURL = "http://localhost";
		String mImageFolderRelativePath = "/_layouts/K2/Tasklist/Images/";
		String mCSSFileRelativePath = "/_layouts/K2/Tasklist/Styles/";
		String mJavascriptFolderRelativePath = "/_layouts/K2/Tasklist/JS/";
		String mASPFolderRelativePath = "/_layouts/K2/Tasklist/";
		ColumnSetup mColumnLayout = ColumnSetup.Normal;
		String mDateFormattingString = "";
		int mItemsPerPage = 18;
		bool mEnablePaging = true;
		string mRefreshInterval = "900000";
		bool _canSaveFilters = true;

		/// <summary>
		/// XmlSerializer creates instances through this parameterless constructor, so deserialized
		/// objects also get filePathExpression set before ImageFolderRelativePath reads it.
		/// </summary>
		public TaskListConfigurationProperties() {
			filePathExpression = new Regex("", RegexOptions.Compiled);
		}

		/// <summary>
		/// Runs only when Dispose was not called, since Dispose suppresses finalization; it reaches
		/// the same cleanup path.
		/// </summary>
		~TaskListConfigurationProperties() {
			Dispose(false);
		}

		/// <summary>
		/// Matches the setting text exactly and case-sensitively; null, empty or unknown text such
		/// as "small" falls through to Normal.
		/// </summary>
		public static ColumnSetup CalculateColumnSetup(String pColumnSetup) {
			switch (pColumnSetup) {
				case "Small":
					return ColumnSetup.Small;
				case "Normal":
					return ColumnSetup.Normal;
				case "Detail":
					return ColumnSetup.Detail;
				case "Custom":
					return ColumnSetup.Custom;
				default:
					return ColumnSetup.Normal;
			}
		}

		/// <summary>
		/// Same pattern as CalculateColumnSetup: unknown or null text gives Normal, and no input
		/// yields the Default member, because the text "Default" also lands on Normal.
		/// </summary>
		public static DateFormatSetup CalculateDateFormatSetup(String pDateFormatSetup) {
			switch (pDateFormatSetup) {
				case "Normal":
					return DateFormatSetup.Normal;
				case "Long":
					return DateFormatSetup.Long;
				case "Short":
					return DateFormatSetup.Short;
				case "DateOnly":
					return DateFormatSetup.DateOnly;
				case "TimeOnly":
					return DateFormatSetup.TimeOnly;
				case "Custom":
					return DateFormatSetup.Custom;
				default:
					return DateFormatSetup.Normal;
			}
		}

		/// <summary>
		/// Each XmlArrayItem names a column class so the serializer can write and read the derived
		/// column types inside one list; a column whose type is not listed here cannot be
		/// serialized.
		/// </summary>
		[XmlArrayItem(typeof(ColumnInformation)), XmlArrayItem(typeof(TrafficLightColumn)), XmlArrayItem(typeof(PriorityColumn)), XmlArrayItem(typeof(ContactColumn)), XmlArrayItem(typeof(SelectionColumn))]
		public List<ColumnInformation> Columns {
			get {
				return mColumns;
			}
			set {
				mColumns = value;
			}
		}
		/// <summary>
		/// Null after construction and after deserializing XML without a Columns element;
		/// FillMissingValues fills it with the Normal preset.
		/// </summary>
		private List<ColumnInformation> mColumns;

		/// <summary>
		/// Excluded from XML, so it is always null after deserialization; the first read creates a
		/// criteria object with Platform "ASP" and NoData set, the same values FillMissingValues
		/// applies.
		/// </summary>
		[XmlIgnore]
		public SourceCode.Workflow.Client.WorklistCriteria Criteria {
			get {
				if (mCriteria == null) {
					mCriteria = new SourceCode.Workflow.Client.WorklistCriteria();
					mCriteria.Platform = "ASP";
					mCriteria.NoData = true;
				}
				return mCriteria;
			}
			set {
				mCriteria = value;
			}
		}
		private SourceCode.Workflow.Client.WorklistCriteria mCriteria;

		/// <summary>
		/// Builds a new column definition for one known name, with its header text read from the
		/// resources at call time; the checkbox and overdue columns get empty headers and their own
		/// column classes, and the three priority names yield PriorityColumn. Any other name,
		/// including a different casing, returns null, so callers must check the result.
		/// </summary>
		public static ColumnInformation CreateColumn(String ColumnName) {
			switch (ColumnName) {
				case "Checkbox":
					return new SelectionColumn("Checkbox", "");
				case "ActivityInstance.Overdue":
					return new TrafficLightColumn("ActivityInstance.Overdue", "");
				case "EventInstance.Priority":
					return new PriorityColumn("EventInstance.Priority", Resources.GetAvailableResources().GetString("colEventPriority"), true, "EventPriority");
				case "ActivityInstance.Priority":
					return new PriorityColumn("ActivityInstance.Priority", Resources.GetAvailableResources().GetString("colActivityInstancePriority"), true, "ActivityPriority");
				case "ProcessInstance.Priority":
					return new PriorityColumn("ProcessInstance.Priority", Resources.GetAvailableResources().GetString("colPriority"), true, "ProcessPriority");
				case "ProcessInstance.Folio":
					return new ColumnInformation("ProcessInstance.Folio", Resources.GetAvailableResources().GetString("colFolio"), true, "ProcessFolio");
				case "Data":
					return new ColumnInformation("Data", Resources.GetAvailableResources().GetString("colData"), true, "");
				case "SerialNumber":
					return new ColumnInformation("SerialNumber", Resources.GetAvailableResources().GetString("colSerialNumber"), true, "");
				case "EventInstance.Name":
					return new ColumnInformation("EventInstance.Name", Resources.GetAvailableResources().GetString("colEventName"), true, "EventName");
				case "EventInstance.Description":
					return new ColumnInformation("EventInstance.Description", Resources.GetAvailableResources().GetString("colEventDescription"), true, "EventDescription");
				case "EventInstance.StartDate":
					return new ColumnInformation("EventInstance.StartDate", Resources.GetAvailableResources().GetString("colEventStartDate"), true, "EventStartDate");
				case "EventInstance.ExpectedDuration":
					return new ColumnInformation("EventInstance.ExpectedDuration", Resources.GetAvailableResources().GetString("colEventExpectedDuration"), true, "EventExpectedDuration");
				case "EventInstance.MetaData":
					return new ColumnInformation("EventInstance.MetaData", Resources.GetAvailableResources().GetString("colEventMetaData"), true, "EventMetaData");
				case "ProcessInstance.Folder":
					return new ColumnInformation("ProcessInstance.Folder", Resources.GetAvailableResources().GetString("colProcessFolder"), true, "ProcessFolder");
				case "ProcessInstance.Name":
					return new ColumnInformation("ProcessInstance.Name", Resources.GetAvailableResources().GetString("colProcessName"), true, "ProcessName");
				case "ProcessInstance.FullName":
					return new ColumnInformation("ProcessInstance.FullName", Resources.GetAvailableResources().GetString("colProcessFullName"), true, "ProcessFullName");
				case "ProcessInstance.Description":
					return new ColumnInformation("ProcessInstance.Description", Resources.GetAvailableResources().GetString("colProcessDescription"), true, "ProcessDescription");
				case "ProcessInstance.StartDate":
					return new ColumnInformation("ProcessInstance.StartDate", Resources.GetAvailableResources().GetString("colProcessStartDate"), true, "ProcessStartDate");
				case "ProcessInstance.ExpectedDuration":
					return new ColumnInformation("ProcessInstance.ExpectedDuration", Resources.GetAvailableResources().GetString("colProcessExpectedDuration"), true, "ProcessExpectedDuration");
				// Built with the two-argument constructor, unlike the other named columns here,
				// which pass true and a fourth value.
				case "ProcessInstance.Guid":
					return new ColumnInformation("ProcessInstance.Guid", Resources.GetAvailableResources().GetString("colProcessGUID"));
				case "ProcessInstance.MetaData":
					return new ColumnInformation("ProcessInstance.MetaData", Resources.GetAvailableResources().GetString("colProcessMetaData"), true, "ProcessMetaData");
				case "ProcessInstance.Status":
					return new ColumnInformation("ProcessInstance.Status", Resources.GetAvailableResources().GetString("colProcessStatus"), true, "ProcessStatus");
				case "ActivityInstance.Name":
					return new ColumnInformation("ActivityInstance.Name", Resources.GetAvailableResources().GetString("colActivityName"), true, "ActivityName");
				case "ActivityInstance.DisplayName":
					return new ColumnInformation("ActivityInstance.DisplayName", Resources.GetAvailableResources().GetString("colActivityName"), true, "ActivityName");
				case "ActivityInstance.Description":
					return new ColumnInformation("ActivityInstance.Description", Resources.GetAvailableResources().GetString("colActivityDescription"), true, "ActivityDescription");
				case "ActivityInstance.StartDate":
					return new ColumnInformation("ActivityInstance.StartDate", Resources.GetAvailableResources().GetString("colActivityStartDate"), true, "ActivityStartDate");
				case "ActivityInstance.ExpectedDuration":
					return new ColumnInformation("ActivityInstance.ExpectedDuration", Resources.GetAvailableResources().GetString("colActivityExpectedDuration"), true, "ActivityExpectedDuration");
				case "ActivityInstance.MetaData":
					return new ColumnInformation("ActivityInstance.MetaData", Resources.GetAvailableResources().GetString("colActivityMetaData"), true, "ActivityMetaData");
				case "Status":
					return new ColumnInformation("Status", Resources.GetAvailableResources().GetString("colStatus"), true, "WorklistItemStatus");
                case "OriginalDestination":
                    return new ColumnInformation("OriginalDestination", Resources.GetAvailableResources().GetString("colOriginalDestination"), true, "WorklistItemOwner");
                default:
					return null;
			}
		}

		/// <summary>
		/// Returns a new list of new column objects on each call, so a caller may change it without
		/// affecting other callers. Sizes: Small 5, Normal 7, Detail 10, Custom 29; Custom holds
		/// every name CreateColumn accepts except ActivityInstance.Name. An enum value outside the
		/// four cases returns an empty list.
		/// </summary>
		public static List<ColumnInformation> RetrieveColumnSet(ColumnSetup pColumnSetup) {
			List<ColumnInformation> l = new List<ColumnInformation>();
			switch (pColumnSetup) {
				case ColumnSetup.Normal:
					l.Add(new SelectionColumn("Checkbox", ""));
					l.Add(new TrafficLightColumn("ActivityInstance.Overdue", ""));
					l.Add(new PriorityColumn("ProcessInstance.Priority", Resources.GetAvailableResources().GetString("colPriority"), true, "ProcessPriority"));
					l.Add(new ColumnInformation("ProcessInstance.Folio", Resources.GetAvailableResources().GetString("colFolio"), true, "ProcessFolio"));
					l.Add(new ColumnInformation("ProcessInstance.Name", Resources.GetAvailableResources().GetString("colProcessName"), true, "ProcessName"));
					l.Add(new ColumnInformation("ActivityInstance.DisplayName", Resources.GetAvailableResources().GetString("colActivityDisplayName"), true, "ActivityDisplayName"));
					l.Add(new ColumnInformation("Status", Resources.GetAvailableResources().GetString("colStatus"), true, "WorklistItemStatus"));
					break;
				case ColumnSetup.Small:
					l.Add(new SelectionColumn("Checkbox", ""));
					l.Add(new PriorityColumn("ProcessInstance.Priority", Resources.GetAvailableResources().GetString("colPriority"), true, "ProcessPriority"));
					l.Add(new ColumnInformation("ProcessInstance.Folio", Resources.GetAvailableResources().GetString("colFolio"), true, "ProcessFolio"));
					l.Add(new ColumnInformation("ActivityInstance.DisplayName", Resources.GetAvailableResources().GetString("colActivityDisplayName"), true, "ActivityDisplayName"));
					l.Add(new ColumnInformation("Status", Resources.GetAvailableResources().GetString("colStatus"), true, "WorklistItemStatus"));
					break;
				case ColumnSetup.Detail:
					l.Add(new SelectionColumn("Checkbox", ""));
					l.Add(new TrafficLightColumn("ActivityInstance.Overdue", ""));
					l.Add(new PriorityColumn("ProcessInstance.Priority", Resources.GetAvailableResources().GetString("colPriority"), true, "ProcessPriority"));
					l.Add(new ColumnInformation("ProcessInstance.Folio", Resources.GetAvailableResources().GetString("colFolio"), true, "ProcessFolio"));
					l.Add(new ColumnInformation("ProcessInstance.FullName", Resources.GetAvailableResources().GetString("colProcessFullName"), true, "ProcessFullName"));
					l.Add(new ColumnInformation("ActivityInstance.DisplayName", Resources.GetAvailableResources().GetString("colActivityDisplayName"), true, "ActivityDisplayName"));
					l.Add(new ColumnInformation("EventInstance.Name", Resources.GetAvailableResources().GetString("colEventName"), true, "EventName"));
					l.Add(new ColumnInformation("EventInstance.StartDate", Resources.GetAvailableResources().GetString("colEventStartDate"), true, "EventStartDate"));
					l.Add(new ColumnInformation("Status", Resources.GetAvailableResources().GetString("colStatus"), true, "WorklistItemStatus"));

					l.Add(new ColumnInformation("OriginalDestination", Resources.GetAvailableResources().GetString("colOriginalDestination"), true, "WorklistItemOwner"));
					break;
				case ColumnSetup.Custom:
					l.Add(new SelectionColumn("Checkbox", ""));
					l.Add(new TrafficLightColumn("ActivityInstance.Overdue", ""));
					l.Add(new PriorityColumn("EventInstance.Priority", Resources.GetAvailableResources().GetString("colEventPriority"), true, "EventPriority"));
					l.Add(new PriorityColumn("ActivityInstance.Priority", Resources.GetAvailableResources().GetString("colActivityInstancePriority"), true, "ActivityPriority"));
					l.Add(new PriorityColumn("ProcessInstance.Priority", Resources.GetAvailableResources().GetString("colPriority"), true, "ProcessPriority"));
					l.Add(new ColumnInformation("ProcessInstance.Folio", Resources.GetAvailableResources().GetString("colFolio"), true, "ProcessFolio"));
					l.Add(new ColumnInformation("Data", Resources.GetAvailableResources().GetString("colData"), true, ""));
					l.Add(new ColumnInformation("SerialNumber", Resources.GetAvailableResources().GetString("colSerialNumber"), true, ""));
					l.Add(new ColumnInformation("EventInstance.Name", Resources.GetAvailableResources().GetString("colEventName"), true, "EventName"));
					l.Add(new ColumnInformation("EventInstance.Description", Resources.GetAvailableResources().GetString("colEventDescription"), true, "EventDescription"));
					l.Add(new ColumnInformation("EventInstance.StartDate", Resources.GetAvailableResources().GetString("colEventStartDate"), true, "EventStartDate"));
					l.Add(new ColumnInformation("EventInstance.ExpectedDuration", Resources.GetAvailableResources().GetString("colEventExpectedDuration"), true, "EventExpectedDuration"));
					l.Add(new ColumnInformation("EventInstance.MetaData", Resources.GetAvailableResources().GetString("colEventMetaData"), true, "EventMetaData"));
					l.Add(new ColumnInformation("ProcessInstance.Folder", Resources.GetAvailableResources().GetString("colProcessFolder"), true, "ProcessFolder"));
					l.Add(new ColumnInformation("ProcessInstance.Name", Resources.GetAvailableResources().GetString("colProcessName"), true, "ProcessName"));
					l.Add(new ColumnInformation("ProcessInstance.FullName", Resources.GetAvailableResources().GetString("colProcessFullName"), true, "ProcessFullName"));
					l.Add(new ColumnInformation("ProcessInstance.Description", Resources.GetAvailableResources().GetString("colProcessDescription"), true, "ProcessDescription"));
					l.Add(new ColumnInformation("ProcessInstance.StartDate", Resources.GetAvailableResources().GetString("colProcessStartDate"), true, "ProcessStartDate"));
					l.Add(new ColumnInformation("ProcessInstance.ExpectedDuration", Resources.GetAvailableResources().GetString("colProcessExpectedDuration"), true, "ProcessExpectedDuration"));
					l.Add(new ColumnInformation("ProcessInstance.Guid", Resources.GetAvailableResources().GetString("colProcessGUID"), true, ""));
					l.Add(new ColumnInformation("ProcessInstance.MetaData", Resources.GetAvailableResources().GetString("colProcessMetaData"), true, "ProcessMetaData"));
					l.Add(new ColumnInformation("ProcessInstance.Status", Resources.GetAvailableResources().GetString("colProcessStatus"), true, "ProcessStatus"));
					l.Add(new ColumnInformation("ActivityInstance.DisplayName", Resources.GetAvailableResources().GetString("colActivityDisplayName"), true, "ActivityDisplayName"));
					l.Add(new ColumnInformation("ActivityInstance.Description", Resources.GetAvailableResources().GetString("colActivityDescription"), true, "ActivityDescription"));
					l.Add(new ColumnInformation("ActivityInstance.StartDate", Resources.GetAvailableResources().GetString("colActivityStartDate"), true, "ActivityStartDate"));
					l.Add(new ColumnInformation("ActivityInstance.ExpectedDuration", Resources.GetAvailableResources().GetString("colActivityExpectedDuration"), true, "ActivityExpectedDuration"));
					l.Add(new ColumnInformation("ActivityInstance.MetaData", Resources.GetAvailableResources().GetString("colActivityMetaData"), true, "ActivityMetaData"));
					l.Add(new ColumnInformation("Status", Resources.GetAvailableResources().GetString("colStatus"), true, "WorklistItemStatus"));

					l.Add(new ColumnInformation("OriginalDestination", Resources.GetAvailableResources().GetString("colOriginalDestination"), true, "WorklistItemOwner"));
					break;
			}
			return l;
		}

		/// <summary>
		/// Fills only members that are still null and leaves set ones untouched, so calls after the
		/// first change nothing. Run it after Deserialize, because XML without styles or columns
		/// leaves them null and Criteria is never read from XML.
		/// </summary>
		public void FillMissingValues() {
			if (mStyles == null) {
				mStyles = new StyleSet(StyleSet.StylePreset.SharePoint);
			}
			if (mCriteria == null) {
				mCriteria = new SourceCode.Workflow.Client.WorklistCriteria();
				mCriteria.Platform = "ASP";
				mCriteria.NoData = true;
			}
			if (mColumns == null) {
				mColumns = RetrieveColumnSet(ColumnSetup.Normal);
			}
		}

		public bool OpenInNewWindow {
			get {
				return mOpenInNewWindow;
			}
			set {
				mOpenInNewWindow = value;
			}
		}
		private bool mOpenInNewWindow = true;

		public bool CanSaveFilters {
			get { return _canSaveFilters; }
			set { _canSaveFilters = value; }
		}

		public bool UseTestData {
			get {
				return mUseTestData;
			}
			set {
				mUseTestData = value;
			}
		}
		bool mUseTestData;

		public String GroupBy {
			get {
				return mGroupBy;
			}
			set {
				mGroupBy = value;
			}
		}
		String mGroupBy;

		/// <summary>
		/// Linear search by exact name; returns -1 when there are no columns or no GroupBy. When
		/// GroupBy names no column the loop stops at Columns.Count: with columns Checkbox, Status
		/// and GroupBy "Folio" the result is 2, while GroupBy "Status" gives 1. Being read-only, it
		/// is left out of the XML.
		/// </summary>
		public int GroupByColumnPosition {
			get {
				int groupByColumn = -1;
				if (Columns != null && GroupBy != null && Columns.Count > 0) {
					int counter = 0;
					while (counter < Columns.Count && !Columns[counter].Name.Equals(GroupBy)) {
						counter++;
					}
					groupByColumn = counter;
				}
				return groupByColumn;
			}
		}

		public String ConnectionString {
			get {
				return mConnectionString;
			}
			set {
				mConnectionString = value;
			}
		}

		/// <summary>
		/// Keeps the first column whose name equals pColumn exactly; later duplicates are passed
		/// over because foundColumn is already set. mColumns must be non-null (FillMissingValues
		/// ensures this), and an unknown name throws rather than returning null, unlike
		/// CreateColumn.
		/// </summary>
		public ColumnInformation FindColumn(String pColumn) {
			ColumnInformation foundColumn = null;
			foreach (ColumnInformation c in mColumns) {
				if (foundColumn == null && c.Name.Equals(pColumn)) {
					foundColumn = c;
				}
			}
			if (foundColumn == null) {
				throw new System.Exception("A column with the name '" + pColumn + "' does not exist in the configuration.");
			}
			return foundColumn;
		}

		public int K2HostServerPort {
			get {
				return mK2HostServerPort;
			}
			set {
				mK2HostServerPort = value;
			}
		}

		public string K2HostServerName {
			get {
				return mK2HostServerName;
			}
			set {
				mK2HostServerName = value;
			}
		}

		public InstallationTypes InstalledProduct {
			get {
				return mInstalledProduct;
			}
			set {
				mInstalledProduct = value;
			}
		}

		/// <summary>
		/// Resolved lazily and cached: while the stored label is null or empty, a read either opens
		/// a client connection and takes the connection's user label (when Utils reports
		/// non-Windows authentication) or uses the fixed default. Any exception while connecting
		/// falls back to the default, and the finally block closes and disposes a connection that
		/// was created. Because this property is serialized, Serialize can trigger the lookup when
		/// no label is stored.
		/// </summary>
		public String SecurityLabel {
			get {
				if (string.IsNullOrEmpty(mSecurityLabel)) {
					SourceCode.Workflow.Client.Connection conn = null;
					string defaultLabel = "K2";
					try {
						if (!Utils.IsWindowsAuthentication()) {
							conn = new SourceCode.Workflow.Client.Connection();
							// Only the server name is passed here; K2ServerPort is not used for
							// this connection.
							conn.Open(this.K2Server);
							mSecurityLabel = conn.User.UserLabel;
						} else {
							mSecurityLabel = defaultLabel;
						}
					} catch {
						mSecurityLabel = defaultLabel;
					} finally {
						if (conn != null) {
							conn.Close();
							conn.Dispose();
						}
					}
				}
				return mSecurityLabel;
			}
			set {
				mSecurityLabel = value;
			}
		}
		private string mSecurityLabel;

		public string WebServiceServerURL {
			get {
				return mWebServiceServerURL;
			}
			set {
				mWebServiceServerURL = value;
			}
		}

		/// <summary>
		/// Needs a current HTTP request; outside one, HttpContext.Current is null and this read
		/// throws. Every pair of backslashes in the identity name becomes a single backslash.
		/// Read-only, so it is not written to XML.
		/// </summary>
		public String CurrentTasklistUser {
			get {
				return System.Web.HttpContext.Current.User.Identity.Name.Replace(@"\\", @"\");
			}
		}

		public String K2Server {
			get {
				return mK2Server;
			}
			set {
				mK2Server = value;
			}
		}

		public int K2ServerPort {
			get {
				return mK2ServerPort;
			}
			set {
				mK2ServerPort = value;
			}
		}

		public bool IsInSharePoint {
			get {
				return _isInSharepoint;
			}
			set {
				_isInSharepoint = value;
			}
		}
		private bool _isInSharepoint;

		public StyleSet Styles {
			get {
				return mStyles;
			}
			set {
				mStyles = value;
			}
		}
		StyleSet mStyles;

		public int MaximumItems {
			get {
				return mMaximumItems;
			}
			set {
				mMaximumItems = value;
			}
		}
		int mMaximumItems = 100;

		/// <summary>
		/// Only a stored value exactly equal to "/_layouts/1033/styles/" is replaced; any other
		/// value, including null, is returned as stored. The serializer reads this getter, so saved
		/// XML holds the replacement path, not the stored one.
		/// </summary>
		public String CSSFileRelativePath {
			get {
				String returnData = "";
				if (mCSSFileRelativePath == "/_layouts/1033/styles/") {
					returnData = "/_layouts/K2/Tasklist/styles/";
				} else {
					returnData = mCSSFileRelativePath;
				}
				return returnData;
			}
			set {
				mCSSFileRelativePath = value;
			}
		}

		/// <summary>
		/// Same substitution scheme as CSSFileRelativePath: one exact stored value is swapped,
		/// everything else passes through unchanged.
		/// </summary>
		public String JavascriptFolderRelativePath {
			get {
				String returnData = "";
				if (mJavascriptFolderRelativePath == "/_layouts/1033/") {
					returnData = "/_layouts/K2/Tasklist/JS/";
				} else {
					returnData = mJavascriptFolderRelativePath;
				}
				return returnData;
			}
			set {
				mJavascriptFolderRelativePath = value;
			}
		}

		/// <summary>
		/// Three outcomes: the exact stored value "/_layouts/Images/" maps to the default image
		/// path, a value accepted by filePathExpression passes through, and anything else falls
		/// back to the default image path. Unlike the other path getters this one calls the regex,
		/// which throws ArgumentNullException if the stored value is null.
		/// </summary>
		public String ImageFolderRelativePath {
			get {
				String returnData;
				if (mImageFolderRelativePath == "/_layouts/Images/") {
					returnData = "/_layouts/K2/Tasklist/Images/";
				} else if (filePathExpression.IsMatch(mImageFolderRelativePath)) {
					returnData = mImageFolderRelativePath;
				} else {
					returnData = "/_layouts/K2/Tasklist/Images/";
				}
				return returnData;
			}
			set {
				mImageFolderRelativePath = value;
			}
		}

		/// <summary>
		/// Same exact-match substitution as the other path getters, here for the single value
		/// "/_layouts/tasklist/".
		/// </summary>
		public String ASPFolderRelativePath {
			get {
				String returnData = "";
				if (mASPFolderRelativePath == "/_layouts/tasklist/") {
					returnData = "/_layouts/K2/Tasklist/";
				} else {
					returnData = mASPFolderRelativePath;
				}
				return returnData;
			}
			set {
				mASPFolderRelativePath = value;
			}
		}

		public DateFormatSetup DateFormat {
			get {
				return mDateFormat;
			}
			set {
				mDateFormat = value;
			}
		}

		public ColumnSetup ColumnLayout {
			get {
				return mColumnLayout;
			}
			set {
				mColumnLayout = value;
			}
		}

		public String DateFormattingString {
			get {
				return mDateFormattingString;
			}
			set {
				mDateFormattingString = value;
			}
		}

		public bool AllowLayoutConfig {
			get {
				return mAllowLayoutConfig;
			}
			set {
				mAllowLayoutConfig = value;
			}
		}

		public int ItemsPerPage {
			get {
				return mItemsPerPage;
			}
			set {
				mItemsPerPage = value;
			}
		}

		/// <summary>
		/// Kept as text; nothing in this class checks that it holds a number.
		/// </summary>
		public String RefreshInterval {
			get {
				return mRefreshInterval;
			}
			set {
				mRefreshInterval = value;
			}
		}

		public bool EnablePaging {
			get {
				return mEnablePaging;
			}
			set {
				mEnablePaging = value;
			}
		}

		/// <summary>
		/// Runs the cleanup, then stops the finalizer from repeating it; disposed is set only after
		/// the cleanup, so any later call finds it set and the helper does nothing.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
			disposed = true;
		}

		/// <summary>
		/// Releases the criteria and clears and drops the column list once; the disposing flag does
		/// not change what is released. Afterwards Columns reads null, so FindColumn and
		/// GroupByColumnPosition no longer see any columns.
		/// </summary>
		void Dispose(bool disposing) {
			if (!disposed) {
				if (Criteria != null) {
					Criteria = null;
				}
				if (mColumns != null) {
					mColumns.Clear();
					mColumns = null;
				}
			}
		}

		/// <summary>
		/// Preset names accepted by CalculateColumnSetup and expanded into column lists by
		/// RetrieveColumnSet.
		/// </summary>
		public enum ColumnSetup {
			Small,
			Normal,
			Detail,
			Custom
		}

		/// <summary>
		/// Normal is the zero value, so a DateFormat never assigned reads as Normal.
		/// </summary>
		public enum DateFormatSetup {
			Normal,
			Long,
			Short,
			DateOnly,
			TimeOnly,
			Custom,
			Default
		}

		DateFormatSetup mDateFormat;
		bool mAllowLayoutConfig;
		bool disposed;

		/// <summary>
		/// Assigned in the constructor and read only by ImageFolderRelativePath.
		/// </summary>
		Regex filePathExpression;

		/// <summary>
		/// Built on first access and then shared by every Deserialize and Serialize call, so the
		/// serializer for this type is constructed once rather than per call.
		/// </summary>
		static XmlSerializer CurrentSerializer
		{
			get
			{
				if (_currentSerializer == null)
				{
					_currentSerializer = new XmlSerializer(typeof(TaskListConfigurationProperties));
				}
				return _currentSerializer;
			}
		}

		private static XmlSerializer _currentSerializer = null;

		/// <summary>
		///   Will return a Configuration from the provided string.
		/// </summary>
		public static TaskListConfigurationProperties Deserialize(String pConfiguration)
		{
			// Trim removes whitespace before the XML declaration, which the XML reader would
			// otherwise reject; a null argument throws here. Malformed XML, or XML whose root does
			// not match this type, makes the serializer throw InvalidOperationException.
			TextReader strReader = new StringReader(pConfiguration.Trim());
			XmlSerializer ser = TaskListConfigurationProperties.CurrentSerializer;
			TaskListConfigurationProperties result = (TaskListConfigurationProperties)ser.Deserialize(strReader);

			// The result can still have null Styles or Columns and has no Criteria stored; call
			// FillMissingValues before use.
			return result;
		}

		/// <summary>
		///   Serialize the object into an xml string.
		/// </summary>
		public String Serialize()
		{
			// StringWriter makes the XML declaration name utf-16; Deserialize reads from a string,
			// so the declared encoding does not affect that round trip.
			StringWriter strWriter = new StringWriter();
			XmlSerializer ser = TaskListConfigurationProperties.CurrentSerializer;
			// Writing each property runs its getter, so the path substitutions apply and an empty
			// SecurityLabel may contact the server.
			ser.Serialize(strWriter, this);
			return strWriter.ToString();
		}
	}
}
