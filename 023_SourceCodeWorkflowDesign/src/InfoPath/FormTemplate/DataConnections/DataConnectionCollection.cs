using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Files;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections
{
    /// <summary>
    /// Represents data connection collection.
    /// </summary>
    public class DataConnectionCollection : DesignerNameCollection
    {
        #region Constructors (1)

        /// <summary>
        /// Accepts any IDataAdapter, both receive and submit, unlike the adapter and data object
        /// collections.
        /// </summary>
        public DataConnectionCollection(ISolution parent)
            : base(parent) { }

        #endregion Constructors

        #region Properties (2)

        /// <summary>
        /// Gets/Sets a data connection by using the index.
        /// </summary>
        public IDataAdapter this[int index]
        {
            get
            {
                return base[index] as IDataAdapter;
            }
            set
            {
                base[index] = value as IDesignerNameObject;
            }
        }
        /// <summary>
        /// Gets/Sets a data connection by using the index.
        /// </summary>
        public IDataAdapter this[string name]
        {
            get
            {
                return base[name] as IDataAdapter;
            }
            set
            {
                base[name] = value as IDesignerNameObject;
            }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (4) 

        /// <summary>
        /// Adds a data connection.
        /// </summary>
        /// <param name="item">The data connection.</param>
        /// <returns>The position of the new item in the collection.</returns>
        public int Add(IDataAdapter item)
        {
            // Listeners are told before the item is inserted, with the index it is about to take.
            // For example, with 3 items the new one is reported at 3.
            CollectionEventArgs c = new CollectionEventArgs(item, List.Count);
            OnItemAdding(c);
            return base.List.Add(item);
        }
        /// <summary>
        /// Checks whether the collection contains a data connection.
        /// </summary>
        /// <param name="name">The name of the data connection.</param>
        /// <returns>True or false.</returns>
        public bool Contains(string name)
        {
            // This is a name lookup through the indexer, so a name whose entry is not an
            // IDataAdapter also counts as absent.
            if (this[name] == null)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Gets the position of a data connection.
        /// </summary>
        /// <param name="name">The name of the data connection.</param>
        /// <returns>The position.</returns>
        public int IndexOf(string name)
        {
            // Returns -1 when the name is unknown, instead of letting List.IndexOf search for
            // null.
            if (this[name] == null)
                return -1;
            else
                return base.List.IndexOf(this[name]);
        }

        /// <summary>
        /// Removes a data connection from the collection.
        /// </summary>
        /// <param name="name">The name of the data connection.</param>
        public void Remove(string name)
        {
            // OnItemRemoving runs while the item is still in the list, so handlers can still reach
            // it and its parent.
            CollectionEventArgs c = new CollectionEventArgs(this[name], Parent);
            OnItemRemoving(c);

            base.List.Remove(this[name]);
        }

        #endregion Methods
    }
}
