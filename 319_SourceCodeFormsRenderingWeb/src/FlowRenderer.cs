/*
 * Turns a flow layout's items (line breaks, spaces, plain controls and nested flow, grid or
 * section layouts) into ASP.NET output in two ways. RenderControl writes markup for each item
 * straight to the writer. In Design state it wraps each plain control in draggable, resizable
 * panels. CreateChildControls walks the same item list and adds the resolved controls to this
 * control's Controls collection, giving each an ID made from the view Guid found in the naming
 * container's client ID and the control's own Guid. Both paths resolve control instances through
 * ControlUtils, apply properties and styles through Renderer, and push this control's parent
 * enabled, visible and read-only flags down to each child; FlowLayout must be set before either
 * runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Management;
using WebContr = System.Web.UI.WebControls;
using Controls = SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Rendering.Web
{
    /// <summary>
    /// Implementing IFlowLayoutControl lets a parent renderer hand this control a FlowLayout, the
    /// same way this class hands nested flow layouts to the controls it resolves; INamingContainer
    /// makes the IDs of added children unique under this control.
    /// </summary>
    public class FlowRenderer : BaseControl, IFlowLayoutControl, Controls::IControl, System.Web.UI.INamingContainer
    {
        #region Constructor

        /// <summary>
        /// Name, FriendlyName and StyleSheetName all use the same fixed value.
        /// </summary>
        public FlowRenderer()
        {
            Name = "FlowLayoutRenderer";
            FriendlyName = "FlowLayoutRenderer";
            StyleSheetName = "FlowLayoutRenderer";
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Source of the items walked by RenderControl and CreateChildControls; both read Items
        /// without a null check, so it has to be assigned first.
        /// </summary>
        public FlowLayout FlowLayout
        {
            get; set;
        }

        #endregion

        #region Render

        public override void RenderControl(System.Web.UI.HtmlTextWriter writer)
        {
            //Call the base RederControl
            base.RenderControl(writer);

            // Only Design and Run produce item markup; any other state leaves just the base
            // control's output.
            if(State == ControlState.Design || State == ControlState.Run)
            {
                //render each of the flow items
                foreach(var item in FlowLayout.Items)
                {
                    switch(item.ItemType)
                    {
                        // The Run markup adds the clearFloatFix class, while the Design markup
                        // carries a layouttype attribute naming the item kind.
                        case FlowItemType.Break:
                            new System.Web.UI.WebControls.Literal()
                            {
                                Text = State == ControlState.Run ? "<div class='line-break clearFloatFix'>&nbsp;</div>" : "<div layouttype='line-break' class='line-break'>&nbsp;</div>"
                            }.RenderControl(writer);

                            break;
                        // Same split as the break: plain span in Run, span tagged with layouttype
                        // and a class in Design.
                        case FlowItemType.Space:
                            new System.Web.UI.WebControls.Literal()
                            {
                                Text = State == ControlState.Run ? "<span>&nbsp;</span>" : "<span layouttype='non-breaking-space' class='non-breaking-space'>&nbsp;</span>"
                            }.RenderControl(writer);

                            break;
                        case FlowItemType.Control:
                            Controls::IControl flowControl = null;
                            // A non-null Layout means the item is a nested container; otherwise it
                            // is a plain control whose type comes from item.Control.
                            if(item.Layout != null)
                            {
                                // The instance is resolved from the layout type's full name, and
                                // State is copied before the layout object is assigned to it.
                                flowControl = ControlUtils.Instance.RetrieveControl(item.Layout.Type.FullName);

                                flowControl.State = this.State;

                                //cast the flow control to the right type
                                switch(item.Layout.LayoutType)
                                {
                                    case LayoutType.FlowLayout:
                                    {
                                        //set the flow layout
                                        (flowControl as IFlowLayoutControl).FlowLayout = item.Layout as FlowLayout;
                                    }
                                    break;
                                    // In this render path the grid's ControlID is only the control
                                    // Guid, without the view prefix that CreateChildControls adds.
                                    case LayoutType.GridLayout:
                                    {
                                        //set the grid layout
                                        flowControl.ControlID = item.Control.Guid.ToString();
                                        (flowControl as IGridLayoutControl).GridLayout = item.Layout as GridLayout;
                                    }
                                    break;
                                    case LayoutType.Section:
                                    {
                                        //set the section layout
                                        (flowControl as ISectionLayoutControl).SectionLayout = item.Layout as SectionLayout;
                                    }
                                    break;
                                }
                                //set the control properties
                                Renderer.SetControlProperties(this, flowControl, item.Control, Controls::ControlState.Design);

                                flowControl.ApplyStyle = true;
                                flowControl.Styles = item.Control.Styles;

                                // State is set again after properties and styles are applied, so
                                // the child ends up with this control's State.
                                flowControl.State = this.State;

                                BubbleParentPropertiesToControl(flowControl, IsParentEnabled, IsParentVisible, IsParentReadOnly);

                                (flowControl as System.Web.UI.Control).Page = this.Page;
                                (flowControl as System.Web.UI.Control).RenderControl(writer);
                            }
                            else
                            {
                                flowControl = ControlUtils.Instance.RetrieveControl(item.Control.Type.FullName);
                                //set the control properties
                                var WSControlProps = Renderer.SetControlProperties(this, flowControl, item.Control, Controls::ControlState.Design);

                                flowControl.ApplyStyle = true;
                                flowControl.Styles = item.Control.Styles;

                                flowControl.State = this.State;

                                // Design output nests the control as container panel, then resize
                                // panel, then an overlay panel followed by the control.
                                if(State == ControlState.Design)
                                {
                                    WebContr.Panel resizePanelContainer = new WebContr.Panel();
                                    resizePanelContainer.Page = this.Page;
                                    resizePanelContainer.ID = item.Control.Guid.ToString();
                                    resizePanelContainer.Attributes.Add("controltype", item.Control.Type.Name);
                                    // The " invisible" class is added only when IsVisible is
                                    // exactly the string "false".
                                    resizePanelContainer.Attributes.Add("class", "controlwrapper draggable" + (WSControlProps.ContainsKey("IsVisible") && WSControlProps["IsVisible"] == "false" ? " invisible" : ""));

                                    string controlWidth = null;
                                    if(WSControlProps.ContainsKey("width") && !string.IsNullOrEmpty(WSControlProps["width"]))
                                    {
                                        controlWidth = WSControlProps["width"];
                                        // A percentage width moves to the container and the
                                        // control is set to fill it. For example, a width of "50%"
                                        // gives the container 50% and sets the control's width
                                        // property to "100%".
                                        if(controlWidth.IndexOf('%') >= 0)
                                        {
                                            WSControlProps["width"] = "100%";
                                            flowControl.PropertiesValues = WSControlProps;
                                        }
                                    }
                                    // When the instance has no width, the default Width from the
                                    // control type's properties XML is used instead.
                                    if(string.IsNullOrEmpty(controlWidth))
                                    {
                                        var propstring = item.Control.Type.Properties;
                                        if(!string.IsNullOrEmpty(propstring))
                                        {
                                            // The reader prohibits DTDs, resolves nothing
                                            // external, ignores processing instructions and caps
                                            // entity expansion at 1024 characters.
                                            var xrs = new XmlReaderSettings
                                            {
                                                IgnoreProcessingInstructions = true,
                                                DtdProcessing = DtdProcessing.Prohibit,
                                                MaxCharactersFromEntities = 1024,
                                                XmlResolver = null
                                            };
                                            using(var sri = new StringReader(propstring))
                                            {
                                                using(var xr = XmlReader.Create(sri, xrs))
                                                {
                                                    var xd = new XPathDocument(xr);
                                                    // The path expects a root Properties element holding
                                                    // Prop elements; the Value of the first Prop whose
                                                    // ID attribute is Width is taken. If none matches,
                                                    // controlWidth stays empty and no width is set.
                                                    var widthNav = xd.CreateNavigator().SelectSingleNode("Properties/Prop[@ID='Width']/Value");
                                                    if(widthNav != null)
                                                    {
                                                        controlWidth = widthNav.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // In Design, the parent flags are pushed here, before the
                                    // control is nested into the panels.
                                    BubbleParentPropertiesToControl(flowControl, IsParentEnabled, IsParentVisible, IsParentReadOnly);

                                    if(!string.IsNullOrEmpty(controlWidth))
                                    {
                                        // The width string is parsed with the invariant culture,
                                        // so a value such as "200px" or "50%" reads the same on
                                        // any server locale.
                                        resizePanelContainer.Width = new System.Web.UI.WebControls.Unit(controlWidth, CultureInfo.InvariantCulture);
                                    }

                                    WebContr.Panel resizePanel = new WebContr.Panel();
                                    resizePanel.ID = item.Control.Guid.ToString();
                                    resizePanel.Attributes.Add("class", "resizewrapper");

                                    WebContr.Panel overlayPanel = new WebContr.Panel();
                                    overlayPanel.Attributes.Add("class", "controloverlay");
                                    // The overlay is added before the control, so it comes first
                                    // inside the resize wrapper's markup.
                                    resizePanel.Controls.Add(overlayPanel);

                                    resizePanel.Controls.Add(flowControl as System.Web.UI.Control);

                                    resizePanelContainer.Controls.Add(resizePanel);
                                    // Rendering the outer container also renders the resize panel,
                                    // the overlay and the control inside it.
                                    resizePanelContainer.RenderControl(writer);
                                }
                                else if(State == ControlState.Run)
                                {
                                    (flowControl as System.Web.UI.Control).Page = this.Page;
                                    (flowControl as System.Web.UI.Control).RenderControl(writer);
                                }
                            }

                            break;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies the three parent flags onto the child; callers pass this control's own IsParent
        /// values, so the flags cascade one level at a time through nested layouts.
        /// </summary>
        private void BubbleParentPropertiesToControl(Controls::IControl WSControl, Boolean isParentEnabled, Boolean isParentVisible, Boolean isParentReadOnly)
        {
            WSControl.IsParentEnabled = isParentEnabled;
            WSControl.IsParentReadOnly = isParentReadOnly;
            WSControl.IsParentVisible = isParentVisible;
        }

        /// <summary>
        /// This method is used to initialize any child controls. Here the section layouts are initialized as child controls.
        /// In addition if the child section has any other sub section within it then all of them are initialized.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Unlike RenderControl, this path runs for every State and always uses the Run markup
            // for breaks and spaces.
            base.CreateChildControls();

            WebContr.Literal literalControl = null;
            foreach(var item in FlowLayout.Items)
            {
                switch(item.ItemType)
                {
                    case FlowItemType.Break:
                        literalControl = new WebContr.Literal();
                        literalControl.Text = "<div class='line-break clearFloatFix'>&nbsp;</div>";
                        Controls.Add(literalControl);
                        break;
                    case FlowItemType.Space:
                        literalControl = new WebContr.Literal();
                        literalControl.Text = "<span>&nbsp;</span>";
                        Controls.Add(literalControl);
                        break;
                    case FlowItemType.Control:
                        Controls::IControl flowControl = null;
                        if(item.Layout != null)
                        {
                            // The nested layout control is resolved from the layout type's full
                            // name, as in RenderControl.
                            flowControl = ControlUtils.Instance.RetrieveControl(item.Layout.Type.FullName);
                            //cast the flow control to the right type
                            switch(item.Layout.LayoutType)
                            {
                                case LayoutType.FlowLayout:
                                {
                                    //set the flow layout
                                    (flowControl as IFlowLayoutControl).FlowLayout = item.Layout as FlowLayout;
                                }
                                break;
                                case LayoutType.GridLayout:
                                {
                                    //set the grid layout
                                    (flowControl as IGridLayoutControl).GridLayout = item.Layout as GridLayout;
                                    // The view ID is taken from the naming container's ClientID.
                                    // Walking its ClientIDSeparator-split segments from index 1,
                                    // the first segment equal to the view Guid (ignoring case)
                                    // selects the segment just before it, which is parsed as
                                    // viewId. For example, segments [P, V, Q] with V equal to the
                                    // view Guid give viewId from P. Starting at 1 keeps i - 1 in
                                    // range, and when nothing matches viewId stays Guid.Empty.
                                    Guid viewId = Guid.Empty;
                                    if(item.Control != null && item.Control.View != null)
                                    {
                                        var splits = NamingContainer.ClientID.Split(ClientIDSeparator);
                                        var splits2 = NamingContainer.UniqueID.Split(ClientIDSeparator);
                                        var splits3 = NamingContainer.ID.Split(ClientIDSeparator);
                                        for(int i = 1; i < splits.Length; i++)
                                        {
                                            var panelId = splits[i];
                                            if(panelId.Equals(item.Control.View.Guid.ToString(), StringComparison.OrdinalIgnoreCase))
                                            {
                                                GuidHelper.TryParse(splits[i - 1], out viewId);
                                                break;
                                            }
                                        }
                                    }
                                    // The ID has the form "{viewId}_{controlGuid}", so the same
                                    // control Guid rendered under different views gets different
                                    // IDs.
                                    flowControl.ControlID = string.Format("{0}_{1}", viewId.ToString(), item.Control.Guid.ToString());
                                }
                                break;
                                case LayoutType.Section:
                                {
                                    //set the section layout
                                    (flowControl as ISectionLayoutControl).SectionLayout = item.Layout as SectionLayout;
                                }
                                break;
                            }
                        }
                        else
                        {
                            // Plain controls take the same view-qualified ID derivation as grid
                            // layouts.
                            flowControl = ControlUtils.Instance.RetrieveControl(item.Control.Type.FullName);
                            Guid viewId = Guid.Empty;
                            if(item.Control != null && item.Control.View != null)
                            {
                                var splits = NamingContainer.ClientID.Split(ClientIDSeparator);
                                var splits2 = NamingContainer.UniqueID.Split(ClientIDSeparator);
                                var splits3 = NamingContainer.ID.Split(ClientIDSeparator);
                                for(int i = 1; i < splits.Length; i++)
                                {
                                    var panelId = splits[i];
                                    if(panelId.Equals(item.Control.View.Guid.ToString(), StringComparison.OrdinalIgnoreCase))
                                    {
                                        GuidHelper.TryParse(splits[i - 1], out viewId);
                                        break;
                                    }
                                }
                            }
                            flowControl.ControlID = string.Format("{0}_{1}", viewId.ToString(), item.Control.Guid.ToString());
                            flowControl.State = Controls::ControlState.Preview;
                            if(!string.IsNullOrEmpty(FilePath))
                            {
                                flowControl.FilePath = this.FilePath;
                            }
                        }

                        // Both branches end up here; State and FilePath are copied from this
                        // control before properties are applied with ControlState.Preview.
                        flowControl.State = this.State;
                        flowControl.FilePath = this.FilePath;
                        Renderer.SetControlProperties(this, flowControl, item.Control, Controls::ControlState.Preview);

                        flowControl.ApplyStyle = true;
                        // ApplyStyle is turned on and the item's Styles are handed to the control,
                        // matching the render path.
                        flowControl.Styles = item.Control.Styles;

                        BubbleParentPropertiesToControl(flowControl, IsParentEnabled, IsParentVisible, IsParentReadOnly);

                        // Once added, the child becomes part of the page's control tree and
                        // renders with it, and this naming container prefixes its IDs.
                        Controls.Add(flowControl as System.Web.UI.Control);

                        break;
                }
            }
        }
    }
}
