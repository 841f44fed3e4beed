/*
 * Holds one user's entry on a worklist item. It is written to or read from an ArchiveX as item ID,
 * user name, process instance ID, activity instance ID and status byte, in that order.
 */
using System;

namespace SourceCode.Workflow.Management
{
    [Serializable()]
    public class WorklistUser : Worklist.IArchiveXSerializable
    {
        public int WorklistItemID { get; set; }

        public string UserName { get; set; }

        public int ProcInstID { get; set; }

        public int ActInstID { get; set; }

        public WorklistItem.WorklistStatus Status { get; set; }

        #region { Serialization Methods (Save/Load) } 
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            ar.AddInt32(this.WorklistItemID);
            ar.AddString(this.UserName);
            ar.AddInt32(this.ProcInstID);
            ar.AddInt32(this.ActInstID);
            // Status goes out as one byte, for example Allocated as 2, the same encoding
            // WorklistItem uses.
            ar.AddByte((byte)this.Status);
        }

        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            this.WorklistItemID = ar.GetInt32();
            this.UserName = ar.GetString();
            this.ProcInstID = ar.GetInt32();
            this.ActInstID = ar.GetInt32();
            this.Status = (WorklistItem.WorklistStatus)ar.GetByte();
        }
        #endregion { Serialization Methods (Save/Load) }
    }
}
