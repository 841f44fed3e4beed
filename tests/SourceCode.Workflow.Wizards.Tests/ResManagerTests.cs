/*
 * Checks that a ResManager made with only a resource base name reads its texts in the thread's UI
 * culture rather than its formatting culture.
 */
using System.Globalization;
using System.Threading;
using SourceCode.Workflow.WizardFramework.Localization;
using Xunit;

namespace SourceCode.Workflow.Wizards.Tests
{
    /// <summary>
    /// The culture the wizard resource manager reads its texts in.
    /// </summary>
    public class ResManagerTests
    {
        [Fact]
        public void CultInfo_WithoutCultureId_IsTheUICulture_NotTheFormattingCulture()
        {
            // Both cultures are saved here and restored in finally, so later tests on this thread
            // are not left in fr-FR.
            Thread thread = Thread.CurrentThread;
            CultureInfo culture = thread.CurrentCulture;
            CultureInfo uiCulture = thread.CurrentUICulture;
            try
            {
                // Setting different cultures lets the assertion tell which of the two the manager
                // took.
                thread.CurrentCulture = new CultureInfo("en-US");
                thread.CurrentUICulture = new CultureInfo("fr-FR");

                using (ResManager manager = new ResManager("SourceCode.Workflow.Wizards.Tests.Resources"))
                    Assert.Equal("fr-FR", manager.CultInfo.Name);
            }
            finally
            {
                thread.CurrentCulture = culture;
                thread.CurrentUICulture = uiCulture;
            }
        }
    }
}
