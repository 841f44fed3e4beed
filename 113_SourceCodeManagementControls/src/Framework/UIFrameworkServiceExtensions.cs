using System;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// The UI framework service's error reports with no owner window.
    /// </summary>
    public static class UIFrameworkServiceExtensions
    {
        public static void ShowError(this IUIFrameworkService uiService, string title, string message, string details)
        {
            uiService.ShowError(title, message, details, null);
        }

        public static void ShowError(this IUIFrameworkService uiService, Exception ex, string message)
        {
            uiService.ShowError(ex, message, null);
        }
    }
}
