using System;
using System.Collections.Generic;
using System.Collections;

namespace SourceCode.SmartObjects.Client
{
	public class PropertyReferenceCollection : ReadOnlyCollectionBase, IDisposable
	{
		#region Constructors
		internal PropertyReferenceCollection()
		{
		}
		#endregion

		#region Properties
        public SmartProperty this[int index]
		{
			get
			{
                // The setter replaces the entry in place with no check on name or type; both
                // indexers go through it.
                return (SmartProperty)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}

        public SmartProperty this[string sysname]
        {
            get
            {
                // A null or empty name returns null, but an unknown name throws
                // KeyNotFoundException.
                if (string.IsNullOrEmpty(sysname))
                    return null;
                int i = GetItemIndexByName(sysname);
                if (i == -1)
                    throw new KeyNotFoundException(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorItemNotFound, sysname));
                return this[i];
            }
            set
            {
                int i = GetItemIndexByName(sysname);
                if (i == -1)
                    throw new KeyNotFoundException(String.Format(SourceCode.SmartObjects.Client.Properties.Resources.ErrorItemNotFound, sysname));
                this[i] = value;
            }
        }
		#endregion

		#region Methods
		public bool Contains(SmartProperty smartProperty)
		{
            return InnerList.Contains(smartProperty);
		}
        public bool Contains(string sysname)
        {
            if (GetItemIndexByName(sysname) != -1)
                return true;
            return false;
        }
		internal int GetItemIndexByName(string name)
		{
			int index = 0;
            foreach (SmartProperty o in InnerList)
			{
                // Names are matched ignoring case in the current culture. The first match wins if
                // names repeat.
                if (string.Compare(o.Name, name, true) == 0)
					return index;
				index++;
			}
			return -1;
		}
		internal int Add(SmartProperty item)
		{
            return InnerList.Add(item);
		}

        /// <summary>
		/// Remove an item
		/// </summary>
		internal void Remove(SmartProperty item)
		{
            InnerList.Remove(item);
		}
        /// <summary>
		/// Remove at index
		/// </summary>
		internal void RemoveAt(int index)
		{
            InnerList.RemoveAt(index);
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// References are rebuilt by name against the cloned objects, looking in the value
		/// properties first and then the cloned method's parameters. A name found in neither is
		/// dropped without notice.
		/// </summary>
		internal void RecreateReferences(SmartPropertyCollection valueProperties, SmartMethodBase clonedMethod, PropertyReferenceCollection propertyReferenceCollection)
		{
			foreach (SmartProperty p in propertyReferenceCollection)
			{
				int idx = -1;
				string name = p.Name;
				idx = valueProperties.GetIndexbyName(name);
				if (idx != -1)
					this.Add(valueProperties[idx]);
				else
				{
                    idx = clonedMethod.Parameters.GetIndexByName(name);
                    if (idx != -1)
                        this.Add(clonedMethod.Parameters[idx]);
				}
			}
		}
		#endregion

        #region IDisposable Members
        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly
        /// or indirectly by a user's code. Managed and unmanaged resources
        /// can be disposed.
        /// If disposing equals false, the method has been called by the 
        /// runtime from inside the finalizer and you should not reference 
        /// other objects. Only unmanaged resources can be disposed.
        /// </summary>
		protected virtual void Dispose(bool disposing)
		{
            if (disposing)
            {
                // Only clears the list. The referenced properties belong to other collections and
                // are not disposed here.
                InnerList.Clear();
            }
		}
		public virtual void Dispose()
		{
			Dispose(true);
			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
