using System;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// The tree of the deployment summary: the package, with the complex types it deploys, each with
    /// its deployment result, and after it the post-deployment step.
    /// </summary>
    internal class SummaryView : ViewModel
    {
        public SummaryView(IServiceProvider provider, IModel model) : base(provider, (IQueryContext)model, false) { }

        /// <summary>
        /// The node of the item the user may open once it is deployed.
        /// </summary>
        public ViewModelNode DefaultNode { get; set; }

        /// <summary>
        /// The node that shows the result of the post-deployment commands.
        /// </summary>
        public SummaryViewPostDeploymentNode PostDeploymentNode { get; set; }

        protected override ViewModelNode OnCreateNode(ViewModelNode parentNode, INamedItem underlyingItem)
        {
            var complexType = underlyingItem as ComplexType;
            return complexType != null ? new SummaryViewComplexTypeNode(complexType) : new SummaryViewNodeBase(underlyingItem);
        }
    }
}
