using Newtonsoft.Json;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public partial class SmartObjectItem : ItemBase<SmartObjectItem, SmartObjectItemTypes>
    {
        /// <summary>
        /// Excluded from JSON so the owner reference is not serialized, which would otherwise pull
        /// the owning element into the output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectItem() : base()
        {
            // Sets up this item's own components.
            InitializeComponent();
        }

    }
}
