using System.Configuration;

namespace SourceCode.SmartObjects.Configuration
{
    /// <summary>
    /// Configuration Element for one event recorder of the SmartObjects runtime
    /// </summary>
    public class EventRecorderConfigurationElement : ConfigurationElement
    {
    }
}
