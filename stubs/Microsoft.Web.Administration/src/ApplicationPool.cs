// Stand-in for an IIS application pool: its name and the identity its worker process runs as.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public string Name => (string)Element.Attribute("name");

        public ManagedPipelineMode ManagedPipelineMode
        {
            get
            {
                var mode = (string)Element.Attribute("managedPipelineMode");
                return mode == null ? ManagedPipelineMode.Integrated : (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), mode);
            }
            set { Element.SetAttributeValue("managedPipelineMode", value); }
        }

        public string ManagedRuntimeVersion
        {
            get { return (string)Element.Attribute("managedRuntimeVersion") ?? "v4.0"; }
            set { Element.SetAttributeValue("managedRuntimeVersion", value); }
        }

        public bool AutoStart
        {
            get { return GetBoolean("autoStart", true); }
            set { Element.SetAttributeValue("autoStart", value); }
        }

        public bool Enable32BitAppOnWin64
        {
            get { return GetBoolean("enable32BitAppOnWin64", false); }
            set { Element.SetAttributeValue("enable32BitAppOnWin64", value); }
        }

        public ApplicationPoolRecycling Recycling => new ApplicationPoolRecycling(Child("recycling"));

        /// <summary>
        /// IIS does not run on these machines, so no worker process can be recycled.
        /// </summary>
        public ObjectState Recycle()
        {
            // Always throws in this stub, unlike Microsoft.Web.Administration, which recycles the
            // pool's worker processes and returns the pool's resulting state.
            throw new InvalidOperationException("The application pool '" + Name + "' has no running worker process: IIS is not running on this machine.");
        }

        public ApplicationPoolProcessModel ProcessModel => new ApplicationPoolProcessModel(Child("processModel"));
    }
}
