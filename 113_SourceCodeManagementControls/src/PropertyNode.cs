/*
 * A tree node for a Property. It is always hidden and builds its children when it is activated,
 * not when it is expanded. The children are the return type, the value when that value is a typed
 * item, and the typed references. The node listens only to the References collection. Its Value
 * text is the property's value rendered as an expression string.
 */
namespace SourceCode.Management.Controls
{
    #region Namespaces.


    using SourceCode.ComponentModel;
    using SourceCode.Management.Controls.Framework;

    #endregion

    internal class PropertyNode : MemberItemNode
    {
        #region Members.

        private string _value;

        #endregion

        #region Properties.

        /// <summary>
        /// The private setter always raises a change notification, even when the string is
        /// unchanged.
        /// </summary>
        public string Value
        {
            get
            {
                return _value;
            }
            private set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        #endregion

        #region Constructors.

        public PropertyNode(Property property) : base(property)
        {
            return;
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Handlers are detached while the children are added and reattached at the end. Visibility
        /// is applied last, after the child list is complete.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            DeactivateModelEvents();

            var property = (Property)UnderlyingItem;

            TypeRef returnType = property.ReturnType;

            if (returnType != null)
            {
                ViewModelNode n1 = Model.CreateNode(this, returnType);

                if (n1 != null && !Nodes.Contains(n1) && !IsRecursiveItem(this, n1))
                {
                    Nodes.Add(n1);
                }
            }

            // A value that is not an ITypedItem, such as a plain literal, gets no child node and
            // appears only through the Value text.
            RefBase value = property.Value;
            if (value is ITypedItem)
            {
                ViewModelNode n2 = Model.CreateNode(this, value);

                if (n2 != null && !Nodes.Contains(n2) && !IsRecursiveItem(this, n2))
                {
                    Nodes.Add(n2);
                }
            }

            foreach (RefBase reference in property.References)
            {
                if (reference is ITypedItem)
                {
                    ViewModelNode n1 = Model.CreateNode(this, reference);
                    if (n1 != null && !Nodes.Contains(n1) && !IsRecursiveItem(this, n1))
                    {
                        Nodes.Add(n1);
                    }
                }
            }

            ActivateModelEvents();
            CheckVisibility();
        }

        /// <summary>
        /// Value is recomputed every time the properties are resolved, from the current property
        /// value through the default ExpressionVisitor.
        /// </summary>
        protected internal override void ResolveProperties()
        {
            base.ResolveProperties();

            var property = (Property)UnderlyingItem;

            Value = ExpressionVisitor.Default.GetExpressionString(property.Value);
        }

        /// <summary>
        /// Only References is tracked, so changes to Value or ReturnType do not trigger collection
        /// handling through this node.
        /// </summary>
        public override void ActivateModelEvents()
        {
            var property = (Property)UnderlyingItem;

            if (!EventsActived)
            {
                property.References.CollectionChanged += OnModelItemCollectionChanged;
            }
            base.ActivateModelEvents();
        }

        public override void DeactivateModelEvents()
        {
            var property = (Property)UnderlyingItem;
            if (EventsActived)
            {
                property.References.CollectionChanged -= OnModelItemCollectionChanged;
            }
            base.DeactivateModelEvents();
        }

        public override bool CanRemove
        {
            get
            {
                return false;
            }
        }

        protected internal override void CheckVisibility()
        {
            Visible = false;
        }

        #endregion
    }
}
