using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ProjectSystem;
using System.Collections.ObjectModel;
using SourceCode.Framework;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// Maintains a collection of <see cref="SourceCode.ProjectSystem.Reference"/> objects.
    /// </summary>
    public class ProjectReferenceCollection : ObservableCollection<Reference>
    {
        /// <summary>
        /// Null when the parameterless constructor is used; AddItem, RemoveItem and ClearItems then
        /// change only this list.
        /// </summary>
        private IReferenceContainer _referenceContainer;

        public ProjectReferenceCollection()
        {
            this.Clear();
        }

        public ProjectReferenceCollection(IReferenceContainer referencesContainer)
            :this()
        {
            _referenceContainer = referencesContainer;

            // The container's references are copied once here. Later changes made directly on the
            // container do not show up in this list.
            foreach (Reference reference in _referenceContainer.References)
            {
                Add(reference);
            }
        }

        /// <summary>
        /// Check to see if the list contains the specified <see cref="SourceCode.ProjectSystem.Reference"/>.
        /// </summary>
        /// <param name="reference"><see cref="SourceCode.ProjectSystem.Reference"/></param>
        /// <returns></returns>
        public bool Contains(Reference reference)
        {
            // Matching is by Name only, so two references with the same name but different
            // versions count as the same.
            return (Contains(reference.Name));
        }
        /// <summary>
        /// Check to see if the list contains a <see cref="SourceCode.ProjectSystem.Reference"/> with the specified name.
        /// </summary>
        /// <param name="fullName"><see cref="SourceCode.ProjectSystem.Reference.Name"/></param>
        /// <returns></returns>
        public bool Contains(String fullName)
        {
            // When a container is set this searches the container's references, not this list's items. CompareTo is
            // culture-sensitive and case-sensitive, so "System" and "system" do not match.
            if (_referenceContainer == null)
                return this.Any(item => item.Name.CompareTo(fullName) == 0);
            foreach (Reference item in _referenceContainer.References)
            {
                if (item.Name.CompareTo(fullName) == 0)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Add an item to the list
        /// </summary>
        /// <param name="reference"></param>
        public void AddItem(Reference reference)
        {
            if (_referenceContainer != null)
            {
                // The container is updated before this list so the two stay in step. There is no
                // duplicate check, so adding the same reference twice stores it twice.
                _referenceContainer.References.Add(reference);
            }
            Add(reference);
        }
        /// <summary>
        /// Remove an item from the list.
        /// </summary>
        /// <param name="reference"></param>
        public void RemoveItem(Reference reference)
        {
            if (_referenceContainer != null)
            {
                _referenceContainer.References.Remove(reference);
            }
            Remove(reference);
        }
        /// <summary>
        /// Clear all items in the list.
        /// </summary>
        public void ClearItems()
        {
            if (_referenceContainer != null)
            {
                _referenceContainer.References.Clear();
            }
            this.Clear();
        }
    }
}
