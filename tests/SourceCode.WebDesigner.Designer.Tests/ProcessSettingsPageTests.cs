using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    // The first process settings page (SettingsPlugins.Page1, a WPF page) reads its saved
    // FormSettings back through FormSettingsClass, and the start form's id and name from the form
    // field the main screen writes; its state applies only while the form is the same.
    public class ProcessSettingsPageTests
    {
        [Fact]
        public void Settings_page_reads_back_the_saved_start_form_and_state()
        {
            string form = General.FormField("Leave Request", "7c1d").ToString();
            var saved = new XElement("FormSettings",
                new XElement("Form", form),
                new XElement("State", new XAttribute("createNew", false), new XAttribute("makeDefault", true), new XAttribute("id", "s2"), new XElement("Name", "Approval")),
                new XElement("ModifiedDate", "2024-05-01T10:00:00"));

            FormSettingsClass settings = FormSettingsClass.GetFormSettingsFromXML(XElement.Parse(saved.ToString()));

            Assert.Equal("7c1d", General.GetFormId(XElement.Parse(settings.Form)));
            Assert.Equal("Leave Request", General.GetFormName(XElement.Parse(settings.Form)));
            Assert.Equal("s2", settings.State.Id);
            Assert.Equal("Approval", settings.State.Name);
            Assert.False(settings.State.CreateNew);
            Assert.True(settings.State.MakeDefault);
            Assert.Equal("2024-05-01T10:00:00", settings.ModifiedDate);

            // A state saved without a name is none: the page then proposes a new one.
            saved.Element("State").Element("Name").Remove();
            Assert.Null(FormSettingsClass.GetFormSettingsFromXML(saved).State);
        }
    }
}
