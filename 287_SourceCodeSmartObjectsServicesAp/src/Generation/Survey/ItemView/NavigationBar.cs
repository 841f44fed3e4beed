/*
 * Reuses the base navigation bar view and changes two things: Create files the view under the
 * owner views category, and Update relabels the "NewApplication" data label as "Submit New Survey"
 * after the base update runs.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.AppWizard.Metadata;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.ItemView
{
    class NavigationBar : Base.ItemView.NavigationBar
    {
        internal NavigationBar(AppCreator appCreator) : base(appCreator)
        { }

        #region Methods

        public override void Create()
        {
            base.Create();

            _iView.Category = _app.FormatCategory(CategoryType.Views, CategoryType.Owner);
        }

        public override void Update()
        {
            base.Update();

            // The label is looked up by name in ViewDefinition.Controls, and its Text property is
            // overwritten.
            Control button = RuleHelper.GetControl("NewApplication Data Label", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("Text", "Submit New Survey", button.Properties);
        }
        #endregion
    }

}
