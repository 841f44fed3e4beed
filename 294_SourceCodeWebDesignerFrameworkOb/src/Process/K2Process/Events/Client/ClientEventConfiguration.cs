/*
 * Declares a client event configuration, tagged as component 30010, that extends
 * EventConfiguration.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client {
    using Newtonsoft.Json;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

    [Component(30010)]
    public partial class ClientEventConfiguration : EventConfiguration {
        /// <summary>
        /// Redeclared with new and JsonIgnore so Newtonsoft.Json leaves parent out when serializing
        /// and deserializing this object.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public ClientEventConfiguration() {
            InitializeComponent();
        }
    }
}
