using System;

namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    /// <summary>
    /// Carries the types a plugin or item is filtered on, and for an item whether it matched itself
    /// or only through a descendant.
    /// </summary>
    public class FilteringChangedEventArgs : EventArgs
    {
        private Type[] _filter;

        public FilteringChangedEventArgs(Type[] filter)
        {
            _filter = filter;
        }

        public Type[] Filter
        {
            get { return _filter; }
        }

        public FilterResultTypes Result { get; set; }
    }
}
