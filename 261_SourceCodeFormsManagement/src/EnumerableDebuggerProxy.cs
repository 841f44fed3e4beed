/*
 * Gives the debugger a flattened view of a collection. The collections in this document name this
 * class in their DebuggerTypeProxy attribute, so the debugger shows this proxy's Items array
 * instead of the collection's own fields. Each constructor rejects null and keeps a reference to
 * the collection. Items walks that collection again on every evaluation and copies what it yields
 * into an array. The only state is the stored reference, and no call order is needed beyond
 * construction.
 */
namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;

    using SourceCode.Forms.Management.Filters;

    class EnumerableDebuggerProxy
    {
        /// <summary>
        /// The collection being displayed, held by reference, so later changes to it appear the
        /// next time Items is evaluated.
        /// </summary>
        IEnumerable _enumerable;

        #region Constructors and Destructor

        /// <summary>
        /// General constructor for any non-generic enumerable; every typed overload below does
        /// exactly the same two steps.
        /// </summary>
        public EnumerableDebuggerProxy(IEnumerable enumerable)
        {
            // A null target would make the foreach in Items throw when the debugger evaluates it,
            // so it is rejected here at construction instead.
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            _enumerable = enumerable;
        }

        /// <summary>
        /// Each typed overload takes one concrete collection type, throws on null and stores the
        /// reference unchanged. By C# overload resolution, a call passing one of these types binds
        /// to its own overload rather than the IEnumerable one.
        /// </summary>
        public EnumerableDebuggerProxy(ControlTypeInfoCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ControlTypeDataTypeInfoCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ControlTypeEventInfoCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ControlTypeMethodCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ControlTypeMethodParameterCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(FormInfoCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(FormParameterCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(PropertyCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(SettingCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(StateCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ThemeCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ValidationPatternCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ViewInfoCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(ExpressionCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(FunctionCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(FunctionParameterCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(GrouperCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(LogicalExpressionCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }

        public EnumerableDebuggerProxy(SorterCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }


        public EnumerableDebuggerProxy(FontCollection enumerable)
        {
            if (enumerable == null) throw new ArgumentNullException(nameof(enumerable));

            this._enumerable = enumerable;
        }
        #endregion Constructors and Destructor

        #region Debugger Methods

        /// <summary>
        /// RootHidden makes the debugger drop the Items node itself and list the array elements
        /// directly under the collection, so a collection holding three strings shows as three
        /// rows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        public Object[] Items
        {
            get
            {
                // Built anew on each read; nothing is cached between evaluations, so the view
                // always matches the collection's current contents.
                List<Object> list = new List<object>();

                // Elements keep the order in which the collection's enumerator yields them; for a
                // List-backed collection such as ControlTypeEventInfoCollection that is index
                // order.
                foreach (Object item in this._enumerable)
                {
                    list.Add(item);
                }

                // An empty collection yields a zero-length array, which the debugger shows as no
                // rows.
                return list.ToArray();
            }
        }

        #endregion Debugger Methods
    }
}
