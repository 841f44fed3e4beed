/*
 * Holds two constant web part titles, one for a worklist and one for a forms viewer.
 */
using SourceCode.SharePoint15.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App
{
    public static class K2WebPart
    {
        public const string K2Worklist = @"CALRELIO Worklist";
        public const string K2FormsViewer = @"CALRELIO SmartForms Viewer";
    }
}
