/*
 * Keeps the current selection as a list of components and raises SelectionChanging and
 * SelectionChanged around each replacement of that list. SetSelectedComponents copies the supplied
 * collection into a new list. The query members (count, membership test, primary selection and the
 * selected collection) all read that list.
 */
using System;
using System.ComponentModel.Design;
using System.Collections;

namespace SourceCode.Management.Controls.Framework
{
    internal class SelectionService : ISelectionService, IDisposable
    {
        public event EventHandler SelectionChanged;

        public event EventHandler SelectionChanging;

        public int SelectionCount
        {
            get
            {
                return _selectedComponents.Count;
            }
        }

        private ArrayList _selectedComponents;

        private SelectionTypes _selectionType;

        private IServiceProvider _serviceProvider;

        public SelectionService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
            _selectedComponents = new ArrayList();
        }

        public bool GetComponentSelected(object component)
        {
            // Linear scan that calls each stored item's Equals with component, so the cost grows
            // with the size of the selection.
            IEnumerator enumerator = _selectedComponents.GetEnumerator();

            while (enumerator.MoveNext())
            {
                if (enumerator.Current.Equals(component))
                {
                    return true;
                }
            }

            return false;
        }

        public ICollection GetSelectedComponents()
        {
            // Returns the internal list itself, not a copy; a later SetSelectedComponents swaps in
            // a new list, so a reference taken earlier keeps the old selection.
            return _selectedComponents;
        }

        public object PrimarySelection
        {
            get
            {
                // The primary selection is the first element of the collection last passed in; for
                // example, setting {a, b} makes a primary.
                if (_selectedComponents.Count > 0)
                {
                    return _selectedComponents[0];
                }

                return null;
            }
        }

        public void SetSelectedComponents(ICollection components, SelectionTypes selectionType)
        {
            // Both events get null event args; Changing fires before the list is replaced, so its
            // handlers still see the old selection.
            if (this.SelectionChanging != null)
            {
                this.SelectionChanging(this, null);
            }

            _selectedComponents = new ArrayList(components);
            _selectionType = selectionType;

            if (this.SelectionChanged != null)
            {
                this.SelectionChanged(this, null);
            }
        }

        public void SetSelectedComponents(ICollection components)
        {
            // Uses SelectionTypes.Auto as the selection type.
            this.SetSelectedComponents(components, SelectionTypes.Auto);
        }

        public void Dispose()
        {
            if (_selectedComponents != null)
            {
                _selectedComponents.Clear();
            }

            _selectedComponents = null;
            _serviceProvider = null;
        }
    }
}
