using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Web.UI;
using System.Web.UI.WebControls;

// Stand-in (see the project file): the rich text editor that the HTML editor pack (329) builds, with the members it
// sets. It keeps its settings and renders its toolbar groups as lists of tool names and its content in the text area
// it posts back; the editing itself is done client side by the suite.
namespace Telerik.Web.UI
{
    public class RadEditor : WebControl
    {
        private readonly List<EditorFilters> _filters = new List<EditorFilters>();

        public RadEditor()
            : base(HtmlTextWriterTag.Div)
        {
        }

        public string Content { get; set; }

        public EditorContentAreaMode ContentAreaMode { get; set; }

        public EditorNewLineModes NewLineMode { get; set; }

        public bool EnableEmbeddedSkins { get; set; } = true;

        public bool EnableEmbeddedScripts { get; set; } = true;

        public bool EnableResize { get; set; } = true;

        public bool EnableTextareaMode { get; set; }

        public string OnClientCommandExecuted { get; set; }

        public string OnClientModeChange { get; set; }

        public Collection<string> FontNames { get; } = new Collection<string>();

        public Collection<string> FontSizes { get; } = new Collection<string>();

        public Collection<EditorToolGroup> Tools { get; } = new Collection<EditorToolGroup>();

        public FileExplorer.FileBrowserPaths ImageManager { get; } = new FileExplorer.FileBrowserPaths();

        public IList<EditorFilters> Filters => _filters.AsReadOnly();

        public void EnableFilter(EditorFilters filter)
        {
            if (!_filters.Contains(filter))
            {
                _filters.Add(filter);
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (EditorToolGroup group in Tools)
            {
                writer.Write("<ul class=\"editor-tool-group\">");
                foreach (EditorTool tool in group.Tools)
                {
                    writer.Write("<li title=\"");
                    writer.WriteEncodedText(tool.Text ?? string.Empty);
                    writer.Write("\">");
                    writer.WriteEncodedText(tool.Name);
                    writer.Write("</li>");
                }
                writer.Write("</ul>");
            }
            writer.Write("<textarea name=\"" + UniqueID + "\">");
            writer.WriteEncodedText(Content ?? string.Empty);
            writer.Write("</textarea>");
        }
    }

    public class EditorToolGroup
    {
        public Collection<EditorTool> Tools { get; } = new Collection<EditorTool>();
    }

    public class EditorTool
    {
        public EditorTool(string name)
        {
            Name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public string Name { get; }

        public string Text { get; set; }
    }

    public enum EditorContentAreaMode
    {
        Iframe,
        Div
    }

    public enum EditorNewLineModes
    {
        Br,
        P,
        Div
    }

    public enum EditorFilters
    {
        SanitizeHtml
    }
}

namespace Telerik.Web.UI.FileExplorer
{
    /// <summary>
    /// The folders the editor's image manager may browse, upload into and delete from.
    /// </summary>
    public class FileBrowserPaths
    {
        public string[] ViewPaths { get; set; } = new string[0];

        public string[] UploadPaths { get; set; } = new string[0];

        public string[] DeletePaths { get; set; } = new string[0];
    }
}
