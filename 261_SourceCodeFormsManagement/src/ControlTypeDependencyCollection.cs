namespace SourceCode.Forms.Management
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// The objects that depend on one control type.
    /// </summary>
    [DebuggerDisplay("Count = {Count}")]
    public sealed class ControlTypeDependencyCollection : IEnumerable<ControlTypeDependency>
    {
        private readonly List<ControlTypeDependency> _items = new List<ControlTypeDependency>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(ControlTypeDependency dependency)
        {
            _items.Add(dependency);
        }

        public IEnumerator<ControlTypeDependency> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
