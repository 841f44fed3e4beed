/*
 * Holds the URL from which the connector's script content is downloaded.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Models
{
    [System.Serializable]
    struct Resources
    {
        public string Definition { get; set; }
    }
}
