using System;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.ProjectSystem;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Represents a collection of Extender Projects.
    /// </summary>
    public class ExtenderProjectCollection : PersistableObjectCollectionBase<Process, ExtenderProject>, ISubProjectCollection
    {
        /// <summary>
        /// Represents a collection of Extender Projects.
        /// </summary>
        /// <param name="project"> The parent project of this collection. </param>
        public ExtenderProjectCollection(Process project)
            : base(project)
        {
        }

        #region Implementation of ISubProjectCollection

        /// <summary>
        /// The casts throw InvalidCastException when the item is not an ExtenderProject.
        /// </summary>
        int ISubProjectCollection.Add(ISubProject item)
        {
            return Add((ExtenderProject)item);
        }

        void ISubProjectCollection.Remove(ISubProject item)
        {
            Remove((ExtenderProject)item);
        }

        void ISubProjectCollection.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// Gets the <see cref="ExtenderProject"/> item at a particular index within the collection.
        /// </summary>
        ISubProject ISubProjectCollection.this[int index]
        {
            get { return this[index]; }
        }

        /// <summary>
        /// Gets the <see cref="ExtenderProject"/> item with a particular name within the collection.
        /// </summary>
        ISubProject ISubProjectCollection.this[string name]
        {
            get { return this[name]; }
        }

        /// <summary>
        /// Determines whether a particular object is within the collection.
        /// </summary>
        /// <param name="item"> The object to find in the collection. </param>
        /// <returns>Returns true if the object is in the collection, otherwise false.</returns>
        bool ISubProjectCollection.Contains(ISubProject item)
        {
            return Contains((ExtenderProject)item);
        }

        /// <summary>
        /// Determines whether an object with a particular name is within the collection.
        /// </summary>
        /// <param name="name"> The name of the object to find in the collection. </param>
        /// <returns>Returns true if the object is in the collection, otherwise false.</returns>
        bool ISubProjectCollection.Contains(string name)
        {
            return Contains(name);
        }

        #endregion

        #region Overrides of PersistableObjectCollectionBase<Process,ExtenderProject>

        /// <summary>
        /// Determines whether a particular object is within the collection.
        /// </summary>
        /// <param name="item"> The object to find in the collection. </param>
        /// <returns>Returns true if the object is in the collection, otherwise false.</returns>
        public override bool Contains(ExtenderProject item)
        {
            // Membership is decided by name, not by reference, so a different instance with the
            // same name counts as contained.
            return Contains(item.Name);
        }

        /// <summary>
        /// Adds a <see cref="T:SourceCode.Workflow.Authoring.ExtenderProject"/> to the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/>. 
        /// </summary>
        /// <param name="item">The <see cref="T:SourceCode.Workflow.Authoring.ExtenderProject"/> item to add to the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/>.</param>
        /// <returns>The position into which the new element was inserted.</returns>
        public override int Add(ExtenderProject item)
        {
            // Add and Insert enforce the same rule: the name must be non-empty and unique without
            // regard to case, so "Proj" is refused when "PROJ" already exists.
            if (string.IsNullOrEmpty(item.Name))
            {
                throw new Exception(Resources.ErrorExtenderProjectNameCannotBeNull);
            }

            // The null check can never fail after the IsNullOrEmpty test above.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
            }

            return base.Add(item);
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/>.</param>
        /// <returns>The index of <paramref name="item"/> if found in the list; otherwise, -1.</returns>
        public override int IndexOf(ExtenderProject item)
        {
            // The index is found by name, so it gives the position of any item whose name matches,
            // even when that item is not this instance.
            return GetItemIndexByName(item.Name);
        }

        /// <summary>
        /// Inserts an <see cref="T:SourceCode.Workflow.Authoring.ExtenderProject"/> into the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param><param name="item">The <see cref="T:SourceCode.Workflow.Authoring.ExtenderProject"/> to insert.</param>
        public override void Insert(int index, ExtenderProject item)
        {
            if (string.IsNullOrEmpty(item.Name))
            {
                throw new Exception(Resources.ErrorExtenderProjectNameCannotBeNull);
            }

            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
            }

            base.Insert(index, item);
        }

        /// <summary>
        /// Determines the index of a specific named item in the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/>.
        /// </summary>
        /// <param name="name">The name of the item to locate in the <see cref="T:SourceCode.Workflow.Authoring.ExtenderProjectCollection"/>.</param>
        /// <returns>The index of the named item if found in the list; otherwise, -1.</returns>
        protected override int GetItemIndexByName(string name)
        {
            // This is a linear scan comparing names without regard to case; it returns the first
            // match, or -1 when there is none.
            for (int index = 0; index < InnerList.Count; ++index)
            {
                if (String.Compare(((ExtenderProject)InnerList[index]).Name, name, true) == 0)
                {
                    return index;
                }
            }
            return -1;
        }

        #endregion
    }

    /// <summary>
    /// Provides data for the delete command processing event.
    /// </summary>
    public class DeleteCommandEventArgs : ViewCommandEventArgs
    {
        QueryCommandResult _result;
        List<K2Object> _unableToDelete;

        /// <summary>
        /// Creates a new instance of the <see cref="DeleteCommandEventArgs"/> class.
        /// </summary>
        public DeleteCommandEventArgs(System.ComponentModel.Design.CommandID commandID, List<SourceCode.Workflow.Authoring.K2Object> unableToDelete) : base(commandID) 
        { 
            // The result is Unsupported until a handler sets another value.
            _result = QueryCommandResult.Unsupported;
            _unableToDelete = unableToDelete;
        }

        /// <summary>
        /// Gets the objects we were not able to delete.
        /// </summary>
        public List<SourceCode.Workflow.Authoring.K2Object> UnableToDeleteObjects { get { return _unableToDelete; } }

        /// <summary>
        /// Gets or sets the query result.
        /// </summary>
        public QueryCommandResult Result
        {
            get { return _result; }
            set { _result = value; }
        }
    }
}
