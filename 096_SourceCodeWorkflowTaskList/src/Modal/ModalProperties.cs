using System.Collections.Generic;
using System.Xml.Linq;

namespace SourceCode.Workflow.TaskList.Modal
{
    /// <summary>
    /// The key and value pairs a modal window is opened with and posts back, carried between the
    /// page and the window as Xml.
    /// </summary>
    public class ModalProperties : List<ModalProperty>
    {
        /// <summary>
        /// The property with the key, or null.
        /// </summary>
        public ModalProperty this[string key]
        {
            get { return Find(p => p.Key == key); }
        }

        public void Add(string key, string value)
        {
            Add(new ModalProperty(key, value));
        }

        public string Xml
        {
            get
            {
                XElement root = new XElement("Properties");
                foreach (ModalProperty property in this)
                {
                    root.Add(new XElement("Property", new XAttribute("Key", property.Key ?? string.Empty), property.Value ?? string.Empty));
                }
                return root.ToString(SaveOptions.DisableFormatting);
            }
            set
            {
                Clear();
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                foreach (XElement property in XElement.Parse(value).Elements("Property"))
                {
                    Add(new ModalProperty((string)property.Attribute("Key"), property.Value));
                }
            }
        }
    }
}
