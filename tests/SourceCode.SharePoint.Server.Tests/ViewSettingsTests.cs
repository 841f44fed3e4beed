/*
 * Tests ViewSettings serialization. Default settings built from a view must come back with their
 * toolbar, version, selected view and data fields. A view the user selects must still be the
 * selected view after its stored views are loaded into a new instance.
 */
using SourceCode.SharePoint.Settings;
using SourceCode.SharePoint.WebPartPages;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class ViewSettingsTests
    {
        [Fact]
        public void AnOwnersDefaultViewComesBackFromItsStoredTextWithItsColumns()
        {
            var view = new View { Name = "My Tasks", IsDefault = true };
            view.Columns.Add(new Column { DataField = "Folio" });
            view.Columns.Add(new Column { DataField = "Priority" });
            // Built from a default view with version "2" and the flag set to true. The assertions
            // below show this gives the full toolbar and a shown filter panel.
            ViewSettings settings = new ViewSettings().CreateDefaultSettings(view, "2", true);

            ViewSettings loaded = new ViewSettings().Deserialize(settings.Serialize());

            Assert.Equal(ToolBarTypes.Full, loaded.ShowToolBar);
            Assert.Equal("2", loaded.Version);
            Assert.Equal("My Tasks", loaded.SelectedViewName);
            Assert.True(loaded.SelectedView.ShowFilterPanel);
            // GetDataFields returns the DataField of each column of the selected view, in the
            // order they were added.
            Assert.Equal(new[] { "Folio", "Priority" }, loaded.GetDataFields());
        }

        [Fact]
        public void TheViewAUserSwitchesToIsTheOneLoadedBack()
        {
            ViewSettings settings = new ViewSettings().CreateDefaultSettings(new View { Name = "My Tasks", IsDefault = true }, "2", true);
            // A second, non-default view is added, so the selection below has something to switch
            // to.
            settings.AddView(new View { Name = "All Tasks" });

            settings.SelectedViewName = "All Tasks";

            // As LoadCurrentSettings does: the stored views go into a new instance.
            ViewSettings loaded = new ViewSettings();
            loaded.AddViewRange(new ViewSettings().Deserialize(settings.Serialize()).Views);
            // Even when only the view list is loaded into a new instance, the selected view is the
            // one the user switched to, not the default.
            Assert.Equal("All Tasks", loaded.SelectedView.Name);
        }
    }
}
