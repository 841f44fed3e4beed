/*
 * Holds read-only values shared across the app wizard: identifiers for application and form types,
 * stored procedure names, numeric table positions, text and date formats, host widths, form title
 * and detail templates, and compiled regular expressions. Everything is static and set during type
 * initialization, and the private constructor keeps the class from being instantiated.
 * GetAppSettingText is the only method: it fills a form type's title and detail templates from
 * AppSettings with an application name and a friendly object name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    public sealed class Constants
    {
        /// <summary>
        /// Parsed during type initialization; a malformed string would throw there and surface as a
        /// TypeInitializationException on first use of any member of Constants.
        /// </summary>
        public static readonly Guid RegisteredAppTypeID = Guid.Parse("a3ad962c-9f44-43a7-95e2-0837a04c8876");
        public static readonly Guid MasterDetailAppTypeID = Guid.Parse("76aa36f5-d83c-4c17-97e6-c01131016706");
        public static readonly Guid SurveyAppTypeID = Guid.Parse("b8dcb246-a0cc-492d-91f6-4aa47143c4b9");
        public static readonly Guid DataListAppTypeID = Guid.Parse("27294546-f97c-4900-9db7-18d0707449f7");


        public static readonly string AppConfigSP = "[AppWizard].[SelectApplicationConfiguration]";
        public static readonly string SurveyPreviewSP = "[AppWizard].[GenerateSurveyPreview]";

        /// <summary>
        /// Consecutive zero-based positions from 0 to 7, one for each table kind named. They are
        /// readonly fields rather than const, so their values are read at run time.
        /// </summary>
        public static readonly int AppHeaderTable = 0;
        public static readonly int DataSourceTable = 1;
        public static readonly int DataSourceFieldTable = 2;
        public static readonly int WorkflowApproval = 3;
        public static readonly int ApprovalParticipan = 4;
        public static readonly int MasterDetailOption = 5;
        public static readonly int SurveyOption = 6;
        public static readonly int DataListOption = 7;

        #region Survey Constants
        public static readonly string StarRatingTypeID = "0f9ae47d-ef01-4470-bf7c-ccc3902ba975";
        #endregion

        public static readonly string SystemNameSpace = "com.K2.App";
        public static readonly string PhysicalDeleteOption = "Physical";

        public static readonly int CommandTimeout = 30;
        public static readonly string AssemblyNamespace = "SourceCode.SmartObjects.Services.AppWizard";
        /// <summary>
        /// Each separator is quoted, so ':' prints as a plain colon instead of the current
        /// culture's time separator. HH gives a 24-hour clock and there are no seconds, so 2:05 in
        /// the afternoon prints as 14:05.
        /// </summary>
        public static readonly string SQLDateFormat = "yyyy'-'MM'-'dd' 'HH':'mm";
        public static readonly string NoAnswerFillText = "- No Response -";
        public static readonly Guid smartFormsRuntimeSSLTypeId = new Guid("EC07ABC1-259D-40CE-9485-04EEB3E5DCF0");
        public static readonly Guid workspaceUrlTypeId = new Guid("4CF1378B-533D-488F-B9F2-D72EA578EEA9");
        public static readonly string AppVersion = "1.0.0.E";
        public static readonly string LookupTabName = "Lookup Settings";
        public static readonly string AdministratorsTabName = "Administrators and Settings";

        public static readonly string FrameworkDeployConfigLandingExpression = "Non-Hperlink Landing Full URL";
        public static readonly string FrameworkDeployConfigManagementExpression = "Non-Hperlink K2Management Full URL";
        public static readonly string FrameworkDeployConfigAdminExpression = "Non-Hperlink Administration Full URL";

        public static readonly Guid FormTypeIdLanding = new Guid("87558fb8-490c-4033-ba39-a0180766dc2f");
        public static readonly Guid FormTypeIdSubmit = new Guid("e2a31139-a815-4e40-b5cf-2b7a428bffda");
        public static readonly Guid FormTypeIdReport = new Guid("a86dd131-a212-441f-8a92-b5a2a547ce2f");

        public static readonly string ConnectionStrings_HostServer = "HostServer";
        /// <summary>
        /// Composite format with two placeholders; string.Format throws a FormatException if it is
        /// given fewer than two arguments.
        /// </summary>
        public static readonly string AppHostSettingsName = "App Host {0} {1} Width";
        /// <summary>
        /// Item1 is "0" in all four entries. Widths are strings so that a pixel count such as 1000
        /// and a percentage such as 100% fit in the same field.
        /// </summary>
        private static Dictionary<string, Tuple<string, string>> _AppHosts = new Dictionary<string, Tuple<string, string>>() //key is friendly settings name, item2 is width
        {
            { "Standalone", Tuple.Create("0", "1000")},
            { "Workspace", Tuple.Create("0", "100%") },
            { "SharePoint", Tuple.Create("0", "1000") },
            { "Workdesk", Tuple.Create("0", "100%") },
        };
        /// <summary>
        /// Wraps the private dictionary so callers can read entries but cannot add, remove or
        /// replace them.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, Tuple<string, string>> AppHosts = new ReadOnlyDictionary<string, Tuple<string, string>>(_AppHosts);

        /// <summary>
        /// Item1 is a title template and Item2 a detail template. In the titles, "{0}" takes the
        /// application name and "{1}" the friendly object name, while the first three titles come
        /// from resources.
        /// </summary>
        private static Dictionary<Generation.FormType, Tuple<string, string>> _AppSettings = new Dictionary<Generation.FormType, Tuple<string, string>>()
        {
            {Generation.FormType.ReadOnlyComment,   Tuple.Create(Generation.Base.Resources.Messages.Form_ReadOnlyComment_Title, Generation.Base.Resources.Messages.Form_ReadOnlyComment_Detail)},
            {Generation.FormType.ReadOnlyAttachment, Tuple.Create(Generation.Base.Resources.Messages.Form_ReadOnlyAttachment_Title, Generation.Base.Resources.Messages.Form_ReadOnlyAttachment_Detail)},
            {Generation.FormType.Administration, Tuple.Create(Generation.Base.Resources.Messages.Form_Administration_Title, Generation.Base.Resources.Messages.Form_Administration_Detail)},
            {Generation.FormType.Registration, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_Registration_Detail)}, 
            {Generation.FormType.Report, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_Report_Detail)},
            {Generation.FormType.Landing, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_Landing_Detail)},
            {Generation.FormType.Submit, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_Submit_Detail)},
            {Generation.FormType.Delete, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_Delete_Detail)},
            {Generation.FormType.ReviewApproval, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_ReviewApproval_Detail)},
            {Generation.FormType.ReviewQuery, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_ReviewQuery_Detail)},
            {Generation.FormType.AppOverview, Tuple.Create("{0}", Generation.Base.Resources.Messages.Form_AppOverview_Detail)},
            {Generation.FormType.Redirect, Tuple.Create("{0}", Generation.Survey.Resources.Messages.Form_Redirect_Detail)},
            {Generation.FormType.ReadOnly, Tuple.Create("{1}", Generation.Base.Resources.Messages.Form_ReadOnly_Detail)},
            {Generation.FormType.Update, Tuple.Create("{1}", Generation.Base.Resources.Messages.Form_Update_Detail)},
            {Generation.FormType.Lookup, Tuple.Create("{1}", Generation.Base.Resources.Messages.Form_Lookup_Detail)}
        };
        public static readonly ReadOnlyDictionary<Generation.FormType, Tuple<string, string>> AppSettings = new ReadOnlyDictionary<Generation.FormType, Tuple<string, string>>(_AppSettings);
        /// <summary>
        /// Looks the type up in AppSettings, so a FormType with no entry throws
        /// KeyNotFoundException. Both arguments feed both templates: Update with "Leave" and
        /// "Request" gives the title "Request" because its title template is "{1}", while Landing
        /// gives "Leave".
        /// </summary>
        public static System.Tuple<string, string> GetAppSettingText(Generation.FormType type, string appName, string friendlyObjectName)
        {
            return new Tuple<string, string>(string.Format(AppSettings[type].Item1, appName, friendlyObjectName), string.Format(AppSettings[type].Item2, appName, friendlyObjectName));
        }

        /// <summary>
        /// Four parts in order: the refusal sentence, two RuleHelper.lineBreak entries, then the
        /// redirect sentence.
        /// </summary>
        public static readonly string[] MessageAmIAdministrator = new string[] {
            "You are not part of the Administrators group for this application and cannot access functions on this form."
            , Generation.RuleHelper.lineBreak
            , Generation.RuleHelper.lineBreak
            , "You will be redirected to the application Landing Form." };

        public static readonly string SmOPublishAction = "publish";
        public static readonly string SmOPublishAppName = "SmartObjects";
        public static readonly string SmOPublishDomain = "SmartObjects";
        public static readonly string SmOPublishActionType = "SystemAction";

        /// <summary>
        /// Held as a string rather than a Guid, unlike the type identifiers above, so callers that
        /// need a Guid must parse it.
        /// </summary>
        public static readonly string PDFSmartObjectGUID = "9b44fced-4d51-4b7a-962a-2c95c415d5a0";
        public static readonly string PDFSmartObjectURLProperty = "URL";

        /// <summary>
        /// Matches each run of characters other than ASCII letters, digits and underscore;
        /// replacing matches with an empty string turns "Leave Request-2" into "LeaveRequest2".
        /// </summary>
        public static readonly Regex RegexNonAlphaNumericUnderscore = new Regex(@"[^0-9a-zA-Z_]+", RegexOptions.Compiled);
        /// <summary>
        /// Keeps spaces instead of underscores, so the same replacement turns "Leave Request-2"
        /// into "Leave Request2" and "a_b" into "ab".
        /// </summary>
        public static readonly Regex RegexNonAlphaNumericSpace = new Regex(@"[^0-9a-zA-Z ]+", RegexOptions.Compiled);
        /// <summary>
        /// Matches runs of whitespace, so replacing matches with one space turns "a \t b" into "a
        /// b". Compiled Regex instances can be shared across threads.
        /// </summary>
        public static readonly Regex RegexWhiteSpace = new Regex(@"\s+", RegexOptions.Compiled);

        /// <summary>
        /// Together with sealed, leaves the static members as the only way to use the class.
        /// </summary>
        private Constants()
        {
        }
    }
}
