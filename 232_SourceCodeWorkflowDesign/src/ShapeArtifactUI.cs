/*
 * Holds the layout and look of one diagram artifact (colour, icon, template, port ids, path,
 * label, position and the ports on each of four sides), and writes it to and reads it from an
 * ISerializationInfo. OnSave lets the base write first, then adds only the values that are set.
 * Empty strings, a non-positive ComponentId and (0,0) points are left out, while the three flags
 * are written every time. OnLoad mirrors this by key and assigns a field only when its key exists,
 * so anything left out keeps the value it had before loading. The four port collections are
 * created once in the constructor and filled in place by OnLoad.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;




namespace SourceCode.Workflow.Design
{
    public class ShapeArtifactUI : K2Object
    {
        
        public string Color { get; set; }
        public int ComponentId { get; set; }
        public string Icon { get; set; }
        public string Template { get; set; }
        public bool ShowLabel { get; set; }
        /// <summary>
        /// FromPortId and ToPortId are plain strings; nothing in this class checks that they name a
        /// port in the side collections below.
        /// </summary>
        public string FromPortId { get; set; }
        public string ToPortId { get; set; }
        public string Path { get; set; }
        public bool CustomPath { get; set; }        
        public bool CustomLabelOffset { get; set; }
        /// <summary>
        /// LabelOffset, LabelLocation and Location are each saved as a pair of integer keys, and
        /// only when the point is not (0,0).
        /// </summary>
        public Point LabelOffset { get; set; }
        public Point LabelLocation { get; set; }
        public Point Location { get; set; }       
        public ShapePortDataCollection TopPortsData { get; set; }
        public ShapePortDataCollection LeftPortsData { get; set; }
        public ShapePortDataCollection BottomPortsData { get; set; }
        public ShapePortDataCollection RightPortsData { get; set; }

        public ShapeArtifactUI()
            : base()
        {
            // Each side list gets this object as parent; OnLoad reads into these same instances
            // rather than assigning new ones, so a collection swapped in before loading is the one
            // that receives the data.
            this.TopPortsData = new ShapePortDataCollection(this);
            this.LeftPortsData = new ShapePortDataCollection(this);
            this.BottomPortsData = new ShapePortDataCollection(this);
            this.RightPortsData = new ShapePortDataCollection(this);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Null and empty strings are both skipped, so an empty Color reloads as null on a new
            // instance.
            if (!string.IsNullOrEmpty(Color))
            {
                content.SetProperty("Color", Color);
            }
            if (!string.IsNullOrEmpty(Icon))
            {
                content.SetProperty("Icon", Icon);
            }
            if (!string.IsNullOrEmpty(Template))
            {
                content.SetProperty("Template", Template);
            }
            // Only positive ids are written; 0 or a negative id is dropped, and a new instance
            // reloads it as 0.
            if (ComponentId > 0)
            {
                content.SetProperty("ComponentId", ComponentId);
            }
            if (!string.IsNullOrEmpty(FromPortId))
            {
                content.SetProperty("FromPortId", FromPortId);
            }
            if (!string.IsNullOrEmpty(ToPortId))
            {
                content.SetProperty("ToPortId", ToPortId);
            }
            if (!string.IsNullOrEmpty(Path))
            {
                content.SetProperty("Path", Path);
            }
            // CustomPath, ShowLabel and CustomLabelOffset are always written, so false values are
            // stored explicitly.
            content.SetProperty("CustomPath", CustomPath);
            content.SetProperty("ShowLabel", ShowLabel);
            content.SetProperty("CustomLabelOffset", CustomLabelOffset);
            // Point.IsEmpty is true only when both coordinates are zero, so (0,0) is not written
            // while (0,5) is written as X=0, Y=5; a new instance still reloads (0,0) because that
            // is the default.
            if (!Location.IsEmpty)
            {
                content.SetProperty("X", Location.X);
                content.SetProperty("Y", Location.Y);
            }
            if (!LabelLocation.IsEmpty)
            {
                content.SetProperty("LabelX", LabelLocation.X);
                content.SetProperty("LabelY", LabelLocation.Y);
            }
            // These checks skip only a null collection; an empty one is still written, unlike
            // ShapeItemReference, which also skips empty lists.
            if (TopPortsData != null)
            {
                content.SetListProperty("TopPortsData", TopPortsData);
            }
            if (LeftPortsData != null)
            {
                content.SetListProperty("LeftPortsData", LeftPortsData);
            }
            if (BottomPortsData != null)
            {
                content.SetListProperty("BottomPortsData", BottomPortsData);
            }
            if (RightPortsData != null)
            {
                content.SetListProperty("RightPortsData", RightPortsData);
            }
            // Saved under its own LabelOffsetX/LabelOffsetY keys, separate from the LabelX/LabelY
            // keys used for LabelLocation.
            if (!LabelOffset.IsEmpty)
            {
                content.SetProperty("LabelOffsetX", LabelOffset.X);
                content.SetProperty("LabelOffsetY", LabelOffset.Y);                
            }

        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Each key is checked before reading, so values that OnSave skipped leave their fields
            // untouched instead of overwriting them.
            if (content.HasProperty("Color"))
            {
                Color = content.GetPropertyAsString("Color");
            }
            if (content.HasProperty("Icon"))
            {
                Icon = content.GetPropertyAsString("Icon");
            }
            if (content.HasProperty("Template"))
            {
                Template = content.GetPropertyAsString("Template");
            }
            if (content.HasProperty("ComponentId"))
            {
                ComponentId = content.GetPropertyAsInteger("ComponentId");
            }
            if (content.HasProperty("FromPortId"))
            {
                FromPortId = content.GetPropertyAsString("FromPortId");
            }
            if (content.HasProperty("ToPortId"))
            {
                ToPortId = content.GetPropertyAsString("ToPortId");
            }
            if (content.HasProperty("Path"))
            {
                Path = content.GetPropertyAsString("Path");
            }
            if (content.HasProperty("CustomPath"))
            {
                CustomPath = content.GetPropertyAsBoolean("CustomPath");
            }
            if (content.HasProperty("ShowLabel"))
            {
                ShowLabel = content.GetPropertyAsBoolean("ShowLabel");
            }
            if (content.HasProperty("CustomLabelOffset"))
            {
                CustomLabelOffset = content.GetPropertyAsBoolean("CustomLabelOffset");
            }
            // Either key alone is enough to rebuild the point; OnSave always writes X and Y
            // together, so saved data has both or neither.
            if (content.HasProperty("X") || content.HasProperty("Y"))
            {
                Location = new Point(content.GetPropertyAsInteger("X"), content.GetPropertyAsInteger("Y"));
            }
            if (content.HasProperty("LabelX") || content.HasProperty("LabelY"))
            {
                LabelLocation = new Point(content.GetPropertyAsInteger("LabelX"), content.GetPropertyAsInteger("LabelY"));
            }
            // GetListProperty reads into the existing collection passed in, not into a new one.
            if (content.HasProperty("TopPortsData"))
            {
                content.GetListProperty("TopPortsData", TopPortsData);
            }
            if (content.HasProperty("LeftPortsData"))
            {
                content.GetListProperty("LeftPortsData", LeftPortsData);
            }
            if (content.HasProperty("BottomPortsData"))
            {
                content.GetListProperty("BottomPortsData", BottomPortsData);
            }
            if (content.HasProperty("RightPortsData"))
            {
                content.GetListProperty("RightPortsData", RightPortsData);
            }
            if (content.HasProperty("LabelOffsetX") || content.HasProperty("LabelOffsetY"))
            {
                this.LabelOffset = new Point(content.GetPropertyAsInteger("LabelOffsetX"), content.GetPropertyAsInteger("LabelOffsetY"));                
            }
        }

        /// <summary>
        /// Sealed and returning null, so no derived class can expose a contained list through this
        /// member.
        /// </summary>
        protected sealed override IEnumerable ContainedList
        {
            get { return null; }
        }
    }
}
