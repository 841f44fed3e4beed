// Stand-in (see the project file): the page that hosts the plug-in, with its document, window and
// the plug-in's own element. Objects registered as scriptable are put on the plug-in's content.
using System;

namespace System.Windows.Browser
{
    /// <summary>
    /// IsEnabled is fixed to true in this stub, while Silverlight's HtmlPage.IsEnabled is false
    /// whenever the HTML bridge is off, as in out-of-browser applications.
    /// </summary>
    public static class HtmlPage
    {
        private static readonly HtmlDocument _document = new HtmlDocument();
        private static readonly HtmlWindow _window = new HtmlWindow(_document);
        private static readonly HtmlElement _plugin = new HtmlElement("object");
        private static readonly BrowserInformation _browserInformation = new BrowserInformation();

        static HtmlPage()
        {
            _plugin.SetProperty("Content", new ScriptObject());
            _document.Body.AppendChild(_plugin);
        }

        public static bool IsEnabled
        {
            get { return true; }
        }

        public static HtmlDocument Document
        {
            get { return _document; }
        }

        public static HtmlWindow Window
        {
            get { return _window; }
        }

        public static HtmlElement Plugin
        {
            get { return _plugin; }
        }

        public static BrowserInformation BrowserInformation
        {
            get { return _browserInformation; }
        }

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            if (string.IsNullOrEmpty(scriptKey))
                throw new ArgumentException("scriptKey");
            if (instance == null)
                throw new ArgumentNullException("instance");
            ((ScriptObject)_plugin.GetProperty("Content")).SetProperty(scriptKey, instance);
        }
    }
}
