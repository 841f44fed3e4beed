/*
 * Builds the shared report dashboard form, then appends a backslash and Owner to the category
 * base.Create left, so "A" becomes "A\Owner".
 */
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    internal class ReportDashboard : Base.AppForm.ReportDashboard
    {
        public ReportDashboard(AppCreator appCreator) : base(appCreator) {}

        public override void Create()
        {
            base.Create();
            _iForm.Category += "\\" + CategoryType.Owner;
        }
    }
}
