/*
 * Holds the display data for one file-type button (image, order text, label and file type handler)
 * plus a list of template handlers, which starts empty so callers can add to it without a null
 * check.
 */
using System.Collections.Generic;
using SourceCode.MelneLin.Environment;
using System.Drawing;

namespace SourceCode.MelneLin
{
    class K2TypeButtonDefinition
    {
        public K2TypeButtonDefinition()
        {
            Templates = new List<IFileTypeTemplateHandler>();
        }

        public System.Drawing.Image Image { get; set; }
        public string Order { get; set; }
        public string Text { get; set; }
        public IFileTypeHandler FileTypeHandler { get; set; }

        public List<IFileTypeTemplateHandler> Templates { get; set; }
    }
}
