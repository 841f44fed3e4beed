// Stand-in (see the project file): the arguments of a page event.
using System;

namespace System.Windows.Browser
{
    public class HtmlEventArgs : EventArgs
    {
        public int ClientX { get; set; }
        public int ClientY { get; set; }
        public bool DefaultPrevented { get; private set; }

        public void PreventDefault()
        {
            DefaultPrevented = true;
        }
    }
}
