/*
 * Describes one port on a shape side: an id, a label with its display flags and position, and the
 * lists of incoming and outgoing link references. OnSave writes the base data, then the id and
 * label only when non-empty and the three label flags every time. It writes the label position
 * only when it is not (0,0), and both link lists whenever they are non-null, even if empty. OnLoad
 * reads back each key that exists and fills the two link lists in place, leaving absent values
 * unchanged.
 */
using System.Drawing;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;




namespace SourceCode.Workflow.Design
{
    public class ShapePort : ShapeItemBase
    {
        public string PortId { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// ShowLabel and HideLabel are independent flags; this class does not keep them opposite,
        /// so both can be true at once.
        /// </summary>
        public bool ShowLabel { get; set; }

        public bool HideLabel { get; set; }

        public bool LabelRightAligned { get; set; }

        public ShapeItemStringCollection IncomingLinkReferences { get; set; }

        public ShapeItemStringCollection OutgoingLinkReferences { get; set; }

        public Point LabelLocation { get; set; }

        public ShapePort()
            : base()
        {
            // Both lists take this port as parent and are later filled in place by OnLoad.
            IncomingLinkReferences = new ShapeItemStringCollection(this);
            OutgoingLinkReferences = new ShapeItemStringCollection(this);
            
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(PortId))
            {
                content.SetProperty("PortId", PortId);
            }
            if (!string.IsNullOrEmpty(Label))
            {
                content.SetProperty("Label", Label);
            }
            content.SetProperty("ShowLabel", ShowLabel);
            content.SetProperty("HideLabel", HideLabel);
            content.SetProperty("LabelRightAligned", LabelRightAligned);
            // Uses the same LabelX and LabelY keys as ShapeArtifactUI, so a point of (0,3) is
            // written as LabelX=0, LabelY=3 while (0,0) is skipped.
            if (!LabelLocation.IsEmpty)
            {
                content.SetProperty("LabelX", LabelLocation.X);
                content.SetProperty("LabelY", LabelLocation.Y);
            }
            if (IncomingLinkReferences != null)
            {
                content.SetListProperty("IncomingLinkReferences", IncomingLinkReferences);
            }

            if (OutgoingLinkReferences != null)
            {
                content.SetListProperty("OutgoingLinkReferences", OutgoingLinkReferences);                
            }

        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("PortId"))
            {
                PortId = content.GetPropertyAsString("PortId");
            }
            if (content.HasProperty("Label"))
            {
                Label = content.GetPropertyAsString("Label");
            }
            // The flags are read in a different order than OnSave writes them; each one is looked
            // up by its key.
            if (content.HasProperty("HideLabel"))
            {
                HideLabel = content.GetPropertyAsBoolean("HideLabel");
            }
            if (content.HasProperty("LabelRightAligned"))
            {
                LabelRightAligned = content.GetPropertyAsBoolean("LabelRightAligned");
            }
            if (content.HasProperty("ShowLabel"))
            {
                ShowLabel = content.GetPropertyAsBoolean("ShowLabel");
            }
            if (content.HasProperty("LabelX") || content.HasProperty("LabelY"))
            {
                LabelLocation = new Point(content.GetPropertyAsInteger("LabelX"), content.GetPropertyAsInteger("LabelY"));
            }
            if (content.HasProperty("IncomingLinkReferences"))
            {
                content.GetListProperty("IncomingLinkReferences", IncomingLinkReferences);
            }
            if (content.HasProperty("OutgoingLinkReferences"))
            {
                content.GetListProperty("OutgoingLinkReferences", OutgoingLinkReferences);
            }
        }
    }
}
