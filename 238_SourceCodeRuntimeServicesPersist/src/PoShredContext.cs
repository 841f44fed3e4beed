/*
 * Holds the state of one Shred call. The controller's depth-first walk adds each object's result
 * here, while namespace scopes and frame marks track where the walk is. Resolve then evaluates the
 * pending results' predicates until all pass and returns the final result, with any variables
 * created along the way attached to it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SourceCode.ComponentModel;
using Res = SourceCode.Runtime.Services.PersistableObjects.Properties.Resources;

namespace SourceCode.Runtime.Services.PersistableObjects
{
    public sealed class PoShredContext : PoContextBase
    {
        #region Fields

        /// <summary>
        /// Keeps the first result registered for each object Guid. Later results for the same Guid
        /// do not replace it.
        /// </summary>
        private Dictionary<Guid, PoShredInformation>                                 _shreddedGuids      = new Dictionary<Guid, PoShredInformation>();
        private List<PoShredInformation>                                             _shreddedItems      = new List<PoShredInformation>();
        /// <summary>
        /// Results whose predicates have not yet passed, drained by Resolve.
        /// </summary>
        private List<PoShredInformation>                                             _outstanding        = new List<PoShredInformation>();
        /// <summary>
        /// Results added since they were last committed. _depthStack holds start marks into this
        /// list.
        /// </summary>
        private List<PoShredInformation>                                             _currentFrame       = new List<PoShredInformation>();

        private Stack<FormalNamespace>                                               _namespaceStack     = new Stack<FormalNamespace>();
        /// <summary>
        /// One information map per namespace scope. It runs parallel to _namespaceStack so that
        /// both are pushed and popped together.
        /// </summary>
        private Stack<Dictionary<Tuple<RuntimeTypeHandle, String>, Object>>          _contextStack       = new Stack<Dictionary<Tuple<RuntimeTypeHandle, String>, Object>>();
        private Stack<int>                                                           _depthStack         = new Stack<int>();

        private string                                                               _rootNamespace;

        /// <summary>
        /// Variables that CreateVariable shares by exact name. Resolve moves them onto the final
        /// complex type.
        /// </summary>
        private Dictionary<string, Variable>                                         _resultingVariables = new Dictionary<string, Variable>(StringComparer.Ordinal);
        #endregion

        #region Indexers

        public ModelItemBase this[Guid objectGuid]
        {
            get
            {
                PoShredInformation info;
                // A result counts as shredded only while its predicates pass. Otherwise the lookup
                // throws rather than returning a partial item.
                if (this._shreddedGuids.TryGetValue(objectGuid, out info) && info.EvaluatePredicates())
                {
                    return info.Result;
                }
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Res.ObjectNotShredded, objectGuid));
            }
        }
        #endregion

        #region Properties

        public FormalNamespace CurrentNamespace { get; private set; }

        #endregion

        #region .ctor()
        internal PoShredContext(PoExtenderControllerBase controller, String ns)
            : base(controller)
        {
            this._rootNamespace = ns;
            PushNamespace(FormalNamespace.Parse(ns));
        }
        #endregion

        #region Public Methods

        public bool IsPoShredded(Guid objectGuid)
        {
            PoShredInformation info;
            return this._shreddedGuids.TryGetValue(objectGuid, out info) && info.EvaluatePredicates();
        }

        public void ProvideInformation<T>(String name, T info)
        {
            var key = Tuple.Create(typeof(T).TypeHandle, name);
            // Writes to the innermost scope and overwrites an existing entry with the same type
            // and name. The constructor's scope guarantees there is one.
            this._contextStack.Peek()[key] = info;
        }

        public T GetInformation<T>(String name)
        {
            var key = Tuple.Create(typeof(T).TypeHandle, name);
            // A stack enumerates from the most recent push, so inner scopes shadow outer ones. The
            // key includes T, so the same name under different types stays separate.
            foreach (var map in this._contextStack)
            {
                object info;
                if (map.TryGetValue(key, out info))
                {
                    return (T)info;
                }
            }

            // A missing key yields default(T), not an error.
            return default(T);
        }
        #endregion

        #region Internal Methods

        internal void PushChildren()
        {
            // Records the current frame size as the start of a child's frame.
            this._depthStack.Push(this._currentFrame.Count);
        }

        internal void PopChildren()
        {
            this._depthStack.Pop();
        }

        internal void PushNamespace(FormalNamespace ns)
        {
            if (ns == null)
                throw new ArgumentNullException("ns");
            // Before the first push CurrentNamespace is null, so popping the constructor's scope
            // would restore null.
            this._namespaceStack.Push(this.CurrentNamespace);
            this._contextStack.Push(new Dictionary<Tuple<RuntimeTypeHandle, String>, Object>());
            this.CurrentNamespace = ns;
        }

        internal void PopNamespace()
        {
            this.CurrentNamespace = this._namespaceStack.Pop();
            this._contextStack.Pop();
        }

        /// <summary>
        /// Removes and returns, in order, the results added since the latest mark, or all of them
        /// when there is no mark. For example, with five entries and a mark of 2, entries 2–4 are
        /// returned and two remain.
        /// </summary>
        internal IEnumerable<PoShredInformation> CommitFrame()
        {
            if (this._currentFrame.Count == 0)
                return Enumerable.Empty<PoShredInformation>();

            int depth = 0;
            if (this._depthStack.Count != 0)
            {
                depth = this._depthStack.Peek();
            }

            var frame = new List<PoShredInformation>();

            int count = this._currentFrame.Count;
            for (int x = depth; x < count; x++)
            {
                // Each removal shifts the next item down to the mark index, so the same index is
                // read each time.
                frame.Add(this._currentFrame[depth]);
                this._currentFrame.RemoveAt(depth);
            }

            return frame;
        }

        internal void Add(PoShredInformation info)
        {
            if (info.PoObject.Guid.HasValue)
            {
                if (!this._shreddedGuids.ContainsKey(info.PoObject.Guid.Value))
                {
                    this._shreddedGuids.Add(info.PoObject.Guid.Value, info);
                }
            }
            this._shreddedItems.Add(info);
            this._outstanding.Add(info);
            this._currentFrame.Add(info);
        }

        internal ModelItemBase Resolve()
        {
            PoShredInformation success = null;

            // Repeats passes because a predicate may depend on other results that pass only later.
            // A pass that removes nothing means no further progress is possible, so resolution
            // fails with null.
            while (this._outstanding.Count > 0)
            {
                int initialCount = this._outstanding.Count;
                for (int x = 0; x < this._outstanding.Count; x++)
                {
                    var info = this._outstanding[x];
                    if (info.EvaluatePredicates())
                    {
                        success = info;
                        this._outstanding.RemoveAt(x);
                        // Steps back so the item that shifted into the removed slot is not
                        // skipped.
                        x--;
                    }
                }

                if (this._outstanding.Count == initialCount)
                {
                    return null;
                }
            }

            // The last result to pass, in list order, is taken as the overall result and checked
            // once more. An empty context ends with null.
            if (success == null || !success.EvaluatePredicates())
            {
                return null;
            }

            var ct = success.Result as ComplexType;
            if (ct != null)
            {
                foreach (var variable in this._resultingVariables.Values)
                {
                    // Variables go to the result only if it is a complex type. The list is cleared
                    // so a later Resolve does not add them twice.
                    ct.Members.Add(variable);
                }
                this._resultingVariables.Clear();
            }

            return success.Result;
        }
        #endregion

        #region Variables
        public VariableRef CreateVariable(String name, TypeRef returnType, ValueRef defaultValue)
        {
            Variable var;
            // The first call for a name fixes its type and default. Later calls with the same name
            // return a reference to that variable and ignore their arguments.
            if (!this._resultingVariables.TryGetValue(name, out var))
            {
                this._resultingVariables.Add(name, var = new Variable(name, this._rootNamespace, returnType, defaultValue));
            }
            return var.GetReference();
        }
        #endregion
    }
}
