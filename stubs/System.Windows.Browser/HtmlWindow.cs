// Stand-in (see the project file): the page's window. No script engine runs here: Eval reads a
// property path of the window ("window.location + \"\"" reads the address), Navigate moves the
// document to the address, and Invoke calls the script functions the host put on the window.
using System;

namespace System.Windows.Browser
{
    public sealed class HtmlWindow : HtmlObject
    {
        private readonly HtmlDocument _document;

        internal HtmlWindow(HtmlDocument document)
        {
            _document = document;
        }

        public override object GetProperty(string name)
        {
            if (name == "location")
            {
                var location = new ScriptObject();
                location.SetProperty("href", _document.DocumentUri.AbsoluteUri);
                return location;
            }
            return base.GetProperty(name);
        }

        public object Eval(string code)
        {
            var path = code.Trim().TrimEnd(';');
            var plus = path.IndexOf('+');
            if (plus >= 0)
                path = path.Substring(0, plus).Trim();
            if (path.StartsWith("window.", StringComparison.Ordinal))
                path = path.Substring("window.".Length);
            if (path == "location" || path == "location.href")
                return _document.DocumentUri.AbsoluteUri;
            object value = this;
            foreach (var name in path.Split('.'))
            {
                var scriptObject = value as ScriptObject;
                if (scriptObject == null)
                    return null;
                value = scriptObject.GetProperty(name);
            }
            return value;
        }

        public void Navigate(Uri navigateToUri)
        {
            Navigate(navigateToUri, "_self");
        }

        /// <summary>
        /// The target is ignored in this stub: the address always replaces this window's document
        /// and this same window is returned, unlike Silverlight, which navigates the named frame or
        /// window and returns that window.
        /// </summary>
        public HtmlWindow Navigate(Uri navigateToUri, string target)
        {
            _document.DocumentUri = navigateToUri.IsAbsoluteUri ? navigateToUri : new Uri(_document.DocumentUri, navigateToUri);
            return this;
        }

        public ScriptObject CreateInstance(string typeName, params object[] args)
        {
            var constructor = GetProperty(typeName) as Delegate;
            if (constructor == null)
                throw new InvalidOperationException("Failed to create an instance of " + typeName + ".");
            return (ScriptObject)constructor.DynamicInvoke(new object[] { args ?? new object[0] });
        }
    }
}
