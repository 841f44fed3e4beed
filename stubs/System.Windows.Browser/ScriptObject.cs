// Stand-in (see the project file): a script object of the page, its properties by name. A property
// that holds a delegate is a script function: Invoke calls it with the arguments.
using System;
using System.Collections.Generic;

namespace System.Windows.Browser
{
    public class ScriptObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.Ordinal);

        public virtual object GetProperty(string name)
        {
            object value;
            return _properties.TryGetValue(name, out value) ? value : null;
        }

        public virtual void SetProperty(string name, object value)
        {
            _properties[name] = value;
        }

        public virtual object Invoke(string name, params object[] args)
        {
            var function = GetProperty(name) as Delegate;
            if (function == null)
                throw new InvalidOperationException("Failed to invoke: " + name + ".");
            return function.DynamicInvoke(new object[] { args ?? new object[0] });
        }
    }
}
