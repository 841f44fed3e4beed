using System.ComponentModel.Composition;

namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// The "SN=123_45" token of workflow mail.
    /// </summary>
    [Export(typeof(ISerialNumberDiscoverer))]
    public class SerialNumberDiscoverer : MessageTokenDiscoverer, ISerialNumberDiscoverer
    {
        public SerialNumberDiscoverer() : base(@"\bSN=(\d+_\d+)") { }
    }
}
