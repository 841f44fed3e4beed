/*
 * Result of an upsert: the uploaded script id, the target service type Guid and the status.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Models
{
    using System;

    struct ScriptDetails {
        public Guid ScriptId { get; set; }
        public Guid ServiceTypeGuid { get; set; }
        public Status Status { get; set; }
    }
}
