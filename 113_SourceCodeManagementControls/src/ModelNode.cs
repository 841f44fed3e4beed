/*
 * Forms the root node of a Model view. On activation it expands, chooses the view's default node
 * from a stored setting, and checks its visibility. Its children are the CategoryNodes created for
 * the model's members, followed by one UncategorisedNode. They are built only when the node has no
 * children and are cleared on deactivation. While model events are active, it listens to the
 * Members collection: it handles Add and Replace itself and passes every other change to the base
 * class.
 */
using System;
using System.Linq;
using S = SourceCode.Deployment.Management;
using SourceCode.ComponentModel;
using System.Collections.Specialized;
using SourceCode.Management.Controls.ModelViewNodes;

namespace SourceCode.Management.Controls
{
    internal class ModelNode : ModelViewNodeBase
    {
        public ModelNode(Model model)
            : base(model)
        {
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            Expand();
            LoadDefaultForm();
            CheckVisibility();
        }

        /// <summary>
        /// Reads the default form id from ModelProperties, or else from the saved settings, where
        /// it may be a numeric Id or a ComplexType UniqueName. For example, "42" gives Id 42.
        /// "Orders" fails TryParse, which leaves 0, so the ComplexType whose UniqueName is "Orders"
        /// supplies the Id.
        /// </summary>
        private void LoadDefaultForm()
        {
            {
                uint defaultFormId = 0;

                {
                    string settingValue = ((Model)this.UnderlyingItem).ModelProperties[Resources.DefaultPageSettingName];

                    // A ModelProperties value that is not a uint parses to 0, so no default node
                    // is set and the saved settings are not read.
                    if (settingValue != null)
                    {
                        uint.TryParse(settingValue, out defaultFormId);
                    }
                    else
                    {
                        var settings = ((Model)this.UnderlyingItem).LoadSettings();
                        if (settings.ContainsKey(Resources.DefaultPageSettingName)
                            &&
                            !uint.TryParse(settings[Resources.DefaultPageSettingName], out defaultFormId))
                        {
                            string valueToFind = settings[Resources.DefaultPageSettingName];
                            var form = ((Model)this.UnderlyingItem).OfType<ComplexType>().Where(x => x.UniqueName.Equals(valueToFind)).FirstOrDefault();
                            if (form != null)
                            {
                                defaultFormId = form.Id;
                            }
                        }
                    }
                }

                // Zero means no default. Otherwise the first view node for that Id becomes
                // DefaultNode, or null if the view has none.
                if (defaultFormId > 0)
                {
                    Model.DefaultNode = Model.FindNodesFromUnderlyingItemId(defaultFormId).FirstOrDefault();
                }
                else
                {
                    Model.DefaultNode = null;
                }
            }
        }

        protected override void OnExpand()
        {
            base.OnExpand();

            base.DeactivateModelEvents();

            Model underlyingModel = (Model)UnderlyingItem;
            // OnDeactivate clears the children, so each new activation builds them again here.
            if (Nodes.Count == 0)
            {
                foreach (MemberItemBase memberItem in underlyingModel.Members)
                {
                    ViewModelNode treeNode = Model.CreateNode(this, memberItem);
                    // Only CategoryNode results are added at the root, and other member nodes are
                    // left out.
                    if (treeNode != null
                        &&
                        !Nodes.Contains(treeNode)
                        &&
                        (treeNode is CategoryNode))
                    {
                        Nodes.Add(treeNode);
                    }
                }
                // One UncategorisedNode for the model is added after all the categories.
                var uncategorised = new UncategorisedNode(UnderlyingItem as Model);

                if (uncategorised != null && !Nodes.Contains(uncategorised))
                {
                    Nodes.Add(uncategorised);
                }
            }
            base.ActivateModelEvents();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            if (Nodes.Count > 0)
            {
                Nodes.Clear();
            }
        }

        public override void ActivateModelEvents()
        {
            Model underlyingModel = (Model)this.UnderlyingItem;
            // The handlers are attached only while EventsActived is false, and this runs before
            // the base call.
            if (!EventsActived)
            {
                underlyingModel.Members.CollectionChanging += new NotifyCollectionChangedEventHandler(OnMembers_CollectionChanging);
                underlyingModel.Members.CollectionChanged += new NotifyCollectionChangedEventHandler(OnModelItemCollectionChanged);
            }
            base.ActivateModelEvents();
        }

        public override void DeactivateModelEvents()
        {
            Model underlyingModel = (Model)this.UnderlyingItem;
            if (EventsActived)
            {
                // Removing a handler through a new delegate works because delegates are equal when
                // their target and method are equal.
                underlyingModel.Members.CollectionChanging -= new NotifyCollectionChangedEventHandler(OnMembers_CollectionChanging);
                underlyingModel.Members.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnModelItemCollectionChanged);
            }
            base.DeactivateModelEvents();
        }

        public override bool CanRemove
        {
            get
            {
                // The root model node can never be removed.
                return false;
            }
        }

        protected override void OnModelItemCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Only the first new item is turned into a node, and it is added only if it is
                    // a category.
                    var item = (INamedItem)e.NewItems[0];
                    var node = Model.CreateNode(this, item);
                    if (node != null && node is CategoryNode)
                    {
                        this.Nodes.Add(node);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    var categoryNode = Model.CreateNode(this, (INamedItem)e.NewItems[0]);
                    // Only categories can be replaced at the root; the replaced node is found by its
                    // underlying item among the root children.
                    if (!(categoryNode is CategoryNode))
                    {
                        throw new InvalidOperationException(Resources.ReplaceNonCategoryInCategorisedView);
                    }
                    // Finds the root child whose underlying item equals the first old item, using
                    // object.Equals.
                    int rootIndex = -1;
                    for (int i = 0; i < this.Nodes.Count; i++)
                    {
                        if (object.Equals(((ViewModelNode)this.Nodes[i]).UnderlyingItem, e.OldItems[0]))
                        {
                            rootIndex = i;
                            break;
                        }
                    }
                    if (categoryNode != null)
                    {
                        this.Nodes[rootIndex] = categoryNode;
                    }
                    else
                    {
                        this.Nodes[rootIndex] = null;
                    }
                    break;
                default:
                    base.OnModelItemCollectionChanged(sender, e);
                    break;
            }
        }
    }
}
