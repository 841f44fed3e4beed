/*
 * Runs the base process overview form generation, then appends a backslash and the owner category
 * name to the form's category.
 */
using SourceCode.Forms.Authoring;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey.AppForm
{
    class ProcessOverview : Generation.Base.AppForm.ProcessOverview
    {
        public ProcessOverview(AppCreator appCreator)
            : base(appCreator)
        {
        }

        public override void Create()
        {
            base.Create();
            _iForm.Category += @"\" + CategoryType.Owner.ToString();
        }
    }
}
