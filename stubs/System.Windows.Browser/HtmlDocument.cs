// Stand-in (see the project file): the page's document: its element tree, its address and the
// address's query string.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public sealed class HtmlDocument : HtmlObject
    {
        private readonly HtmlElement _root = new HtmlElement("html");
        private readonly HtmlElement _body = new HtmlElement("body");

        internal HtmlDocument()
        {
            _root.AppendChild(_body);
            DocumentUri = new Uri("http://localhost/");
        }

        public HtmlElement DocumentElement
        {
            get { return _root; }
        }

        public HtmlElement Body
        {
            get { return _body; }
        }

        public Uri DocumentUri { get; internal set; }

        public IDictionary<string, string> QueryString
        {
            get
            {
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var pair in DocumentUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var at = pair.IndexOf('=');
                    var key = Uri.UnescapeDataString(at < 0 ? pair : pair.Substring(0, at));
                    values[key] = at < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(at + 1).Replace('+', ' '));
                }
                return values;
            }
        }

        public HtmlElement CreateElement(string tagName)
        {
            return new HtmlElement(tagName);
        }

        public HtmlElement GetElementById(string id)
        {
            return _root.Find(id);
        }
    }
}
