/*
 * Internal list of debugging artifact kinds: a generation summary, XML dumps, and generated views,
 * forms, SmartObjects and associations.
 */
using SourceCode.Logging;

namespace SourceCode.SmartObjects.Services.AppWizard.Debugging
{
    internal enum ArtifactType
    {
        AppGenSummary,
        InputXML,
        ProcessXML,
        ExceptionXML,
        Artefact_View,
        Artefact_Form,
        Artefact_SMO,
        Artefact_Association,
    }
}
