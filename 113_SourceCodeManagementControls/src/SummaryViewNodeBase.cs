using System.Linq;
using SourceCode.ComponentModel;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// A node of the deployment summary, which shows the result its item's deployment had.
    /// </summary>
    internal class SummaryViewNodeBase : ViewModelNode
    {
        public SummaryViewNodeBase() : this(null) { }

        public SummaryViewNodeBase(INamedItem underlyingItem) : base(underlyingItem)
        {
            if (underlyingItem != null)
                Name = underlyingItem.Name;
        }

        /// <summary>
        /// The result of the item's deployment, null until it has one.
        /// </summary>
        public DeploymentResult DeploymentResult { get; private set; }

        /// <summary>
        /// The model's root node holds the package node and then the post-deployment node; the
        /// package node holds the complex types the package deploys.
        /// </summary>
        protected override void OnExpand()
        {
            base.OnExpand();
            var model = UnderlyingItem as Model;
            if (model == null || Nodes.Count > 0)
                return;
            if (Parent == null)
            {
                Nodes.Add(Model.CreateNode(this, model));
                Nodes.Add(new SummaryViewPostDeploymentNode((SummaryView)Model));
                return;
            }
            foreach (var complexType in model.Members.OfType<ComplexType>().Where(x => !x.Exclude))
                Nodes.Add(Model.CreateNode(this, complexType));
        }

        /// <summary>
        /// Shows that the item is being deployed.
        /// </summary>
        public void SetBusyDeployingStatus()
        {
            StatusImage = UIModelConstants.BusyDeployingImage;
        }

        /// <summary>
        /// Keeps the result and shows its status.
        /// </summary>
        public virtual void SetDeploymentResult(DeploymentResult result)
        {
            DeploymentResult = result;
            switch (result.Result)
            {
                case DeploymentResultStatus.Success:
                    StatusImage = UIModelConstants.ConflictReadyImage;
                    break;
                case DeploymentResultStatus.Fail:
                    StatusImage = UIModelConstants.ConflictErrorImage;
                    break;
                default:
                    StatusImage = UIModelConstants.ClearImage;
                    break;
            }
        }
    }
}
