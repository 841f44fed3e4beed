/*
 * A tree node for a Method. It is always hidden and is expanded as soon as it is activated. On
 * expansion it builds children for the return type, the typed references and the parameters. It
 * listens for CollectionChanged on the References and Parameters collections, and it detaches
 * those handlers while it rebuilds so that its own Nodes.Add calls trigger no change handling. Its
 * children are cleared on deactivation.
 */
namespace SourceCode.Management.Controls
{
    #region Namespaces.

    using System.Linq;
    using SourceCode.ComponentModel;

    #endregion

    internal class MethodNode : MemberItemNode
    {
        #region Members.

        private string _dataType;

        #endregion

        #region Properties.

        /// <summary>
        /// The setter raises a change notification only when the new string differs from the
        /// current one.
        /// </summary>
        public string DataType
        {
            get
            {
                return _dataType;
            }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }

        #endregion

        #region Constructors.

        public MethodNode(Method method) : base(method)
        {
            return;
        }
        #endregion

        #region Methods.

        /// <summary>
        /// CheckVisibility runs before Expand, so the node is hidden before any children are built.
        /// </summary>
        protected override void OnActivate()
        {
            base.OnActivate();

            // Check if the node is visible.
            CheckVisibility();

            // Expand the method.
            Expand();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();

            // Make sure all nodes gets removed if there are any at the time of at least deactivating the model.
            if (Nodes.Count > 0)
            {
                Nodes.Clear();
            }
        }

        /// <summary>
        /// The EventsActived check is read before the base call. Without it, a second activation
        /// would attach the handlers twice and each collection change would be handled twice.
        /// </summary>
        public override void ActivateModelEvents()
        {
            var method = (Method)UnderlyingItem;

            if (!EventsActived)
            {
                method.References.CollectionChanged += OnModelItemCollectionChanged;
                method.Parameters.CollectionChanged += OnModelItemCollectionChanged;
            }
            base.ActivateModelEvents();
        }

        /// <summary>
        /// Children are added in a fixed order: return type first, then references, then
        /// parameters. Each candidate is skipped if the factory returns null, if an equal node
        /// already exists, or if it would create a recursive chain back to this node.
        /// </summary>
        protected override void OnExpand()
        {
            // Deactive all events for model before doing anything to prevent to UI from firing CollectionChanged events.
            DeactivateModelEvents();

            var method = (Method)UnderlyingItem;

            TypeRef returnType = method.ReturnType;

            if (returnType != null)
            {
                ViewModelNode n1 = Model.CreateNode(this, returnType);

                if (n1 != null && !Nodes.Contains(n1) && !IsRecursiveItem(this, n1))
                {
                    Nodes.Add(n1);
                }
            }

            // Only references that implement ITypedItem get a child node. Other reference kinds
            // are ignored.
            foreach (RefBase reference in method.References)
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

            foreach (Parameter parameter in method.Parameters)
            {
                ViewModelNode n1 = Model.CreateNode(this, parameter);
                if (n1 != null && !Nodes.Contains(n1) && !IsRecursiveItem(this, n1))
                {
                    Nodes.Add(n1);
                }
            }

            // Activate all events for model again after everything has been done to track if anything was changed within the UI.
            ActivateModelEvents();
            base.OnExpand();
        }

        /// <summary>
        /// Handlers are removed only while EventsActived is set, which matches the guarded
        /// subscription in ActivateModelEvents.
        /// </summary>
        public override void DeactivateModelEvents()
        {
            var method = (Method)UnderlyingItem;

            if (EventsActived)
            {
                method.References.CollectionChanged -= OnModelItemCollectionChanged;
                method.Parameters.CollectionChanged -= OnModelItemCollectionChanged;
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
