/*
 * A workflow view named "ShapesView" that keeps per-item data, a serialized layout string and a
 * version number, and adds that layout to deployment. The layout name is built on first read from
 * the process GUID and the view name. Deployment adds the ViewLayout text to the package under
 * that name before the base prepares its own content. OnSave writes the item data when non-null,
 * the layout only when non-empty and the version every time, and OnLoad reads each back by key.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;




namespace SourceCode.Workflow.Design
{
    public class ShapesView : WorkflowView
    {

        private string _layoutName;



        public string ViewLayout { get; set; }


        public static string ViewName
        {
            get
            {
                return "ShapesView";
            }
        }


        /// <summary>
        /// When no name is set, the getter builds one and stores it in the base, so reading it has
        /// a side effect. For a process GUID g and the default name this gives "g-ShapesView", and
        /// any backslash becomes "-". Setting null or empty makes the next read rebuild it.
        /// </summary>
        public override string LayoutName
        {
            get
            {
                if (string.IsNullOrEmpty(_layoutName))
                {
                    _layoutName = String.Concat(Process.Guid, "-", this.Name).Replace("\\", "-");
                    base.LayoutName = _layoutName;
                }
                return base.LayoutName;
            }
            set
            {
                _layoutName = value;
                base.LayoutName = _layoutName;                
            }
        }                  

        protected override void OnPrepareForDeployment(DeploymentPackage package)
        {
            this.CreateDeploymentLayoutFile(package);
            base.OnPrepareForDeployment(package);           
        }

        /// <summary>
        /// Registers the layout as a resource in the Views group, named by LayoutName, so reading
        /// LayoutName here may generate that name.
        /// </summary>
        private void CreateDeploymentLayoutFile(DeploymentPackage package)
        {
            package.Resources.Add(new DeploymentPackageResource(ResourceGroups.Views, this.LayoutName, this.ViewLayout));
        }


        public ShapeViewItemDataCollection ItemData { get; set; }


        public int Version { get; set; }

        

        public ShapesView() : base()
        {
            Name = ViewName;
            ItemData = new ShapeViewItemDataCollection(this);
            Version = 1;
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (ItemData != null)
            {
                content.SetListProperty("ItemData", ItemData);
            }

            if (!String.IsNullOrEmpty(ViewLayout))
            {
                content.SetProperty("ViewLayout", ViewLayout);
            }

            content.SetProperty("Version", Version);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ItemData"))
            {
                content.GetListProperty("ItemData", ItemData);
            }
            if (content.HasProperty("ViewLayout"))
            {
                ViewLayout = content.GetPropertyAsString("ViewLayout");
            }
            if (content.HasProperty("Version"))
            {
                Version = content.GetPropertyAsInteger("Version");
            }
        }
    }
}
