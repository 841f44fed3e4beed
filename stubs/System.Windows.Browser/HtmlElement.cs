// Stand-in (see the project file): an element of the page, its attributes, style and children.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public class HtmlElement : HtmlObject
    {
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _style = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<HtmlElement> _children = new List<HtmlElement>();

        public HtmlElement(string tagName)
        {
            TagName = tagName;
        }

        public string TagName { get; private set; }

        public string Id
        {
            get { return GetAttribute("id"); }
            set { SetAttribute("id", value); }
        }

        public HtmlElement Parent { get; private set; }

        public IList<HtmlElement> Children
        {
            get { return _children.AsReadOnly(); }
        }

        public string GetAttribute(string name)
        {
            string value;
            return _attributes.TryGetValue(name, out value) ? value : null;
        }

        public void SetAttribute(string name, string value)
        {
            _attributes[name] = value;
        }

        public string GetStyleAttribute(string name)
        {
            string value;
            return _style.TryGetValue(name, out value) ? value : null;
        }

        public void Focus()
        {
            HasFocus = true;
        }

        public bool HasFocus { get; private set; }

        public void SetStyleAttribute(string name, string value)
        {
            _style[name] = value;
        }

        public void AppendChild(HtmlElement element)
        {
            if (element.Parent != null)
                element.Parent._children.Remove(element);
            element.Parent = this;
            _children.Add(element);
        }

        public void RemoveChild(HtmlElement element)
        {
            if (_children.Remove(element))
                element.Parent = null;
        }

        internal HtmlElement Find(string id)
        {
            if (string.Equals(Id, id, StringComparison.Ordinal))
                return this;
            foreach (var child in _children)
            {
                var found = child.Find(id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
