/*
 * Keeps an ordered list of role definitions and writes or reads them as an Int32 count followed by
 * one role record each, the same layout GetAuthorizationRoleDefinitionCollection reads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.Authorization.Interfaces;
using SourceCode.Serialization;

namespace SourceCode.Authorization
{
    [DebuggerDisplay("Count = {Count}")]
    [DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
    public class AuthorizationRoleDefinitionCollection : IEnumerable<IAuthorizationRoleDefinition>
    {
        private List<IAuthorizationRoleDefinition> _items = new List<IAuthorizationRoleDefinition>();

        /// <summary>
        /// Only code in this assembly can create an instance, as the archive readers do.
        /// </summary>
        internal AuthorizationRoleDefinitionCollection() { }

        public int Count { get { return _items.Count; } }
        public IAuthorizationRoleDefinition this[int index] { get { return _items[index]; } }

        public void Add(IAuthorizationRoleDefinition item)
        {
            _items.Add(item);
        }

        public IEnumerator<IAuthorizationRoleDefinition> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        #endregion

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            ax.AddInt32(_items.Count);
            // Every item must be an AuthorizationRoleDefinition, because each one is cast to that
            // class to call its Save; any other implementation throws InvalidCastException.
            foreach (IAuthorizationRoleDefinition item in _items)
            {
                ((AuthorizationRoleDefinition)(object)item).Save(ax);
            }
        }

        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException(nameof(ax));
            // Clearing first makes Load replace the contents instead of appending to them; each
            // role is read into a new instance in archive order.
            _items.Clear();
            int count = ax.GetInt32();
            for (int i = 0; i < count; i++)
            {
                AuthorizationRoleDefinition item = new AuthorizationRoleDefinition();
                item.Load(ax);
                _items.Add(item);
            }
        }
    }
}
