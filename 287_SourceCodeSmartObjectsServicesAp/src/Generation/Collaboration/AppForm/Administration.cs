/*
 * Extends the Data Approval administration form with an Authorization tab holding editable list
 * views for authorization levels and user-specific overrides, then hands the next tab index to the
 * base implementation so its tabs follow this one.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Collaboration.AppForm
{
    using Base;
    using Generation.DataApproval.AppForm;

    /// <summary>
    ///     An administration form specific to the Collaboration App
    /// </summary>
    internal class Administration : Generation.DataApproval.AppForm.Administration
    {
        internal Administration(AppCreator appCreator)
            : base(appCreator) { }

        protected override int AddAppSpecificContent(int tabIndex)
        {
            // Add new tab for Authorization SmartObjects
            int ix = 1;
            // The post-increment gives this tab the incoming index and passes the next one on;
            // with tabIndex 3 the tab sits at 3 and base content starts at 4. Inside the tab, ix
            // puts the level view at 1 and the user view at 2.
            SourceCode.Forms.Authoring.Panel panelAuth = CreateNewTab("Authorization", tabIndex++, FormDefinition.Guid, FormDefinition.Name,
                FormDefinition.Controls, FormDefinition.Events);
            FormDefinition.Panels.Add(panelAuth);
            IntermediateView authLevelView = hm.GetView(ViewType.ListEditable, "AuthorizationLevel");
            AddViewToFormTab("Application Default Authorization Level", true, true, ix++, authLevelView.Guid, panelAuth,
                FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            IntermediateView userAuthView = hm.GetView(ViewType.ListEditable, "UserAuthorization");
            AddViewToFormTab("User Specific Authorization", true, true, ix++, userAuthView.Guid, panelAuth,
                FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            return base.AddAppSpecificContent(tabIndex);
        }
    }
}
