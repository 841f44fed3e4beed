using System.ComponentModel.Composition;

namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// The "SU=label:user" token of workflow mail sent for a shared worklist item.
    /// </summary>
    [Export(typeof(ISharedUserDiscoverer))]
    public class SharedUserDiscoverer : MessageTokenDiscoverer, ISharedUserDiscoverer
    {
        public SharedUserDiscoverer() : base(@"\bSU=([^\s<>""&]+)") { }
    }
}
