/*
 * Describes a reference from a shape item to a named item. It carries a system name, two internal
 * ids, four string lists (object types, object names, service types, properties) and a list of
 * property references. The constructor creates all five lists with this object as parent, and
 * OnLoad fills them in place. OnSave writes the two ids every time, the system name only when
 * non-empty and each list only when it holds at least one entry. A reloaded item therefore keeps
 * its constructor-made empty lists for any list that was left out.
 */
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;




namespace SourceCode.Workflow.Design
{
    public class ShapeItemReference : ShapeItemBase
    {


        public string ItemReferenceSystemName { get; set; }

        /// <summary>
        /// An id of 0 is still saved, unlike ShapeArtifactUI.ComponentId, which skips non-positive
        /// values.
        /// </summary>
        public int SmartObjectReferenceInternalId { get; set; }

        public int SmartObjectMethodReferenceInternalId { get; set; }

        public ShapeItemStringCollection ObjectTypes { get; set;  }
     
        public ShapeItemStringCollection ObjectName { get; set; }

        public ShapeItemStringCollection ServiceTypes { get; set; }

        public ShapeItemStringCollection Properties { get; set; }

        /// <summary>
        /// Uses a collection type from another namespace, but it is saved and loaded the same way
        /// as the string lists.
        /// </summary>
        public SourceCode.Workflow.Design.Shapes.View.Collections.ShapeItemReferencePropertyReferences PropertyReferences { get; set; }
     

        public ShapeItemReference()
            : base()
        {
            ObjectTypes = new ShapeItemStringCollection(this);
            ObjectName = new ShapeItemStringCollection(this);
            ServiceTypes = new ShapeItemStringCollection(this);
            Properties = new ShapeItemStringCollection(this);
            PropertyReferences = new SourceCode.Workflow.Design.Shapes.View.Collections.ShapeItemReferencePropertyReferences(this);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(ItemReferenceSystemName))
            {
                content.SetProperty("ItemReferenceSystemName", ItemReferenceSystemName);
            }

            // Both ids are written even when 0, so a saved document always holds these two keys.
            content.SetProperty("SmartObjectReferenceInternalId", SmartObjectReferenceInternalId);
            content.SetProperty("SmartObjectMethodReferenceInternalId", SmartObjectMethodReferenceInternalId);

            // Empty lists are skipped as well as null ones: an ObjectTypes list with no entries
            // writes no ObjectTypes key, and OnLoad then leaves the list as it is.
            if (ObjectTypes != null && ObjectTypes.Count > 0)
            {
                content.SetListProperty("ObjectTypes", ObjectTypes);
            }

            if (ObjectName != null && ObjectName.Count > 0)
            {
                content.SetListProperty("ObjectName", ObjectName);
            }

            if (ServiceTypes != null && ServiceTypes.Count > 0)
            {
                content.SetListProperty("ServiceTypes", ServiceTypes);
            }
            if (Properties != null && Properties.Count > 0)
            {
                content.SetListProperty("Properties", Properties);
            }
            if (PropertyReferences != null && PropertyReferences.Count > 0)
            {
                content.SetListProperty("PropertyReferences", PropertyReferences);
            }
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Every read is guarded by HasProperty, so keys skipped by OnSave leave the field at
            // its current value.
            if (content.HasProperty("ItemReferenceSystemName"))
            {
                ItemReferenceSystemName = content.GetPropertyAsString("ItemReferenceSystemName");
            }

            if (content.HasProperty("SmartObjectReferenceInternalId"))
            {
                SmartObjectReferenceInternalId = content.GetPropertyAsInteger("SmartObjectReferenceInternalId");
            }

            if (content.HasProperty("SmartObjectMethodReferenceInternalId"))
            {
                SmartObjectMethodReferenceInternalId = content.GetPropertyAsInteger("SmartObjectMethodReferenceInternalId");
            }

            if (content.HasProperty("ObjectTypes"))
            {
                content.GetListProperty("ObjectTypes", ObjectTypes);
            }

            if (content.HasProperty("ObjectName"))
            {
                content.GetListProperty("ObjectName", ObjectName);
            }

            if (content.HasProperty("ServiceTypes"))
            {
                content.GetListProperty("ServiceTypes", ServiceTypes);
            }

            if (content.HasProperty("Properties"))
            {
                content.GetListProperty("Properties", Properties);
            }
            if (content.HasProperty("PropertyReferences"))
            {
                content.GetListProperty("PropertyReferences", PropertyReferences);
            }


        }
    }
}
