/*
 * Holds one workflow configuration for a list, including its folio XML, and defines equality over
 * all thirteen properties with null-safe comparisons. GetHashCode XORs the same thirteen fields,
 * using 0 for each null reference, so equal settings hash alike.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    [Serializable()]
    public class WorkflowSetting : STA.ISPWorkflowSetting, IEquatable<STA.ISPWorkflowSetting>
    {
        public string Name { get; set; }
        public Guid ListSettingId { get; set; }
        public Guid Id { get; set; }
        public STA.ISPList List { get; set; }
        public string WorkflowName { get; set; }
        public int Status { get; set; }
        public int StartType { get; set; }
        public string SiteURL { get; set; }
        public Guid ListID { get; set; }
        public string SmartObjectName { get; set; }
        public bool IsDocumentLibrary { get; set; }
        public string EditFormURL { get; set; }
        /// <summary>
        /// Compared with object.Equals; XElement does not override Equals, so two folios are equal
        /// only when they are the same element instance, not when their XML merely matches.
        /// </summary>
        public XElement Folio { get; set; }

        /// <summary>
        /// object.Equals makes each reference comparison null-safe: two nulls match and a single
        /// null does not. List, ListID and ListSettingId are all checked separately. List defers to
        /// the list's own Equals, such as SPList's check of id, title, site and entity type name.
        /// </summary>
        public bool Equals(STA.ISPWorkflowSetting workflowSetting)
        {
            if (workflowSetting == null)
            {
                return false;
            }

            bool condition1 = Id.Equals(workflowSetting.Id);
            bool condition2 = object.Equals(Name, workflowSetting.Name);
            bool condition3 = ListSettingId.Equals(workflowSetting.ListSettingId);
            bool condition4 = object.Equals(List, workflowSetting.List);
            bool condition5 = object.Equals(WorkflowName, workflowSetting.WorkflowName);
            bool condition6 = Status.Equals(workflowSetting.Status);
            bool condition7 = StartType.Equals(workflowSetting.StartType);
            bool condition8 = object.Equals(SiteURL, workflowSetting.SiteURL);
            bool condition9 = ListID.Equals(workflowSetting.ListID);
            bool condition10 = object.Equals(SmartObjectName, workflowSetting.SmartObjectName);
            bool condition11 = IsDocumentLibrary.Equals(workflowSetting.IsDocumentLibrary);
            bool condition12 = object.Equals(EditFormURL, workflowSetting.EditFormURL);
            bool condition13 = object.Equals(Folio, workflowSetting.Folio);

            return condition1 && condition2 && condition3 && condition4 && condition5 && 
                condition6 && condition7 && condition8 && condition9 && condition10 &&
                condition11 && condition12 && condition13;
        }

        /// <summary>
        /// Accepts any ISPWorkflowSetting implementation, reading only its interface members.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is STA.ISPWorkflowSetting && Equals(obj as STA.ISPWorkflowSetting);
        }

        /// <summary>
        /// XOR cancels equal inputs, so when Id and ListID hold the same Guid their hashes remove
        /// each other. This only makes collisions more likely; equal settings still get equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode() ^
                (Name == null ? 0 : Name.GetHashCode()) ^
                ListSettingId.GetHashCode() ^
                (List == null ? 0 : List.GetHashCode()) ^
                (WorkflowName == null ? 0 : WorkflowName.GetHashCode()) ^
                Status.GetHashCode() ^
                StartType.GetHashCode() ^
                (SiteURL == null ? 0 : SiteURL.GetHashCode()) ^
                ListID.GetHashCode() ^
                (SmartObjectName == null ? 0 : SmartObjectName.GetHashCode()) ^
                IsDocumentLibrary.GetHashCode() ^
                (EditFormURL == null ? 0 : EditFormURL.GetHashCode()) ^
                (Folio == null ? 0 : Folio.GetHashCode());
        }
    }
}
