/*
 * Holds the two property key strings read from a form.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {

    public static class SharePointForm {
        public static string Id = "Id";
        public static string FormType = "FormType";
    }
}
