/*
 * Checks that SetLabelValues walks a control tree and replaces the text of leaf controls with
 * strings looked up by control ID. A control keeps its text when no string comes back.
 */
using System.Globalization;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.SharePoint.HelperClasses;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class ControlBaseTests
    {
        private class Labels : ResourceManager
        {
            public override string GetString(string name, CultureInfo culture)
            {
                // Only the label and panel IDs have strings. The button's lookup returns null, so
                // it keeps Save.
                return name == "lblName" || name == "pnlName" ? "Nom" : null;
            }
        }

        [Fact]
        public void LabelsAreTranslatedByIdOnLeafControlsAndKeptWhereNoTextIsGiven()
        {
            var root = new Control();
            var panel = new Panel { ID = "pnlName" };
            var label = new Label { ID = "lblName", Text = "Name" };
            var button = new Button { ID = "btnSave", Text = "Save" };
            panel.Controls.Add(label);
            root.Controls.Add(panel);
            root.Controls.Add(button);

            ControlBase.SetLabelValues(root, new Labels(), CultureInfo.InvariantCulture);
            Assert.Equal("Nom", label.Text);
            Assert.Equal("Save", button.Text);

            // A second pass with ControlBase's own resource manager must leave the label's
            // translated text in place.
            ControlBase.SetLabelValues(root, new ControlBase().ResourceMngr, CultureInfo.InvariantCulture);
            Assert.Equal("Nom", label.Text);
        }
    }
}
