/*
 * Base for depth-first walks over model items. Begin clears the previous run's state, stores the
 * root and an optional depth limit, and enters the explicit IVisitor.Visit. For each new item,
 * Visit pushes it on a stack whose depth is Level, records it in a visited set built with
 * Comparer, and calls the generic OnVisit hook, then the type-specific OnVisit overload, then
 * OnVisitCore. OnVisitCore calls the item's Accept, which calls Visit again for children, as
 * Method.OnAccept does. Within one run, an item already in the visited set is skipped.
 */
using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    public abstract class VisitorBase : IVisitor, IDisposable
    {
        /// <summary>
        /// Built once in the constructor with Comparer. An override of Comparer is therefore read
        /// before a derived constructor body runs and cannot rely on that class's fields.
        /// </summary>
        private HashSet<INamedItem> _visitedItems;

        protected IEnumerable<INamedItem> VisitedItems
        {
            get { return this._visitedItems; }
        }

        /// <summary>
        /// Holds the items currently being visited, from the root down to the current one; its
        /// count is Level.
        /// </summary>
        private Stack _stack;

        /// <summary>
        /// True only while Begin is running; a Begin call made during a run is ignored.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool _busy;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private INamedItem _root;

        /// <summary>
        /// Decides which items count as already visited; the default is EqualsIdComparer.Fast.
        /// </summary>
        protected virtual IEqualityComparer<INamedItem> Comparer
        {
            get { return EqualsIdComparer.Fast; }
        }

        /// <summary>
        /// -1 means no limit, because Level is never negative. The check runs before the push: with
        /// a limit of 1, the root is visited at Level 0 and each child sees Level 1 and is skipped.
        /// </summary>
        private int _limitLevel = -1;

        protected VisitorBase()
        {
            this._visitedItems = new HashSet<INamedItem>(this.Comparer);
            this._stack = new Stack();
            this._busy = false;
        }

        /// <summary>
        /// Starts a run with no depth limit.
        /// </summary>
        public virtual void Begin(INamedItem root)
        {
            this.Begin(root, -1);
        }

        /// <summary>
        /// Reset runs first so a new run does not skip items seen in an earlier one. The finally
        /// block clears the busy flag even when a hook throws. Root keeps its value after the run.
        /// </summary>
        public virtual void Begin(INamedItem root, int limitLevel)
        {
            if (this._busy)
            {
                return;
            }

            this.Reset();
            this._limitLevel = limitLevel;
            this._root = root;
            this._busy = true;
            try
            {
                ((IVisitor) this).Visit(root);
            }
            finally
            {
                this._busy = false;
            }
        }

        /// <summary>
        /// An override that does not call the base leaves the visited set and stack from the
        /// previous run in place.
        /// </summary>
        protected virtual void Reset()
        {
            this._visitedItems.Clear();
            this._stack.Clear();
        }

        protected bool Busy
        {
            get { return this._busy; }
        }

        protected INamedItem Root
        {
            get { return this._root; }
        }

        /// <summary>
        /// Counts the current item too, so hooks called for the root see Level 1.
        /// </summary>
        protected int Level
        {
            get { return this._stack.Count; }
        }

        /// <summary>
        /// Called for every visited item before the type-specific overload.
        /// </summary>
        protected virtual void OnVisit(INamedItem modelItem)
        {
        }

        /// <summary>
        /// Casts by ItemType, so each item's ItemType must match its concrete class, as Method,
        /// Parameter and Property return theirs. ItemType values without a case get only the
        /// generic OnVisit.
        /// </summary>
        private void OnVisitSpecific(INamedItem modelItem)
        {
            switch (modelItem.ItemType)
            {
                case ItemTypes.File:
                    this.OnVisit((FileItem) modelItem);
                    break;

                case ItemTypes.Model:
                    this.OnVisit((Model) modelItem);
                    break;

                case ItemTypes.PropertyReference:
                    this.OnVisit((PropertyRef) modelItem);
                    break;
                case ItemTypes.MethodReference:
                    this.OnVisit((MethodRef) modelItem);
                    break;
                case ItemTypes.ValueReference:
                    this.OnVisit((ValueRef) modelItem);
                    break;
                case ItemTypes.ParameterReference:
                    this.OnVisit((ParameterRef) modelItem);
                    break;
                case ItemTypes.ListOfTypeReference:
                    this.OnVisit((ListOfTypeRef) modelItem);
                    break;
                case ItemTypes.TypeReference:
                    this.OnVisit((TypeRef) modelItem);
                    break;

                case ItemTypes.ComplexType:
                    this.OnVisit((ComplexType) modelItem);
                    break;
                case ItemTypes.Method:
                    this.OnVisit((Method) modelItem);
                    break;
                case ItemTypes.Parameter:
                    this.OnVisit((Parameter) modelItem);
                    break;
                case ItemTypes.Property:
                    this.OnVisit((Property) modelItem);
                    break;
                case ItemTypes.FileReference:
                    this.OnVisit((FileItemRef) modelItem);
                    break;
                case ItemTypes.Variable:
                    this.OnVisit((Variable) modelItem);
                    break;
                case ItemTypes.VariableReference:
                    this.OnVisit((VariableRef) modelItem);
                    break;
                case ItemTypes.ModelReference:
                    this.OnVisit((ModelReference) modelItem);
                    break;
            }
        }

        protected virtual void OnVisit(Property item)
        {
        }

        protected virtual void OnVisit(Parameter item)
        {
        }

        protected virtual void OnVisit(ComplexType item)
        {
        }

        protected virtual void OnVisit(Method item)
        {
        }

        protected virtual void OnVisit(TypeRef item)
        {
        }

        protected virtual void OnVisit(ListOfTypeRef item)
        {
        }

        protected virtual void OnVisit(ParameterRef item)
        {
        }

        protected virtual void OnVisit(ValueRef item)
        {
        }

        protected virtual void OnVisit(MethodRef item)
        {
        }

        protected virtual void OnVisit(PropertyRef item)
        {
        }

        protected virtual void OnVisit(Model item)
        {
        }

        protected virtual void OnVisit(FileItem item)
        {
        }

        protected virtual void OnVisit(FileItemRef item)
        {
        }

        protected virtual void OnVisit(Variable item)
        {
        }

        protected virtual void OnVisit(ModelReference item)
        {
        }

        protected virtual void OnVisit(VariableRef item)
        {
        }

        /// <summary>
        /// The default throws NotSupportedException naming the item's runtime type.
        /// </summary>
        protected virtual void OnVisitUnknownItem(IModelItem item)
        {
            throw new NotSupportedException(string.Format(Resources.ErrorVisitableItemNotSupported, item.GetType().FullName));
        }

        /// <summary>
        /// lock(this) serializes visits across threads. Because Monitor is reentrant, the recursive
        /// Visit calls made from Accept on the same thread go through. The item is pushed even when
        /// already visited, and the finally block pops it so the stack stays balanced if a hook
        /// throws. The item is marked visited before its hooks run, so a cycle back to it stops
        /// there.
        /// </summary>
        void IVisitor.Visit(IVisitable item)
        {
            lock (this)
            {
                if (item == null)
                {
                    return;
                }

                var m = item as INamedItem;
                if (m == null)
                {
                    this.OnVisitUnknownItem(m);
                }
                else
                {
                    if (this.Level == this._limitLevel)
                    {
                        return;
                    }

                    try
                    {
                        this._stack.Push(item);
                        if (this.ShouldContinue() &&  !this._visitedItems.Contains(m))
                        {
                            this._visitedItems.Add(m);
                            this.OnVisit(m);
                            this.OnVisitSpecific(m);
                            this.OnVisitCore(m);
                        }
                    }
                    finally
                    {
                        this._stack.Pop();
                    }
                }
            }
        }

        /// <summary>
        /// Checked per item after the push, so Level includes that item. Returning false skips the
        /// item and its children and does not mark it visited, so it can still be visited later in
        /// the run.
        /// </summary>
        protected virtual bool ShouldContinue()
        {
            return true;
        }

        /// <summary>
        /// Performs the descent into children; an override that does not call the base stops the
        /// walk below this item.
        /// </summary>
        protected virtual void OnVisitCore(INamedItem modelItem)
        {
            modelItem.Accept(this);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the visited set, then drops the root, stack and set. Begin and Visit use these
        /// fields, so the visitor cannot run again after disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && this._visitedItems != null)
            {
                this._visitedItems.Clear();
            }
            this._root = null;
            this._stack = null;
            this._visitedItems = null;
        }
    }
}
