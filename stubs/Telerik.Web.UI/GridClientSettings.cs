// Stand-in (see the project file): the grid's client-side settings, kept as set.
namespace Telerik.Web.UI
{
    public class GridClientSettings
    {
        public GridClientEvents ClientEvents { get; } = new GridClientEvents();

        public GridResizing Resizing { get; } = new GridResizing();

        public GridClientMessages ClientMessages { get; } = new GridClientMessages();

        public GridSelecting Selecting { get; } = new GridSelecting();

        public bool EnableRowHoverStyle { get; set; }

        public bool AllowExpandCollapse { get; set; }
    }
}
