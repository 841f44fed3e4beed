/*
 * Builds the survey app's five intermediate SmartObjects: Header, Participant, Question,
 * QuestionOption and Response. Each has an auto-number key named after the object plus "ID". The
 * order matters because later objects reuse the IDColumn of earlier ones as Integer foreign-key
 * properties. Header must exist before Participant and Response, and Question before
 * QuestionOption and Response. SurveyApp.CreateSmartObjects runs this first, then looks up Header,
 * Question and QuestionOption by object name to add default rows. Each object gets the same
 * system-object description after it is created.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey
{
    /// <summary>
    /// Derives from Base.SmartObjectCreator, so the unqualified CreateIntermediateProperty and
    /// this.CreateIntermediateSmartObject calls below come from the base class.
    /// </summary>
    internal class SmartObjectCreator : Base.SmartObjectCreator
    {
        /// <summary>
        /// Holds the creator's app as a SurveyApp; it is assigned once in the constructor.
        /// </summary>
        protected SurveyApp _iApp;

        public SmartObjectCreator(AppCreator appCreator)
            : base(appCreator)
        {
            // The explicit cast throws InvalidCastException if appCreator.IApp is not a SurveyApp,
            // so this creator can only be built for survey apps.
            this._iApp = (SurveyApp)appCreator.IApp;
        }

        /// <summary>
        /// This will create any smart objects needed for your application.
        /// This is called from the AppCreator.DeployIntermediateApp function.
        /// </summary>
        /// <param name="iApp"></param>
        public void CreateAppSpecificSmartObjects(Base.IntermediateApp iApp, XmlAppObject xmlApp)
        {
            #region Header SmartObject
            // soName is reused for every object in this method, and each key property is soName +
            // "ID", so "Header" gives "HeaderID".
            string soName = "Header";
            // The list mixes CreateIntermediateProperty overloads: name and type only, name plus
            // description and type, or name and type with two trailing flags.
            List<IntermediateProperty> properties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(soName + "ID", "The key used to identify a specific record.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.AutoNumber),
                CreateIntermediateProperty("Title", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo, true, true),
                CreateIntermediateProperty("Description", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text),
                CreateIntermediateProperty("ActiveFrom", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime, true, false),
                CreateIntermediateProperty("CloseOn", "This is the date the survey will automatically be closed and not more submissions can be made.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("Extended", "If this value is true and Close on is past, people can still submit responses, but this is now a manual process to close this survey.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo),
                CreateIntermediateProperty("IsDeleted", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo),
                CreateIntermediateProperty("CreatedByDisplayName", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("CreatedByUniqueName", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("CreatedOn", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("ModifiedByDisplayName", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("ModifiedByUniqueName", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("ModifiedOn", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("CompletedOn", "Value is set from workflow when the author marks this survey as completed.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("State", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("Stage", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("ApplicationReference", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("ProcessInstanceID", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Number),
                CreateIntermediateProperty("IsSubmitted", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo)
            };
            // Header is the only object here given a non-empty sixth argument ("Title"); the
            // others pass string.Empty in that slot.
            IntermediateSmartObject headerSmartObject = this.CreateIntermediateSmartObject(iApp, Base.Constants.AppComponentType.AppSurveyOwner, soName, soName, soName + "ID", "Title", properties);
            // Set after creation, so this text replaces any description the helper assigned.
            headerSmartObject.Description = "Application System object. Do not alter this object in any way.";
            #endregion

            #region Participant SmartObject
            // Reassigning soName and properties is safe because the Header list has already been
            // handed to the helper above.
            soName = "Participant";
            // Referencing headerSmartObject.IDColumn instead of the literal "HeaderID" keeps this
            // foreign key in step with whatever key column the helper gave Header.
            properties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(soName + "ID", "The key used to identify a specific record.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.AutoNumber),
                CreateIntermediateProperty(headerSmartObject.IDColumn, SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Integer),
                CreateIntermediateProperty("UniqueName", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("DisplayName", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo),
                CreateIntermediateProperty("Email", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text),
                CreateIntermediateProperty("FirstAccessedOn", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("CompletedOn", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("SurveyInstanceCompletedOn", "This is the field set by the survey workflow or the survey admin. When this field is set it removes the items from all participants lists.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.DateTime),
                CreateIntermediateProperty("LastFormSaved", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Number)
            };
            // Participant is the only object here given an association: one Child link from
            // Participant to Header, found through Header's SystemName.
            List<IntermediateAssociation> associations = new List<IntermediateAssociation>
            {
                new IntermediateAssociation
                {
                    // The local and associated property names are both Header's IDColumn, so the
                    // link depends on the property list above containing a property with exactly
                    // that name.
                    PropertyName = headerSmartObject.IDColumn,
                    AssociatedPropertySystemName = headerSmartObject.IDColumn,
                    AssociatedSmartObjectSystemName = headerSmartObject.SystemName,
                    Type = AssociationType.Child
                }
            };
            // This overload also takes Header's ObjectName and the association list, which ties
            // Participant to Header in a way the other objects are not tied.
            IntermediateSmartObject participantSmartObject = this.CreateIntermediateSmartObject(iApp, Base.Constants.AppComponentType.AppSurveyParticipant, soName, soName, soName + "ID", string.Empty, headerSmartObject.ObjectName, properties, associations);
            // Same fixed description as the other objects, applied after the helper call.
            participantSmartObject.Description = "Application System object. Do not alter this object in any way.";
            #endregion

            #region Question SmartObject (& Administrator)
            // Question is registered under AppAdministrator, unlike Header (AppSurveyOwner) and
            // Participant and Response (AppSurveyParticipant).
            soName = "Question";
            // SurveyApp.CreateSmartObjects later fills Detail, Description, SortBy, HasOptions and
            // QuestionType as default values by these literal names. Renaming any of them breaks
            // those rows.
            properties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(soName + "ID", "The key used to identify a specific record.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.AutoNumber),
                CreateIntermediateProperty("Detail", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text, true, true),
                CreateIntermediateProperty("Description", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text, false, true),
                CreateIntermediateProperty("SortBy", "SortBy", "This is only used on the admin form when editing question text, but does not change the order in which the questions have been built.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Number, true, false),
                CreateIntermediateProperty("HasOptions", "Used to indicate that options for this question has been specified, if false it means this question has single value input.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo),
                CreateIntermediateProperty("QuestionType", "This field is needed to generate reports. Indicates values like textbox, satisfaction rating, select single.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo)
            };
            // Question has no association. QuestionOption and Response refer to it only through a
            // plain Integer property named after its IDColumn.
            IntermediateSmartObject questionSmartObject = this.CreateIntermediateSmartObject(iApp, Base.Constants.AppComponentType.AppAdministrator, soName, soName, soName + "ID", string.Empty, properties);
            // Replaces the helper's description with the shared system-object text.
            questionSmartObject.Description = "Application System object. Do not alter this object in any way.";
            #endregion

            #region QuestionOption SmartObject (& Administrator)
            // QuestionOption keeps its Question foreign key as a plain property with no
            // association. SurveyApp writes the question's key into that property for each option
            // default row.
            soName = "QuestionOption";
            // IsDeleted, SortBy, Title and IsSystemOther are filled by name in SurveyApp's option
            // default rows. IsSystemOther is "Yes" when an option's name is "System".
            properties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(soName + "ID", "The key used to identify a specific record.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.AutoNumber),
                CreateIntermediateProperty(questionSmartObject.IDColumn, SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Integer),
                CreateIntermediateProperty("SortBy", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Number, true, true),
                CreateIntermediateProperty("Title", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text, true, true),
                CreateIntermediateProperty("IsDeleted", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo),
                CreateIntermediateProperty("IsSystemOther", "Indicates this was a system generated 'Other' field than includes corresponding text area for capturing 'other text'.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.YesNo)
            };
            // The first name argument carries a space, "Question Option", while the second stays
            // "QuestionOption", the form SurveyApp.CreateSmartObjects uses in its lookup.
            IntermediateSmartObject questionOptionSmartObject = this.CreateIntermediateSmartObject(iApp, Base.Constants.AppComponentType.AppAdministrator, "Question Option", soName, soName + "ID", string.Empty, properties);
            // Same system-object description, set after creation.
            questionOptionSmartObject.Description = "Application System object. Do not alter this object in any way.";
            #endregion

            #region Response SmartObject
            // Response is created last because it takes key column names from Question,
            // Participant and Header, all of which must exist by now.
            soName = "Response";
            // The three foreign keys are Integer properties named from the other objects'
            // IDColumns. Attachment uses the Memo_file type, the only file-typed property in this
            // method.
            properties = new List<IntermediateProperty>
            {
                CreateIntermediateProperty(soName + "ID", "The key used to identify a specific record.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.AutoNumber),
                CreateIntermediateProperty(questionSmartObject.IDColumn, SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Integer),
                CreateIntermediateProperty(participantSmartObject.IDColumn, SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Integer),
                CreateIntermediateProperty(headerSmartObject.IDColumn, SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Integer),
                CreateIntermediateProperty("QuestionResponse", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text),
                CreateIntermediateProperty("AdditionalDetail", "Populated for responses where 'Other' has been selected.", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Text),
                CreateIntermediateProperty("Attachment", SourceCode.SmartObjects.Authoring.PropertyDefinitionType.Memo_file)
            };
            // No association list is passed, so Response's links to Question, Participant and
            // Header exist only as matching property names.
            IntermediateSmartObject responseSmartObject = this.CreateIntermediateSmartObject(iApp, Base.Constants.AppComponentType.AppSurveyParticipant, soName, soName, soName + "ID", string.Empty, properties);
            // The final object gets the same fixed description as the others.
            responseSmartObject.Description = "Application System object. Do not alter this object in any way.";
            #endregion
        }
    }
}
