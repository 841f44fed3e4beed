using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Management;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey
{
    /// <summary>
    /// Survey app type: parses the wizard input, builds the survey data objects and question
    /// defaults, then deploys the forms, views and settings that depend on them.
    /// </summary>
    internal class SurveyApp : Base.IntermediateApp
    {
        public int QuestionsPerPage;
        public List<IntermediateSurveyQuestion> Questions;
        public float TotalPages;
        public bool HasQuestionOptions;

        //Constructors

        public SurveyApp()
        {
            this.AppTypeDisplayName = "Send a Survey";
            this.ApplicationTypeId = Constants.SurveyAppTypeID;
            this.IsDeletePhysical = true;

            this.Workflow = new IntermediateWorkflow()
            {
                ObjectName = "SurveyMaintenance",
                FriendlyName = "Survey Maintenance",
                WorkflowType = WorkflowType.None
            };
            this.Questions = new List<IntermediateSurveyQuestion>();
        }

        /// <summary>
        /// This will extract any specific settings of your app from the data collected
        /// from the front end.
        /// </summary>
        public override void ParseAppSpecificDetails(XmlAppObject xmlAppObject)
        {
            foreach (XmlValue detail in xmlApp.detail.details)
            {
                switch (detail.name)
                {
                    // Questions per Page 
                    case "questionsPerPage":
                        // Throws FormatException for non-numeric text. If this detail is absent
                        // the value stays 0, which breaks page counting later.
                        this.QuestionsPerPage = int.Parse(detail.text);
                        break;
                }
            }

            // Set the Workflow System Name
            this.Workflow.SystemName = this.SystemName + ".Workflow." + this.Workflow.ObjectName;
            // Set the Workflow Process Name and generate one if it's empty
            this.Workflow.SetProcessName(this.DisplayName, Workflow.SystemName);
            // Now we can set the designer category. We couldn't do this sooner,
            // because we had a dependency on this being set in the Base app.
            this.Workflow.DesignerCategory = this.Category + @"\Workflows\" + this.DisplayName;


            // True when at least one question has a non-empty option list. Questions with null
            // options do not count.
            this.HasQuestionOptions = this.xmlApp.questions.Any(q => q.options != null && q.options.Count > 0);
        }

        /// <summary>
        /// This will create any smart objects needed for your application.
        /// This is called from the AppCreator.DeployIntermediateApp function.
        /// </summary>
        /// <param name="appCreator"></param>
        public override void CreateSmartObjects(AppCreator appCreator)
        {
            SmartObjectCreator soHelper = new SmartObjectCreator(appCreator);
            soHelper.CreateAppSpecificSmartObjects(this, this.xmlApp);

            // Need this to create the default values of Questions and QuestionOptions
            this.HeaderSmartObject = this.GetSmartObjectByObjectName("Header");

            //We don't need default values on the header.
            base.CreateSmartObjects(appCreator);
            soHelper.CreateStandardSmartObjects(this);

            // Dispose of the SO Helper to invalidate its SmartObjectManagementServer,
            // which expires after a while, thus making it invalid for repeated use.
            soHelper.Dispose();

            //Default values for Question
            IntermediateSmartObject questionSmartObject = this.GetSmartObjectByObjectName("Question");
            IntermediateSmartObject questionOptionSmartObject = this.GetSmartObjectByObjectName("QuestionOption");
            List<IntermediateSurveyQuestion> questions = new List<IntermediateSurveyQuestion>();
            // Questions are looked up by their 1-based index text rather than list position, so
            // the saved order follows each question's index even if the input list is shuffled. If
            // an index from 1 to Count is missing or duplicated, xq is null and the initializer
            // below throws.
            for (int index = 1; index <= this.xmlApp.questions.Count; ++index)
            {
                var xq = this.xmlApp.questions.FirstOrDefault(item => item.index == index.ToString());
                IntermediateSurveyQuestion q = new IntermediateSurveyQuestion
                {
                    id = Guid.NewGuid(),
                    index = int.Parse(xq.index),
                    title = xq.title,
                    description = xq.description,
                    k2Type = (SmartObjectDataType)Enum.Parse(typeof(SmartObjectDataType), xq.k2Type),
                    subType = xq.subType != null ? (SurveyControlType)Enum.Parse(typeof(SurveyControlType), xq.subType) : SurveyControlType.None,
                    isRequired = Convert.ToBoolean(xq.isRequired),
                    otherRequired = Convert.ToBoolean(xq.otherRequired),
                    options = xq.options ?? new List<XmlValue>(),
                    details = xq.details ?? new List<XmlValue>()
                };

                // We have to save these separately for use by XmlQuestion later on,
                // because the intermediate question is only added to default values,
                // and so we can't really reference a child SO.
                questions.Add(q);

                List<XmlValue> defaultQuestionValue = new List<XmlValue>();
                defaultQuestionValue.Add(new XmlValue { name = questionSmartObject.IDColumn, text = q.id.ToString() });
                // Report type text comes from the subtype when there is one, otherwise from the
                // data type.
                defaultQuestionValue.Add(new XmlValue { name = "QuestionType", text = q.subType == SurveyControlType.None ? RuleHelper.GetDescription(q.k2Type) : RuleHelper.GetDescription(q.subType) });
                defaultQuestionValue.Add(new XmlValue { name = "Detail", text = q.title });
                defaultQuestionValue.Add(new XmlValue { name = "Description", text = q.description });
                defaultQuestionValue.Add(new XmlValue { name = "SortBy", text = q.index.ToString() });
                defaultQuestionValue.Add(new XmlValue { name = "HasOptions", text = q.options.Count > 0 ? "Yes" : "No" });
                questionSmartObject.DefaultValues.Add(defaultQuestionValue);

                foreach (XmlValue option in q.options) // "Other..." options already in the collection, so add them to the SO Defaults below
                {
                    List<XmlValue> defaultOptionValue = new List<XmlValue>();
                    // Links each option to its parent question through the question's ID column,
                    // using the GUID generated above.
                    defaultOptionValue.Add(new XmlValue { name = questionSmartObject.IDColumn, text = q.id.ToString() }); //Question GUID
                    defaultOptionValue.Add(new XmlValue { name = "IsDeleted", text = "No" });
                    // IndexOf returns the first equal option, so the sort value is zero-based and
                    // assumes options are distinct within a question.
                    defaultOptionValue.Add(new XmlValue { name = "SortBy", text = q.options.IndexOf(option).ToString() });
                    defaultOptionValue.Add(new XmlValue { name = "Title", text = option.text });
                    // Options named "System" are the generated "Other..." entries, flagged so
                    // forms can show the extra text area.
                    defaultOptionValue.Add(new XmlValue { name = "IsSystemOther", text = option.name == "System" ? "Yes" : "No" });
                    questionOptionSmartObject.DefaultValues.Add(defaultOptionValue);
                }
            }
            this.Questions = questions;
            // Ceiling division on ints before the float store, so 7 questions at 3 per page gives
            // 3 pages, not 2.33. A QuestionsPerPage of zero throws DivideByZeroException here.
            this.TotalPages = (this.Questions.Count + this.QuestionsPerPage - 1) / this.QuestionsPerPage;
        }

        /// <summary>
        /// This should create all the forms and views used by your app.
        /// It's normally called from the AppCreator.DeployIntermediateApp function.
        /// </summary>
        public override void CreateFormsAndViews(AppCreator appCreator)
        {
            AppForm.Landing landingForm = new AppForm.Landing(appCreator);
            AppForm.LandingParticipant landingParticipantForm = new AppForm.LandingParticipant(appCreator);

            // Placeholders are swapped for real values in FormatAppSettings once the form names
            // and runtime URL are known. SortBy counts existing settings so new ones go last.
            this.AppSettings.Add(new IntermediateAppSetting
            {
                AppSettingType = AppSettingType.AppSettingSpecific,
                Guid = Guid.NewGuid(),
                SortBy = this.AppSettings.Count + 1,
                Title = "Response Form Link",
                Value = "{ResponseFormLink}",
                Detail = "Participant Response Form"
            });
            this.AppSettings.Add(new IntermediateAppSetting
            {
                AppSettingType = AppSettingType.AppSettingSpecific,
                Guid = Guid.NewGuid(),
                SortBy = this.AppSettings.Count + 1,
                Title = "View Response Values Form Name",
                Value = "{OtherValuesFormName}",
                Detail = "Other Values Form Name"
            });

            new Base.ItemView.FormBehaviour(appCreator).DeployNew();
            ItemView.NavigationBar navBar = new ItemView.NavigationBar(appCreator);
            navBar.DeployNew();
            new ItemView.QuestionReadOnly(appCreator).DeployNew();
            new AppForm.QuestionReadOnly(appCreator).DeployNew();
            new ItemView.Header(appCreator).DeployNew();
            new ItemView.HeaderReadOnly(appCreator).DeployNew();
            new AppForm.AppOverview(appCreator).DeployNew();
            var submitForm = new AppForm.Submit(appCreator);
            submitForm.DeployNew();
            new ListView.Landing(appCreator).DeployNew();

            // The landing form and the submit form are updated only after the views they use are
            // deployed.
            landingForm.DeployWithUpdate();
            submitForm.Update();
            submitForm.Deploy();

            new ItemView.HeaderReviewSpecific(appCreator).DeployNew();
            new ItemView.Delete(appCreator).DeployNew();
            new AppForm.Review(appCreator).DeployNew();
            new ItemView.Question(appCreator).DeployNew();
            new AppForm.QuestionUpdate(appCreator).DeployNew();
            new ListView.Question(appCreator).DeployWithUpdate();
            new ItemView.QuestionOption(appCreator).DeployNew();
            new AppForm.QuestionOptionUpdate(appCreator).DeployNew();
            new ListView.QuestionOption(appCreator).DeployNew();
            new AppForm.Redirect(appCreator).DeployNew();
            new ItemView.ResponsePageNavigation(appCreator).DeployNew();
            new ItemView.IsSurveyActive(appCreator).DeployNew();


            //Participant Facing Forms, used for responding to a survey 
            new ListView.LandingParticipant(appCreator).DeployNew();
            landingParticipantForm.DeployNew();

            // Editable pages are built before read-only pages. Each call filters views by its own
            // subtype, so the two sets stay apart.
            this.CreateSurveyResponseItemViews(appCreator, false);
            this.CreateSurveyParticipantResponsePageForms(appCreator, false);

            this.CreateSurveyResponseItemViews(appCreator, true);
            this.CreateSurveyParticipantResponsePageForms(appCreator, true);


            //listview & AppForm fo administration
            new Base.ListView.Administrator(appCreator).DeployNew();
            new Base.ListView.AppSetting(appCreator).DeployNew();
            new AppForm.Administration(appCreator).DeployWithUpdate();

            // Looks up a system reports object by a fixed GUID. It must already exist on the
            // server, or generation stops here with a wrapped exception.
            SmartObjectManagementServer server = new SmartObjectManagementServer();
            server.CreateConnection();
            server.Connection.Open(ConnectionSettings.HostServerConnection.ToString());

            SmartObjectInfo reportSoInfo;
            try
            {
                reportSoInfo = server.GetSmartObjectInfo(server.GetSmartObjectDefinition(Guid.Parse("f026ddaf-10f7-4693-a81d-936eca59502d")));
            }
            catch (Exception ex)
            {
                throw new Exception("Missing System Survey Reports SmartObject. " + ex.Message);
            }

            // If the lookup throws, this close is skipped, so the connection is closed only on
            // success.
            server.Connection.Close();

            // Wraps the existing report object so report views can bind to it without creating a
            // new one.
            IntermediateSmartObject reportSmartObject = new IntermediateSmartObject
            {
                Guid = reportSoInfo.Guid,
                SystemName = reportSoInfo.Name,
                FriendlyName = reportSoInfo.Metadata.DisplayName,
                ObjectName = reportSoInfo.Name
            };


            // Forms prep:
            new ItemView.GraphReport(appCreator, reportSmartObject).DeployNew();
            new ItemView.SelectInstance(appCreator).DeployNew();
            new ListView.ReportCore(appCreator, "AllThatApply", reportSmartObject, "GenerateAllOptionsReport").DeployNew();
            new ListView.ReportCore(appCreator, "SelectOne", reportSmartObject, "GenerateSingleOptionReport").DeployNew();
            new ListView.ReportCore(appCreator, "Rating", reportSmartObject, "GenerateRatingReport").DeployNew();
            new ListView.Feedback(appCreator, reportSmartObject).DeployNew();
            new ListView.FileReport(appCreator, reportSmartObject).DeployNew();
            new ListView.SelectQuestion(appCreator).DeployNew();
            new ListView.Participant(appCreator).DeployNew();
            new AppForm.Report(appCreator, reportSmartObject).DeployNew();
            new ListView.OtherValues(appCreator, reportSmartObject).DeployNew();
            new AppForm.OtherValues(appCreator).DeployNew();
            new AppForm.ProcessOverview(appCreator).DeployNew();

            // Process Overview recycler (custom)
            var dashboardConfig = new[]
            {
                "SurveyReport",                                              // Report name
                "Survey Data & Participants",                                // Report title
                "CALRELIO App Pie Chart 134",                                      // Image
                "This report allows you to view:<br> - Survey questions and answers.<br> - Participant progress per survey. <br> - Charts detailing percentages of choices.", // Description
                this.GetForm(FormType.Report, "Report").Guid.ToString()      // Opens Form Value
            };
            new ItemView.ReportDashboard(appCreator, new List<string[]> { dashboardConfig }).DeployNew();
            new AppForm.ReportDashboard(appCreator).DeployNew();


            // Deplyoment Confirmation (custom)
            new ItemView.DeploymentConfiguration(appCreator).DeployWithUpdate();

            // Must be initialized before the navigation bar is updated
            new Base.AppForm.Registration(appCreator).DeployNew();

            //Update the navigation bar now that all forms and views are deployed.
            navBar.Update();
            navBar.Deploy();
        }

        /// <summary>
        /// Use this to format the format the data in an app setting if needed.
        /// Some are formatted in the base, and should be switch case'd over here
        /// (e.g. {RuntimeURL},{InstanceID},{DefaultProcess})
        /// All app specific placeholders should be formatted here.
        /// Be careful not to overwrite the settings you don't need to touch
        /// with empty strings, since you don't have backups of their values.
        /// </summary>
        public override void FormatAppSettings(AppCreator appCreator, string runtimeUrl, string workspaceUrl)
        {
            // Must be done in the base first.
            base.FormatAppSettings(appCreator, runtimeUrl, workspaceUrl);

            // The Redirect form is the participant response entry point. If either form is
            // missing, its placeholder is left as it is.
            IntermediateForm responseForm = this.GetFormsByType(FormType.Redirect).FirstOrDefault();
            IntermediateForm responseValues = this.GetForm(FormType.ReadOnly, "DisplayOtherValues");
            foreach (IntermediateAppSetting appSetting in appCreator.IApp.AppSettings)
            {
                // Only the first matching placeholder is replaced in a given setting, and the
                // whole value is overwritten.
                if (responseForm != null && appSetting.Value.Contains("{ResponseFormLink}"))
                {
                    appSetting.Value = runtimeUrl + "/Form.aspx?_name=" + responseForm.SystemName;
                }
                else if (responseValues != null && appSetting.Value.Contains("{OtherValuesFormName}"))
                {
                    appSetting.Value = responseValues.SystemName;
                }
            }
        }

        #region Custom Response Pages
        /// <summary>
        /// Deploys one response item view per page, editable or read-only.
        /// </summary>
        public void CreateSurveyResponseItemViews(AppCreator appCreator, bool isReadOnly)
        {
            // viewIndex counts pages and i is the 1-based first question on each page. With 7
            // questions at 3 per page, views 1 to 3 start at questions 1, 4 and 7.
            int viewIndex = 1; //(1-2)
            // The loop never runs when there are no questions. QuestionsPerPage must be positive
            // or i never advances and the loop never ends.
            for (int i = 1; i <= this.Questions.Count; viewIndex++)
            {
                ItemView.ParticipantResponse itemView = new ItemView.ParticipantResponse(appCreator, isReadOnly, viewIndex, i);
                itemView.DeployNew();
                // The last page takes only the questions that remain, 1 of them in the 7-by-3
                // example.
                int numberOfItemsInPage = Math.Min(this.QuestionsPerPage, this.Questions.Count - i + 1);
                i += numberOfItemsInPage;
            }
        }

        /// <summary>
        /// Builds one response page form for each deployed participant response view of the
        /// matching edit or display type.
        /// </summary>
        public void CreateSurveyParticipantResponsePageForms(AppCreator appCreator, bool isReadOnly)
        {
            ViewSubType viewType = isReadOnly ? ViewSubType.DisplayItemViewType : ViewSubType.EditItemViewType;
            IEnumerable<IntermediateView> views = this.GetViewsByType(viewType).Where(v => v.ObjectName.Contains("ParticipantResponse"));

            List<FormBase> formBases = new List<FormBase>();
            for (int i = 1; i <= views.Count(); ++i)
            {
                AppForm.ParticipantResponsePage formView = new AppForm.ParticipantResponsePage(appCreator, isReadOnly, i, views);
                formBases.Add(formView);
            }

            // Every page form is created before any is deployed, so each page can refer to its
            // sibling pages when updated.
            foreach (var formView in formBases)
            {
                formView.DeployNew();
                formView.Update();
                formView.Deploy();
            }
        }
        #endregion
    }
}
