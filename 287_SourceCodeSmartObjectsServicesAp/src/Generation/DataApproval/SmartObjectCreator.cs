/*
 * Extends the base smart object creator with a DataApproval-specific step, which only calls
 * CreateComment for the app.
 */
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.DataApproval
{
    class SmartObjectCreator : Base.SmartObjectCreator
    {
        public SmartObjectCreator(AppCreator appCreator)
            : base(appCreator)
        {
        }

        public void CreateAppSpecificSmartObjects(IntermediateApp iApp)
        {
            CreateComment(iApp);
        }
    }
}
