/*
 * Extends the data-approval submit form so that only authorized users can add records. Create adds
 * five hidden data labels in a new hidden grid. Update finds those labels by the same exact names,
 * so the names in both methods must stay in step. Update builds a "may user add" rule from the
 * collaboration app using the UserAuthorization and AuthorizationLevel SmartObjects, adds it to
 * the form, and runs it from the load handler. A further conditional load handler shows an error
 * and goes to the landing form when the UserMayAdd label reads "No".
 */
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Authoring;
using Event = SourceCode.Forms.Authoring.Eventing.Event;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm
{
    class Submit : DataApproval.AppForm.Submit
    {
        #region Fields
        /// <summary>
        /// The app is cast to CollaborationApp once, in the constructor; an app of any other type
        /// throws an InvalidCastException there.
        /// </summary>
        protected CollaborationApp _iApp;
        #endregion

        #region Constructors
        internal Submit(AppCreator appCreator)
            : base(appCreator)
        {
             _iApp = (CollaborationApp)appCreator.IApp;
        }
        #endregion

        #region Public Methods
        public override void Create()
        {
            base.Create();

            // The five labels below go into this grid at positions (3, 0), (3, 0), (2, 0), (2, 0)
            // and (1, 0), so pairs of labels share a position.
            GridLayout rulerGrid = ControlCreator.CreateGridControl("hidden Grid2", 4, 1, FormDefinition.Controls, FormDefinition.Panels[0].Areas);
            Control hiddenListDefaultAuth = ControlCreator.CreateDataLabel("hidden ListDefaultAuth Data Label", false);
            FormDefinition.Controls.Add(hiddenListDefaultAuth);
            ControlCreator.AddControlToGrid(3, 0, hiddenListDefaultAuth, rulerGrid);

            Control hiddenUserAuth = ControlCreator.CreateDataLabel("hidden UserAuth Data Label", false);
            FormDefinition.Controls.Add(hiddenUserAuth);
            ControlCreator.AddControlToGrid(3, 0, hiddenUserAuth, rulerGrid);

            Control hiddenListAllowsAdd = ControlCreator.CreateDataLabel("hidden ListAllowsAdd Data Label", false);
            FormDefinition.Controls.Add(hiddenListAllowsAdd);
            ControlCreator.AddControlToGrid(2, 0, hiddenListAllowsAdd, rulerGrid);

            Control hiddenUserAllowsAdd = ControlCreator.CreateDataLabel("hidden UserAllowsAdd Data Label", false);
            FormDefinition.Controls.Add(hiddenUserAllowsAdd);
            ControlCreator.AddControlToGrid(2, 0, hiddenUserAllowsAdd, rulerGrid);

            Control hiddenUserMayAdd = ControlCreator.CreateDataLabel("hidden UserMayAdd Data Label", false);
            FormDefinition.Controls.Add(hiddenUserMayAdd);
            ControlCreator.AddControlToGrid(1, 0, hiddenUserMayAdd, rulerGrid);
        }

        public override void Update()
        {
            base.Update();
            // Each control is found by its display name, so these strings must match the names
            // used in Create.
            Control destinationControl_ListDefaultAuth = RuleHelper.GetControl("hidden ListDefaultAuth Data Label", FormDefinition.Controls);
            Control destinationControl_UserAuth = RuleHelper.GetControl("hidden UserAuth Data Label", FormDefinition.Controls);
            Control destinationControl_ListAllowsAdd = RuleHelper.GetControl("hidden ListAllowsAdd Data Label", FormDefinition.Controls);
            Control destinationControl_UserAllowsAdd = RuleHelper.GetControl("hidden UserAllowsAdd Data Label", FormDefinition.Controls);
            Control destinationControl_UserMayAdd = RuleHelper.GetControl("hidden UserMayAdd Data Label", FormDefinition.Controls);

            IntermediateSmartObject authSo = _iApp.GetSmartObjectByObjectName("UserAuthorization");
            IntermediateSmartObject authLevelSo = _iApp.GetSmartObjectByObjectName("AuthorizationLevel");

            // The rule is given the UserAuth, ListDefaultAuth and UserMayAdd labels; the two
            // AllowsAdd labels are not passed to it.
            Event userMayAddEvent = _iApp.RuleMayUserAdd(RuleType.Form, FormDefinition.Name, FormDefinition.Guid, authSo, authLevelSo, destinationControl_UserAuth, destinationControl_ListDefaultAuth, destinationControl_UserMayAdd);
            // The event is added to the form so that its DefinitionGuid can be called by the load
            // rule below.
            FormDefinition.Events.Add(userMayAddEvent);

            Event onLoadEvent = RuleHelper.GetEventByRuleName("formrule Load", FormDefinition.Events);
            Handler loadHandler = RuleHelper.GetOrAddFirstConditionlessHandler(RuleType.Form, onLoadEvent);
            // Appends the call to the first load handler that has no conditions, creating that
            // handler if none exists.
            loadHandler.Actions.Add(RuleHelper.ExecuteAnotherRule(RuleType.Form, userMayAddEvent.DefinitionGuid));

            // Handlers.Add returns the new handler's index, which the following lines use to
            // attach its condition and actions.
            int noHandlerIndex = onLoadEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            // The handler only runs when the UserMayAdd label holds exactly "No".
            onLoadEvent.Handlers[noHandlerIndex].Conditions.Add(RuleHelper.IfControlHasSpecificValue(RuleType.Form, destinationControl_UserMayAdd.Guid, "No"));

            string authorizationTitle = RuleHelper.SourceMappingToXml("Authorization");
            string submitNewRecordMessage = RuleHelper.SourceMappingToXml("Submit New Record");
            // The message lines are separated by two line breaks each.
            string closeForm = RuleHelper.SourceMappingToXml
            (
                new string[]
                {
                    "You are not permitted to add new records to this application.",
                    RuleHelper.lineBreak,
                    RuleHelper.lineBreak,
                    "Please contact the application administrator to grant you 'Create' rights to this application.",
                    RuleHelper.lineBreak,
                    RuleHelper.lineBreak,
                    "This form will now close."
                }
            );
            onLoadEvent.Handlers[noHandlerIndex].Actions.Add(RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Error, authorizationTitle, submitNewRecordMessage, closeForm));

            // After the message, the form goes to the first landing form, so at least one landing
            // form must exist.
            onLoadEvent.Handlers[noHandlerIndex].Actions.Add(RuleHelper.NavigateToForm(RuleType.Form, _iApp.GetFormsByType(FormType.Landing).FirstOrDefault().Guid));
        }
        #endregion
    }
}
