/*
 * Sync progress states. Each carries a Description attribute whose text matches its member name,
 * and Pending is the zero default.
 */
using System.ComponentModel;

namespace SourceCode.Powershell.GatewayMicro.Net.Badger
{
    public enum SyncProgressStatus
    {
        [Description("Pending")]
        Pending,

        [Description("Active")]
        Active,
        
        [Description("Complete")]
        Complete,
        
        [Description("Cancelled")]
        Cancelled,
        
        [Description("Failed")]
        Failed,
        
        [Description("Abandoned")]
        Abandoned
    }
}
