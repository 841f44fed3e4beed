/*
 * Holds default style settings as public fields set to a theme name and six-digit hex colour
 * strings.
 */
namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base
{
    public class AppStyle
    {
        public string FormTheme = "Lithium";
        public string FormColor = "#FFFFFF";
        public string PageColor = "#FFFFFF";
        /// <summary>
        /// Each new instance starts with these values, and callers can overwrite any field
        /// afterwards.
        /// </summary>
        public string ReadOnlyTextAreaBorderColor = "#EBEBEB";
        public string ReadOnlyTextAreaBackgroundColor = "#FFFFFF";
        public string FieldDescriptionTextColor = "#7e7d7c";
    }
}
