/*
 * Exposes a workflow client Process through the IProcess interface, reading the folder, names and
 * IDs from the wrapped object each time a getter runs.
 */
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    public class ProcessWrapper : IProcess
    {
        internal Process Process { get; set; }

        /// <summary>
        /// Leaves Process null, so reading any property before Process is set throws
        /// NullReferenceException.
        /// </summary>
        public ProcessWrapper()
        {
        }

        public ProcessWrapper(Process process)
        {
            Process = process;
        }

        public string Folder { get => Process.Folder; set => throw new System.NotImplementedException(); }
        public string FullName { get => Process.FullName; set => throw new System.NotImplementedException(); }
        public string Name { get => Process.Name; set => throw new System.NotImplementedException(); }
        /// <summary>
        /// The IDs are returned as ValueType, so callers get them boxed and must unbox them to use
        /// their numeric value.
        /// </summary>
        public System.ValueType ProcID { get => Process.ProcID; set => throw new System.NotImplementedException(); }
        public System.ValueType ProcSetID { get => Process.ProcSetID; set => throw new System.NotImplementedException(); }
    }
}
