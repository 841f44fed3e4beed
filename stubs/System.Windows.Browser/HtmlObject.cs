// Stand-in (see the project file): a page object that raises events by name.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public class HtmlObject : ScriptObject
    {
        private readonly Dictionary<string, EventHandler<HtmlEventArgs>> _events = new Dictionary<string, EventHandler<HtmlEventArgs>>();

        public bool AttachEvent(string eventName, EventHandler<HtmlEventArgs> handler)
        {
            EventHandler<HtmlEventArgs> current;
            _events.TryGetValue(eventName, out current);
            _events[eventName] = current + handler;
            return true;
        }

        public void DetachEvent(string eventName, EventHandler<HtmlEventArgs> handler)
        {
            EventHandler<HtmlEventArgs> current;
            if (_events.TryGetValue(eventName, out current))
                _events[eventName] = current - handler;
        }

        /// <summary>Raises the named event, as the page does on a user's action.</summary>
        public void RaiseEvent(string eventName, HtmlEventArgs e)
        {
            EventHandler<HtmlEventArgs> handler;
            if (_events.TryGetValue(eventName, out handler) && handler != null)
                handler(this, e);
        }
    }
}
