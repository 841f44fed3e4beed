/*
 * Reuses the base item-view navigation bar unchanged, except that after the base update it
 * rewrites the Text of the control named "NewApplication Data Label" to "Submit New Request".
 */
using SourceCode.Forms.Authoring;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval.ItemView
{
    internal class NavigationBar : Base.ItemView.NavigationBar
    {
        internal NavigationBar(AppCreator appCreator)
            : base(appCreator)
        {
        }
        public override void Update()
        {
            base.Update();
            // Found by name among the view's controls.
            Control referenceLabelControl = RuleHelper.GetControl("NewApplication Data Label", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("Text", "Submit New Request", referenceLabelControl.Properties);
        }
    }
}
