/*
 * Data holders for a file name, a form template name, a list of views that carry only a name, and
 * a selected view kept as a separate string.
 */
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Designer.Events.InfoPath.Models
{
    public class Page2Model
    {
        public string FileName { get; set; }
        
        public List<View> Views { get; set; }

        public string SelectedView { get; set; }
        public string FormTemplateName { get; set; }
    }

    public class View
    {
        public string Name { get; set; }
    }
}
