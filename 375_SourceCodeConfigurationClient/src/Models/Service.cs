/*
 * Describes one registered service instance: its id, node, port, running flag and last update,
 * kept as raw text rather than a parsed date.
 */
using System.Runtime.Serialization;
using RestSharp.Deserializers;

namespace SourceCode.Configuration.Client.Models
{
    [DataContract(Name = "Service")]
    public sealed class Service
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "node")]
        public string Node { get; set; }

        [DataMember(Name = "port")]
        public int Port { get; set; }

        [DataMember(Name = "isRunning")]
        public bool IsRunning { get; set; }

        [DataMember(Name = "lastUpdateDate")]
        public string LastUpdateDate { get; set; }

        /// <summary>
        /// The service type is read from the "serviceCategory" key, for both DataContract and
        /// RestSharp deserialization.
        /// </summary>
        [DataMember(Name = "serviceCategory")]
        [DeserializeAs(Name = "serviceCategory")]
        public ServiceType ServiceType { get; set; }
    }
}
