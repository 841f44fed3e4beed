using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace SourceCode.Management.SnapIns.Controls
{
    /// <summary>
    /// Sets the text of a control and of every control inside it from the resource string that
    /// has the control's name. A control without such a string keeps its text.
    /// </summary>
    public class ResourceMapper
    {
        private readonly ResourceManager _resourceManager;

        public ResourceMapper(string resourcePath, Assembly assembly)
            : this(new ResourceManager(resourcePath, assembly))
        {
        }

        public ResourceMapper(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        public void MapResources(Control control)
        {
            if (!string.IsNullOrEmpty(control.Name))
            {
                string text = _resourceManager.GetString(control.Name);
                if (text != null)
                {
                    control.Text = text;
                }
            }

            foreach (Control child in control.Controls)
            {
                MapResources(child);
            }
        }
    }
}
