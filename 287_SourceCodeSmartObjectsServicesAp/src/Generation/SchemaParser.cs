/*
 * Checks a deserialized app definition against the rules for its app type and then turns it into
 * an intermediate app model. DeserializeString turns XML text into an XmlAppObject, returning null
 * on failure. ParseXmlSchema then runs ValidateSchema, which reports the first broken rule by
 * throwing, and only then asks the AppCreator for an IntermediateApp. ParseDetails copies the
 * detail values onto that app and builds its workflow, after which the app parses its own
 * type-specific details. The only shared state is the AppCreator, whose DebugOutput receives
 * timings and a reserialized copy of the schema.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
    internal class SchemaParser
    {
        /// <summary>
        /// Supplies the DebugOutput used for timing and schema output, and the factory that creates
        /// the IntermediateApp.
        /// </summary>
        private AppCreator _appCreator;

        public SchemaParser(AppCreator appCreator)
        {
            _appCreator = appCreator;
        }

        public void ValidateSchema(XmlAppObject xmlApp)
        {
            // Name/text pairs from the app details, keyed by name, so the checks below can look
            // values up directly.
            Dictionary<string, string> details = new Dictionary<string, string>();

            foreach (var detail in xmlApp.detail.details)
            {
                // Add throws on a repeated detail name, so each detail name may appear only once.
                details.Add(detail.name, detail.text);
            }
            // This line runs before the required-key checks. A missing prefix or system name
            // therefore surfaces here as a plain KeyNotFoundException from the indexer, not as the
            // clearer message from SchemaValueCheck.
            _appCreator.DebugOutput.appSystemName = details["systemNameSpacePrefix"] + "." + details["appSystemName"];
            _appCreator.DebugOutput.ReserializeSchemaObject(xmlApp);
            //Validate for global elements
            SchemaValueCheck("App Details", xmlApp.detail.details);
            string[] reqKeys = { "appName", "appSystemName", "systemNameSpacePrefix", "appAbbreviation", "appType" };
            foreach (string reqKey in reqKeys)
            {
                SchemaValueCheck(details, reqKey);
            }
            if (xmlApp.workflow != null)
            {
                SchemaValueCheck(details, "appOwnerFQN");
            }
            // Enum.Parse is case-sensitive by default and throws ArgumentException for text that
            // names no AppType member. aTypeName is the parsed member's name, used only in error
            // messages.
            AppType aType = (AppType)Enum.Parse(typeof(AppType), details["appType"]);
            string aTypeName = Enum.GetName(typeof(AppType), aType);

            switch (aType)
            {
                //Validate Data-specific stuff
                case AppType.Data:
                    {
                        string[] dataSpecificKeys = { "isDraftEnabled", "isDeletePhysical" };
                        foreach (string key in dataSpecificKeys)
                        {
                            SchemaValueCheck(details, key);
                            // The result is discarded. The call only makes text other than "true"
                            // or "false" (in any casing) fail with a FormatException.
                            Convert.ToBoolean(details[key]);
                        }
                        // A null or empty SmartObject collection fails here, before the loop would
                        // dereference it.
                        SchemaValueCheck("SmartObjects", xmlApp.smartObjects);
                        int primaryCount = 0;
                        foreach (XmlSmartObject xmlSmo in xmlApp.smartObjects)
                        {
                            SchemaValueCheck("SmartObject Properties", xmlSmo.properties);
                            SchemaValueCheck("dataSource", xmlSmo.detail.dataSource);
                            // Enum.Parse is called only to reject unknown enum names. The same
                            // pattern repeats for each bare Enum.Parse call below.
                            Enum.Parse(typeof(SmartObjectDataSource), xmlSmo.detail.dataSource);
                            SchemaValueCheck("appComponentType", xmlSmo.detail.appComponentType);
                            Enum.Parse(typeof(AppComponentType), xmlSmo.detail.appComponentType);
                            SchemaValueCheck("friendlyName", xmlSmo.detail.friendlyName);
                            SchemaValueCheck("systemName", xmlSmo.detail.systemName);
                            SchemaValueCheck("idColumn", xmlSmo.detail.idColumn);

                            AppComponentType sCompType = (AppComponentType)Enum.Parse(typeof(AppComponentType), xmlSmo.detail.appComponentType);
                            {
                                if (sCompType == AppComponentType.AppPrimary)
                                {
                                    // This test only asks that isPrimaryColumn be present on some
                                    // property. Its text is not parsed here.
                                    if (!xmlSmo.properties.Any(prop => prop.isPrimaryColumn != null))
                                    { throw new Exception(string.Format("Expected at least one property with 'isPrimaryColumn=\"true\"' on AppPrimary SmartObject '{0}'", xmlSmo.detail.systemName)); }
                                    // AppPrimary objects are counted so that, after the loop,
                                    // exactly one can be required.
                                    primaryCount++;
                                }
                                else if (sCompType == AppComponentType.AppSecondary)
                                {
                                    // rowsRequired is turned into text before the check, so it
                                    // passes whenever that text is non-empty.
                                    SchemaValueCheck("rowsRequired", xmlSmo.detail.rowsRequired.ToString());
                                    SchemaValueCheck("parentObject", xmlSmo.detail.parentObject);
                                    // parentObject must equal the systemName of some SmartObject
                                    // in the same app.
                                    if (!xmlApp.smartObjects.Any(smo => smo.detail.systemName == xmlSmo.detail.parentObject))
                                    {
                                        throw new Exception(string.Format("AppSecondary SmartObject '{0}' references missing parentObject '{1}'.", xmlSmo.detail.systemName, xmlSmo.detail.parentObject));
                                    }
                                }
                                else if (sCompType == AppComponentType.AppLookup)
                                {
                                    // Because || short-circuits, FirstOrDefault on the second line
                                    // only runs once an IsDeleted property is known to exist, so
                                    // it never yields null there. That property's k2Type must
                                    // parse to YesNo.
                                    if (!xmlSmo.properties.Any(prop => prop.systemName == "IsDeleted")
                                        || (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), xmlSmo.properties.FirstOrDefault(prop => prop.systemName == "IsDeleted").k2Type) != SmartObjectDataType.YesNo)
                                    { throw new Exception(string.Format("Expected at least one 'IsDeleted' YesNo property on AppLookup SmartObject '{0}'", xmlSmo.detail.systemName)); }
                                }
                                // Parsed the same way as the check above, so any casing of
                                // "false" applies this rule.
                                if (!Convert.ToBoolean(details["isDeletePhysical"]))
                                {
                                    // This applies to every SmartObject, whatever its component
                                    // type, and adds to the AppLookup rule above.
                                    if (!xmlSmo.properties.Any(prop => prop.systemName == "IsDeleted"))
                                    {
                                        throw new Exception("Expected 'IsDeleted' property on SmartObject '" + xmlSmo.detail.systemName + "' if isDeletePhysical is false.");
                                    }
                                }
                                // Each property needs a friendly name, a system name and a k2Type
                                // that names a SmartObjectDataType member.
                                foreach (XmlProperty xmlProp in xmlSmo.properties)
                                {
                                    SchemaValueCheck("friendlyName", xmlProp.friendlyName);
                                    SchemaValueCheck("systemName", xmlProp.systemName);
                                    SchemaValueCheck("k2Type", xmlProp.k2Type);
                                    Enum.Parse(typeof(SmartObjectDataType), xmlProp.k2Type);
                                }
                            }
                        }
                        // Together with the next line this requires exactly one AppPrimary. For
                        // example, two AppPrimary objects give primaryCount 2 and throw the
                        // duplicate error.
                        if (primaryCount < 1) { throw new Exception("At least one SmartObject of App Component Type 'AppPrimary' is required."); }
                        if (primaryCount > 1) { throw new Exception("Found duplicate SmartObject of App Component Type 'AppPrimary'."); }
                        // Data apps must carry a workflow, while List apps may leave it out.
                        if (xmlApp.workflow == null) { throw new Exception("Expected workflow detail for App Type of " + aTypeName + "."); }
                        ValidateSchemaWorkflow(xmlApp.workflow);
                        break;
                    }
                //Validate List-specific stuff
                case AppType.List:
                    {
                        string[] listSpecificKeys = { "isDraftEnabled", "isDeletePhysical", "accessRights" };
                        foreach (string key in listSpecificKeys)
                        {
                            SchemaValueCheck(details, key);
                        }
                        if (xmlApp.workflow != null)
                        {
                            // These keys are checked only when a workflow exists.
                            // showPendingRecords is read without a presence check, so a missing
                            // key throws KeyNotFoundException from the indexer.
                            SchemaValueCheck(details, "startWorkflowOn");
                            Enum.Parse(typeof(StartWorkflowOn), details["startWorkflowOn"]);
                            Enum.Parse(typeof(PendingRecords), details["showPendingRecords"]);
                        }
                        Convert.ToBoolean(details["isDraftEnabled"]);
                        // List apps require isDeletePhysical to be true. A value of false is
                        // rejected even though it is well-formed.
                        if (!Convert.ToBoolean(details["isDeletePhysical"])) { throw new Exception(string.Format("Apps of type '{0}' only support physical delete.", aTypeName)); }
                        // Guid.Parse throws FormatException if accessRights is not a GUID. A
                        // well-formed GUID must also match one of AccessRight.Levels.
                        if (!(AccessRight.Levels.Any(r => r.Guid == Guid.Parse(details["accessRights"]))))
                        {
                            throw new Exception("Specified default Access Rights option not found.");
                        }
                        SchemaValueCheck("SmartObjects", xmlApp.smartObjects);
                        int primaryCount = 0;
                        foreach (XmlSmartObject xmlSmo in xmlApp.smartObjects)
                        {
                            SchemaValueCheck("SmartObject Properties", xmlSmo.properties);
                            SchemaValueCheck("dataSource", xmlSmo.detail.dataSource);
                            Enum.Parse(typeof(SmartObjectDataSource), xmlSmo.detail.dataSource);
                            SchemaValueCheck("appComponentType", xmlSmo.detail.appComponentType);
                            Enum.Parse(typeof(AppComponentType), xmlSmo.detail.appComponentType);
                            SchemaValueCheck("friendlyName", xmlSmo.detail.friendlyName);
                            SchemaValueCheck("systemName", xmlSmo.detail.systemName);
                            SchemaValueCheck("idColumn", xmlSmo.detail.idColumn);

                            AppComponentType sCompType = (AppComponentType)Enum.Parse(typeof(AppComponentType), xmlSmo.detail.appComponentType);
                            {
                                if (sCompType == AppComponentType.AppPrimary)
                                {
                                    if (xmlApp.workflow != null)
                                    {
                                        // With a workflow, the AppPrimary object must have both
                                        // PendingApproval and ApprovalStatus properties.
                                        string[] WfSpecificProperties = { "PendingApproval", "ApprovalStatus" };
                                        foreach (string appSpecificProperty in WfSpecificProperties)
                                        {
                                            if (!xmlSmo.properties.Any(p => p.systemName == appSpecificProperty))
                                            { throw new Exception(string.Format("Expected '{0}' property on {1} {2} SmartObject when a workflow is specified.", appSpecificProperty, details["appType"], xmlSmo.detail.appComponentType)); }
                                        }
                                    }
                                    // The number of properties whose isListColumn converts to true
                                    // must lie between one and four. Five list columns fail the
                                    // next check, and none fail this one.
                                    if (xmlSmo.properties.Where(p => Convert.ToBoolean(p.isListColumn)).Count() < 1)
                                    { throw new Exception(string.Format("Expected at least one SmartObject properties with 'isListColumn=True' on {0} {1} SmartObject", details["appType"], xmlSmo.detail.appComponentType)); }
                                    if (xmlSmo.properties.Where(p => Convert.ToBoolean(p.isListColumn)).Count() > 4)
                                    { throw new Exception(string.Format("Expected a maximum of four SmartObject properties with 'isListColumn=True' on {0} {1} SmartObject", details["appType"], xmlSmo.detail.appComponentType)); }
                                    primaryCount++;
                                }
                                else if (sCompType == AppComponentType.AppSecondary)
                                {
                                    SchemaValueCheck("rowsRequired", xmlSmo.detail.rowsRequired.ToString());
                                    SchemaValueCheck("parentObject", xmlSmo.detail.parentObject);
                                    if (!xmlApp.smartObjects.Any(smo => smo.detail.systemName == xmlSmo.detail.parentObject))
                                    {
                                        throw new Exception(string.Format("AppSecondary SmartObject '{0}' references missing parentObject '{1}'.", xmlSmo.detail.systemName, xmlSmo.detail.parentObject));
                                    }
                                }
                                else if (sCompType == AppComponentType.AppLookup)
                                {
                                    if (!xmlSmo.properties.Any(prop => prop.systemName == "IsDeleted")
                                        || ((SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), xmlSmo.properties.FirstOrDefault(prop => prop.systemName == "IsDeleted").k2Type) != SmartObjectDataType.YesNo))
                                    { throw new Exception(string.Format("Expected at least one 'IsDeleted' YesNo property on AppLookup SmartObject '{0}'", xmlSmo.detail.systemName)); }
                                }
                            // Property fields are checked for every SmartObject, whatever its
                            // component type.
                            foreach (XmlProperty xmlProp in xmlSmo.properties)
                            {
                                SchemaValueCheck("friendlyName", xmlProp.friendlyName);
                                SchemaValueCheck("systemName", xmlProp.systemName);
                                SchemaValueCheck("k2Type", xmlProp.k2Type);
                                Enum.Parse(typeof(SmartObjectDataType), xmlProp.k2Type);
                            }
                            }
                        }
                        if (primaryCount < 1) { throw new Exception("At least one SmartObject of App Component Type 'AppPrimary' is required."); }
                        if (primaryCount > 1) { throw new Exception("Found duplicate SmartObject of App Component Type 'AppPrimary'."); }
                        // The workflow is optional here, so it is validated only when present.
                        if (xmlApp.workflow != null) { ValidateSchemaWorkflow(xmlApp.workflow); }
                        break;
                    }
                //Validate Survey-specific stuff
                case AppType.Survey:
                    {
                        string[] surveySpecificKeys = { "questionsPerPage", "totalQuestions", "appOwnerFQN" };
                        foreach (string key in surveySpecificKeys)
                        { SchemaValueCheck(details, key); }

                        // Int32.Parse throws FormatException on non-numeric text, and on overflow
                        // it throws OverflowException.
                        int qPerPage = Int32.Parse(details["questionsPerPage"]);
                        int qTotal = Int32.Parse(details["totalQuestions"]);
                        if (qPerPage <= 0) { throw new Exception("Number of questions-per-page out of range."); }
                        if (qTotal < 1) { throw new Exception("Expected count of total questions to be at least one."); }
                        if (xmlApp.questions == null) { throw new Exception("Expected a question collection for App Type of " + aTypeName + "."); }
                        SchemaValueCheck("Questions", xmlApp.questions);
                        // The totalQuestions detail must equal the actual number of questions. For
                        // example, a value of 5 with four questions throws.
                        if (xmlApp.questions.Count != qTotal) { throw new Exception(string.Format("Count of questions ({0}) does not equal TotalQuestions ({1}).", xmlApp.questions.Count, qTotal)); }

                        foreach (XmlQuestion question in xmlApp.questions)
                        {
                            SchemaValueCheck("index", question.index);
                            // The index must be an integer, but the duplicate and coverage checks
                            // below compare it as text.
                            Int32.Parse(question.index);
                            SchemaValueCheck("title", question.title);
                            SchemaValueCheck("k2Type", question.k2Type);
                            SmartObjectDataType qDataType = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), question.k2Type);
                            // Every question is compared with every other one, skipping itself
                            // through Equals. Any two with the same index text throw.
                            foreach (XmlQuestion xqComp in xmlApp.questions)
                            {
                                if (!xqComp.Equals(question))
                                {
                                    if (xqComp.index == question.index) { throw new Exception(string.Format("Duplicate index \"{0}\" found for Question \"{1}\"", question.index, question.title)); }
                                }
                            }

                            // Sub types outside the five selection types and RatingStar are parsed
                            // but get no further checks.
                            if (question.subType != null)
                            {
                                //Validate question sub types
                                SurveyControlType cType = (SurveyControlType)Enum.Parse(typeof(SurveyControlType), question.subType);
                                switch (cType)
                                {
                                    case SurveyControlType.AllHorizontal:
                                    case SurveyControlType.AllVertical:
                                    case SurveyControlType.SingleHorizontal:
                                    case SurveyControlType.SingleVertical:
                                    case SurveyControlType.SingleDropDown:
                                        //Also validate option list for cType of Single or Multiple SelectionBox 
                                        SchemaValueCheck("Question option list", question.options); //Verify that it exists and has at least one value.
                                        // Selection-style sub types require at least one option
                                        // and the Memo data type.
                                        if (qDataType != SmartObjectDataType.Memo) { throw new Exception(string.Format("Found data type of \"{0}\" for specified sub type \"{1}\".  Expected Memo.", question.k2Type, question.subType)); }
                                        break;
                                    case SurveyControlType.RatingStar:
                                        //Also validate details list for cType of RatingStar
                                        SchemaValueCheck("Question control subtype", question.details); //Verify that it exists and has at least one value.
                                        break;
                                }
                            }
                            // bool.Parse is used only to reject isRequired text other than "true"
                            // or "false".
                            if (question.isRequired != null)
                            { bool testParse = bool.Parse(question.isRequired); }
                            // When otherRequired is true, the options must include one whose name
                            // is "System" and whose text is "Other".
                            if (question.otherRequired != null && bool.Parse(question.otherRequired))
                            {
                                if (!question.options.Any(val => val.name == "System" && val.text == "Other"))
                                { throw new Exception(string.Format("Expected Question \"{0}\" with OtherRequired to have System named Option value of \"Other\"", question.title)); }
                            }
                        }
                        // Combined with the count check and the duplicate check, this makes the
                        // indexes exactly "1" through the question count. For example, three
                        // questions indexed "1", "2" and "4" fail at i = 3, and "01" does not
                        // match "1" because the comparison is on text.
                        for (int i = 1; i <= xmlApp.questions.Count; i++)
                        {
                            if (!xmlApp.questions.Any(q => q.index == i.ToString())) { throw new Exception(string.Format("Missing question index of \"{0}\"", i)); }
                        }

                        break;
                    }
            }
        }

        /// <summary>
        /// Checks the workflow type, its names and its steps. Runtime steps must have no default
        /// values, while DesignTime steps must have at least one set of them.
        /// </summary>
        protected void ValidateSchemaWorkflow(XmlWorkflow workflow)
        {
            SchemaValueCheck("workflowType", workflow.workflowType);
            Enum.Parse(typeof(WorkflowType), workflow.workflowType);
            SchemaValueCheck("friendlyName", workflow.friendlyName);
            SchemaValueCheck("systemName", workflow.systemName);
            SchemaValueCheck("Workflow Steps", workflow.steps);
            foreach (XmlWorkflowStep step in workflow.steps)
            {
                SchemaValueCheck("friendlyName", step.friendlyName);
                SchemaValueCheck("systemName", step.systemName);
                SchemaValueCheck("type", step.type);
                // Any step type other than Runtime or DesignTime that still parses falls through
                // the switch without extra checks.
                WorkflowStepType sType = (WorkflowStepType)Enum.Parse(typeof(WorkflowStepType), step.type);
                switch (sType)
                {
                    case WorkflowStepType.Runtime:
                        if (step.defaultValues != null && step.defaultValues.Count > 0)
                        { throw new Exception("Found workflow step of type 'Runtime' with default values present.  Expected none."); }
                        break;
                    case WorkflowStepType.DesignTime:
                        SchemaValueCheck("Design Time Workflow Step Default Values", step.defaultValues);
                        // Each default value is a list of name/text pairs. A repeated name throws
                        // in Add, and UniqueName and DisplayName must both be present and
                        // non-empty.
                        foreach (List<XmlValue> defValue in step.defaultValues)
                        {
                            SchemaValueCheck("Design Time Workflow Step Default Value", defValue);
                            Dictionary<string, string> defValues = new Dictionary<string, string>();
                            foreach (XmlValue defVal in defValue)
                            {
                                defValues.Add(defVal.name, defVal.text);
                            }
                            string[] reqKeys = { "UniqueName", "DisplayName" };
                            foreach (string reqKey in reqKeys)
                            {
                                SchemaValueCheck(defValues, reqKey);
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Tells a missing key apart from an empty value. The catch only wraps the indexer's
        /// KeyNotFoundException with a message naming the key, so the empty-value Exception passes
        /// through unchanged.
        /// </summary>
        protected void SchemaValueCheck(Dictionary<string, string> collection, string key)
        {
            try
            {
                if (String.IsNullOrEmpty(collection[key])) { throw new Exception(string.Format("Required value of key '{0}' empty or missing.", key)); }//Key exists, but no (or empty) value
            }
            catch (KeyNotFoundException)
            {
                throw new KeyNotFoundException(string.Format("Required key '{0}' not found in schema.", key));//Key missing
            }
        }

        protected void SchemaValueCheck(string name, string value)
        {
            if (String.IsNullOrEmpty(value)) { throw new Exception("Value '" + name + "' empty or missing."); }
        }

        /// <summary>
        /// Collections of reference types such as lists of SmartObjects, properties or steps are
        /// accepted through IEnumerable covariance. Count() enumerates the whole collection.
        /// </summary>
        protected void SchemaValueCheck(string name, IEnumerable<object> collection)
        {
            if (collection == null || collection.Count() == 0) { throw new Exception("Collection '" + name + "' empty or missing."); }
        }

        /// <summary>
        /// Validation comes first, so the steps after it can index details and parse enums without
        /// failing on missing values.
        /// </summary>
        public IntermediateApp ParseXmlSchema(XmlAppObject xmlApp)
        {
            System.Diagnostics.Stopwatch sw = _appCreator.DebugOutput.NewStopwatch();
            ValidateSchema(xmlApp);
            _appCreator.DebugOutput.WriteStopwatch("Schema Validation", "SchemaParser", sw);
            sw = _appCreator.DebugOutput.NewStopwatch();
            // GetAppType can read the appType detail here, since ValidateSchema has already
            // required it.
            IntermediateApp iApp = _appCreator.CreateIntermediateApp(SchemaParser.GetAppType(xmlApp));
            // ParseDetails reads iApp.xmlApp, so this assignment must come before it.
            iApp.xmlApp = xmlApp;
            ParseDetails(iApp);
            iApp.ParseAppSpecificDetails(xmlApp);
            _appCreator.DebugOutput.WriteStopwatch("Schema Parsing", "SchemaParser", sw);
            return iApp;
        }

        /// <summary>
        /// Returns a name-to-text map of all details. Repeated names throw in Add. It also sets the
        /// matching IntermediateApp members from known detail names and ignores any other names.
        /// </summary>
        protected internal static Dictionary<string, string> ParseDetails(IntermediateApp iApp)
        {
            Dictionary<string, string> details = new Dictionary<string, string>();

            foreach (var detail in iApp.xmlApp.detail.details)
            {
                details.Add(detail.name, detail.text);
            }

            foreach (var detail in iApp.xmlApp.detail.details)
            {
                switch (detail.name)
                {
                    case "appType":
                        iApp.AppType = (AppType)Enum.Parse(typeof(AppType), detail.text);
                        break;
                    case "appSystemName":
                        // An existing SystemName is kept, and the detail only fills it when it is
                        // still null.
                        iApp.SystemName = iApp.SystemName ?? detail.text;
                        break;
                    case "appName":
                        iApp.DisplayName = detail.text;
                        break;
                    case "appDescription":
                        iApp.Description = detail.text;
                        break;
                    case "systemNameSpacePrefix":
                        iApp.NameSpace = detail.text;
                        break;
                    case "appAbbreviation":
                        iApp.Abbreviation = detail.text;
                        break;
                    case "isDraftEnabled":
                        // Convert.ToBoolean throws FormatException on text other than "true" or
                        // "false". This holds for the other boolean details too.
                        iApp.IsDraftEnabled = Convert.ToBoolean(detail.text);
                        break;
                    case "isDeletePhysical":
                        iApp.IsDeletePhysical = Convert.ToBoolean(detail.text);
                        break;
                    case "Comment":
                        iApp.IsCommentEnabled = Convert.ToBoolean(detail.text);
                        break;
                    case "Attachments":
                        iApp.IsAttachmentEnabled = Convert.ToBoolean(detail.text);
                        break;
                    case "appOwnerFQN":
                        iApp.AppOwnerFQN = detail.text;
                        break;
                }
            }

            string AppTypeDisplayName = RuleHelper.ConvertToFriendlyName(Enum.GetName(typeof(AppType), iApp.AppType));
            // Category is a backslash path with a fixed prefix, followed by the type display name
            // and the app display name.
            iApp.Category = @"Apps\K2\" + iApp.AppTypeDisplayName + @"\" + iApp.DisplayName;

            // The workflow is built after the loop because its names depend on SystemName,
            // DisplayName and Category set above. For example, SystemName "Demo.Leave" and
            // workflow systemName "Approval" give "Demo.Leave.Workflow.Approval".
            if (iApp.xmlApp.workflow != null)
            {
                iApp.Workflow = SchemaParser.ConvertXmlToIntermediateWF(iApp.xmlApp.workflow);
                iApp.Workflow.SystemName = iApp.SystemName + ".Workflow." + iApp.Workflow.ObjectName;
                iApp.Workflow.SetProcessName(iApp.DisplayName, iApp.Workflow.SystemName);
                iApp.Workflow.DesignerCategory = iApp.Category + @"\Workflows\" + iApp.DisplayName;
            }

            return details;
        }

        /// <summary>
        /// Copies the workflow's names and type, along with each step, into an IntermediateWorkflow
        /// in the original step order.
        /// </summary>
        protected static IntermediateWorkflow ConvertXmlToIntermediateWF(XmlWorkflow wf)
        {
            IntermediateWorkflow iWf = new IntermediateWorkflow();
            iWf.workflowType = wf.workflowType;
            iWf.FriendlyName = wf.friendlyName;
            iWf.ObjectName = wf.systemName;
            foreach (XmlWorkflowStep step in wf.steps)
            {
                IntermediateWorkflowStep iStep = new IntermediateWorkflowStep();
                iStep.FriendlyName = step.friendlyName;
                iStep.SystemName = step.systemName;
                // Only the exact text "Runtime" maps to Runtime, and any other step type becomes
                // DesignTime.
                iStep.Type = (step.type == "Runtime") ? WorkflowStepType.Runtime : WorkflowStepType.DesignTime;
                if (step.defaultValues != null)
                {
                    // The same list instance is shared with the XML step, not copied.
                    iStep.DefaultValues = step.defaultValues;
                }
                else
                {
                    // A null list is replaced with an empty one, so consumers can iterate
                    // DefaultValues without a null check.
                    iStep.DefaultValues = new List<List<XmlValue>>();
                }
                iWf.Steps.Add(iStep);
            }
            return iWf;
        }

        public static AppType GetAppType(XmlAppObject xmlApp)
        {
            // With no appType detail, FirstOrDefault returns null and reading .text throws
            // NullReferenceException. Unknown type names throw from Enum.Parse.
            return (AppType)Enum.Parse(typeof(AppType), xmlApp.detail.details.FirstOrDefault(v => v.name == "appType").text);
        }

        /// <summary>
        /// Any failure, including malformed XML or a null string, is swallowed and returns null, so
        /// callers must check for null before parsing.
        /// </summary>
        public static XmlAppObject DeserializeString(string xml)
        {
            try
            {
                System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(XmlAppObject));
                StringReader rdr = new StringReader(xml);
                return (XmlAppObject)xmlSerializer.Deserialize(rdr);
            }
            catch
            { return null; }
        }
    }
}
