using System.Collections.Generic;
using SourceCode.WebDesigner.Designer.ObjectModel;
using SourceCode.WebDesigner.DesignerPlugin.Forms;
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using Xunit;

namespace SourceCode.WebDesigner.Designer.Tests
{
    // The form plug-in's saved settings: parameters written by the wizard are read back, and the
    // main screen validator reports settings it cannot read.
    public class FormSettingsTests
    {
        [Fact]
        public void SavedEmptyParameterListLoadsBack()
        {
            var saved = new ParameterSettingsClass { Parameters = new List<ParameterSettingsClass.Parameter>() }.GetParameterSettings();

            Assert.Empty(ParameterSettingsClass.GetParameterSettingsFromXml(saved).Parameters);
        }

        [Fact]
        public void MainScreenValidatorReportsMalformedSettingsData()
        {
            Process process = new Process(null, "Default", "proj");
            process.SettingsData = "<FormSettings><Form>";
            string message;

            Assert.False(new MainScreenSettingsValidator().IsProcessValid(process, null, out message));
            Assert.NotEmpty(message);
        }
    }
}
