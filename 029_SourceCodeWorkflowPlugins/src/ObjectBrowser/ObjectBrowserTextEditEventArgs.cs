using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Carries the text typed over an item's name. A handler sets CancelEdit to keep the old name.
    /// </summary>
    public class ObjectBrowserTextEditEventArgs : EventArgs
    {
        private string _text;

        public ObjectBrowserTextEditEventArgs(string text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
        }

        public bool CancelEdit { get; set; }
    }
}
