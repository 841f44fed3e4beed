/*
 * Models a process start outcome that also carries a startWorkflow flag, read from the same JSON
 * object the base Outcome is built from.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// An outcome of the process start, which also says whether the workflow starts on it.
    /// </summary>
    [Component(80021)]
    public class StartOutcome : Outcome
    {
        /// <summary>
        /// Hides the base parent with a member that JSON serialization skips; it holds the parent
        /// passed to the constructor.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public StartOutcome()
        {
        }

        public StartOutcome(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing or null startWorkflow property gives a null bool?, which becomes
                // false; with a null object the flag keeps its default, false.
                startWorkflow = (bool?)((dynamic)jsonObject).startWorkflow ?? false;
            }
        }

        public bool startWorkflow { get; set; }
    }
}
