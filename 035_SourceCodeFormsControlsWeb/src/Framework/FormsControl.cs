using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.Framework
{
    /// <summary>
    /// Class for controls in controls.axd.
    /// Contains common properties for controls and makes client side properties available via the ClientProperties property.
    /// </summary>
    /// <typeparam name="TProperties">The properties class that implements <see cref="FormsControlProperties"/>.</typeparam>
    public class FormsControl<TProperties> : BaseControl 
        where TProperties : FormsControlProperties, new()
    {
        /// <summary>
        /// Gets the client properties.
        /// </summary>
        /// <value>
        /// The client properties.
        /// </value>
        protected TProperties ClientProperties
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the primary control.
        /// </summary>
        /// <remarks>
        /// The control that will be extended by this control.
        /// </remarks>
        protected Control PrimaryControl { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the control is rendered.
        /// </summary>
        /// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override Boolean Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SourceCode.Forms.Controls.Web.Framework.FormsControl&lt;TProperties&gt;"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if visible; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsVisible { get; set; }

        public FormsControl()
        {
            ClientProperties = new TProperties();
            IsVisible = true;
            IsEnabled = true;
        }

        /// <summary>
        /// Creates control hierarchy. Sealed.
        /// </summary>
        protected sealed override void CreateChildControls()
        {
            // Set the client properties control ID.
            ClientProperties.ControlID = ControlID;
            // ClientProperties.ControlID has already been set from ControlID above, so with no
            // primary control the client script keeps that same id. With a primary control, the
            // script is pointed at the primary control instead.
            if (PrimaryControl == null)
            {
                // Keep control ids the same.
                ClientProperties.ControlID = ControlID;
            }
            else
            {
                // Cast?
                IControlInternal controlInternal = this.PrimaryControl as IControlInternal;
                if (controlInternal != null)
                {
                    // Set ID?
                    if (PrimaryControl.ID == null)
                    {
                        // A primary control without an ID is given the fixed ID "Primary", so its
                        // internal id is always ControlID + "_Primary". For example, "Name"
                        // becomes "Name_Primary". Two ID-less primary controls under one naming
                        // container would therefore share an ID.
                        PrimaryControl.ID = "Primary";
                    }

                    // Set internal control id.
                    controlInternal.ControlID = ControlID + "_" + PrimaryControl.ID;
                }

                // Target the primary control.
                ClientProperties.TargetControlID = PrimaryControl.ClientID;
            }

            // Create child controls.
            CreateChildControls(new ControlCollectionWrapper(Controls));

            // Add client properties.
            Controls.Add(ClientProperties);

            // Add primary control?
            if (PrimaryControl != null && !Controls.Contains(PrimaryControl))
            {
                // The Contains check stops a subclass that already added the primary control in
                // CreateChildControls from having it added twice.
                Controls.Add(PrimaryControl);
            }

            // Set the client visibility.
            ClientProperties.IsVisible = IsVisible;

            // Set the client enable status.
            ClientProperties.IsEnabled = IsEnabled;

            // Set the type on the server
            ClientProperties.ServerType = GetType().AssemblyQualifiedName;

            // Update client properties.
            UpdateClientProperties();

            // Allow base-classes to create child controls.
            base.CreateChildControls();
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs" /> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Let base-class do any pre-render.
            base.OnPreRender(e);

            // Loop through the CssResource attributes on this class.
            foreach (CssResourceAttribute attribute in GetType().GetCustomAttributes(typeof(CssResourceAttribute), true))
            {
                // Check control state & that the CSS resource hasn't already been registered.
                if ((attribute.ControlStates & State) == State && !Page.ClientScript.IsClientScriptIncludeRegistered(attribute.ResourceName))
                {
                    // Check that we have a header.
                    if (Page.Header == null)
                    {
                        // Stylesheets are injected as link elements into Page.Header, which is
                        // null unless the page's head element is runat="server".
                        throw new Exception(Shared.Resources.PageHeaderMustBeARunAtServerControl);
                    }

                    // Get resource URL.
                    String resourceUrl = Page.ClientScript.GetWebResourceUrl(GetType(), attribute.ResourceName);

                    // Check if we've already added it.
                    if (Page.Header.Controls.OfType<HtmlLink>().Where(x => x.Attributes["rel"] == "stylesheet" && x.Attributes["type"] == "text/css" && x.Href == resourceUrl).FirstOrDefault() == null)
                    {
                        // Register
                        HtmlLink link = new HtmlLink();
                        // The header is searched for an identical stylesheet link first, so
                        // several instances of one control type add the stylesheet only once. The
                        // rel and type values set here must match that search, or the duplicate
                        // check will not find this link.
                        link.Href = resourceUrl;
                        link.Attributes.Add("rel", "stylesheet");
                        link.Attributes.Add("type", "text/css");
                        Page.Header.Controls.Add(link);
                    }

                }
            }
        }

        /// <summary>
        /// Updates the client properties.
        /// </summary>
        protected virtual void UpdateClientProperties()
        {
        }

        /// <summary>
        /// Creates child controls for this control.
        /// </summary>
        /// <param name="controls">The child controls.</param>
        protected virtual void CreateChildControls(ICollection<Control> controls)
        {
            base.CreateChildControls();
        }

        /// <summary>
        /// Renders children.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter" /> object that receives the server control content.</param>
        protected override void RenderChildren(HtmlTextWriter writer)
        {
            base.RenderChildren(writer);
        }

        /// <summary>
        /// Renders the specified web control content. Sealed.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter" /> object that receives the web control content.</param>
        protected sealed override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Renders the control using the high-level state.
        /// </summary>
        public sealed override void RenderControl(HtmlTextWriter writer)
        {
            // Perform render action depending on the control state.
            switch (State)
            {
                // Any State other than these three renders nothing at all.
                case ControlState.Designtime:
                    RenderControlDesigner(writer);
                    break;
                // Runtime rendering goes through the normal child control tree built by
                // CreateChildControls, including the ClientProperties extender.
                case ControlState.Runtime:
                    RenderControlRuntime(writer);
                    break;
                case ControlState.Preview:
                    RenderControlPreview(writer);
                    break;
            }
        }

        /// <summary>
        /// Renders the control using the runtime state.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter" /> object that receives the web control content.</param>
        protected virtual void RenderControlRuntime(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
        }

        /// <summary>
        /// Renders the control using the designer state.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter" /> object that receives the web control content.</param>
        protected virtual void RenderControlDesigner(HtmlTextWriter writer)
        {
            // Design and preview render a separate, temporary list of child controls rather than
            // the Controls collection. Because of this, ClientProperties and its client script are
            // not emitted in these states.
            RenderControlPreviewOrDesigner(writer);
        }

        /// <summary>
        /// Renders the control using the preview state.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter" /> object that receives the web control content.</param>
        protected virtual void RenderControlPreview(HtmlTextWriter writer)
        {
            RenderControlPreviewOrDesigner(writer);
        }

        /// <summary>
        /// Renders control as preview or design.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected virtual void RenderControlPreviewOrDesigner(HtmlTextWriter writer)
        {
            // Preview is read-only, so IsEnabled is forced off before the children are rendered.
            // This changes the control's IsEnabled permanently for the rest of the request.
            if (State == ControlState.Preview)
            {
                // Optional - Can be disabled through other means in child implementations
                IsEnabled = false;
            }

            // Create a temporary child control to render.
            List<Control> controls = new List<Control>();
            // This calls the subclass overload with a plain list, so the children it creates are
            // rendered but never joined to the page's control tree.
            CreateChildControls(controls);

            // Do we have a primary control, that hasn't been added?
            if (PrimaryControl != null && !controls.Contains(PrimaryControl))
            {
                // The primary control goes last, after any children the subclass created, unless
                // the subclass already placed it in the list.
                controls.Add(PrimaryControl);
            }

            // Iterate controls starting with extender/extendee control.
            foreach (Control child in controls)
            {
                WebControl webControl = child as WebControl;
                if (webControl != null)
                {
                    // Only WebControl children take IsEnabled. Other child controls render
                    // unchanged.
                    webControl.Enabled = IsEnabled;
                }
                child.RenderControl(writer);
            }
        }
    }
}
