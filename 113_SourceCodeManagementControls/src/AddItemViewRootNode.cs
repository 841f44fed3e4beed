using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The root of the add item view: the categories of the model, then the uncategorised node that
    /// holds the items no category shows.
    /// </summary>
    public class AddItemViewRootNode : AddItemViewNodeBase
    {
        public AddItemViewRootNode(Model model) : base(model) { }

        /// <summary>
        /// The node of the items that no category shows.
        /// </summary>
        public AddItemViewUncategorisedNode UncategorisedNode { get; private set; }

        protected override void OnExpand()
        {
            base.OnExpand();
            if (Nodes.Count > 0)
                return;
            DeactivateModelEvents();
            try
            {
                var model = (Model)UnderlyingItem;
                UncategorisedNode = new AddItemViewUncategorisedNode(model);
                Nodes.Add(UncategorisedNode);
                foreach (MemberItemBase member in model.Members)
                {
                    var node = Model.CreateNode(this, member);
                    if (node == null)
                        continue;
                    var parent = node is AddItemViewCategoryNode ? (ViewModelNode)this : UncategorisedNode;
                    if (!parent.Nodes.Contains(node))
                        parent.Nodes.Add(node);
                }
            }
            finally
            {
                ActivateModelEvents();
            }
        }
    }
}
