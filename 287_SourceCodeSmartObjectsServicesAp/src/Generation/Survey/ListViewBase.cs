/*
 * Extends the base list view and keeps the app creator's app in a field typed as SurveyApp, which
 * hides the base class's _iApp.
 */
using SourceCode.Forms.Authoring;

using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Survey
{
    /// <summary>The base List View.</summary>
    internal class ListViewBase : SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ListViewBase
    {
        protected new SurveyApp _iApp;

        /// <summary>Parameterised constructor</summary>
        /// <param name="appCreator">The app creator</param>
        internal ListViewBase(AppCreator appCreator) : base(appCreator)
        {
            // The cast throws InvalidCastException when the creator's IApp is neither a SurveyApp
            // nor null.
            _iApp = (SurveyApp)appCreator.IApp;
        }

    }
}
