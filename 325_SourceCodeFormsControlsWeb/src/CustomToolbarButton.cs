/*
 * Builds a toolbar button as an anchor that wraps three spans: a left cap, a centre holding an
 * icon span and a text span, and a right cap. CreateChildControls assembles this markup from the
 * fields set through the properties. It then attaches a ToolbarButtonExtender whose
 * TargetControlID matches the anchor's generated ID, so the ID suffix must stay the same in both
 * places. In Design and Preview states, RenderControl also writes a separate copy of the markup,
 * built from the same fields but without the extender. A WebStyleBuilder created in the
 * constructor copies the Styles collection onto the picture and the anchor.
 */
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.Localization;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Shared.Base.Common;
using SourceCode.Forms.Controls.Web.Utilities;

namespace SourceCode.Forms.Controls.Web
{
	public class CustomToolBarButton : BaseControl
	{
		/// <summary>
		/// Shown both as the anchor's tooltip and as the button text; the constructor sets it to
		/// Label, and only a setter is exposed.
		/// </summary>
		private String _text;
		/// <summary>
		/// Image identifier; when it equals "", the icon comes from the CSS class in _imageClass
		/// instead of from an img element.
		/// </summary>
		private String _source = "";
		private bool _isVisible = true;
		private string _imageClass = "edit";

		private WebStyleBuilder _webStyleBuilder;
		private Unit _width;
		private Unit _defaultWidth = new Unit(120, UnitType.Pixel);

        /// <summary>
        /// Passes the behaviour script reference to ControlHelper, then configures the style
        /// builder to copy every listed style group except column spacing.
        /// </summary>
        public CustomToolBarButton()
            : base()
        {
            ControlHelper.HandleExtraPaths(this, null,
                new[] { "CustomToolbarButtonBehaviour:SourceCode.Forms.Controls.Web.CustomToolbarButton.JS.CustomToolbarButtonBehaviour.js" }, null, null);
		
			_text = "Label";
            
            _webStyleBuilder = new WebStyleBuilder();
            _webStyleBuilder.DoBorders = true;
            _webStyleBuilder.DoColumnSpacing = false;
            _webStyleBuilder.DoFonts = true;
            _webStyleBuilder.DoMargins = true;
            _webStyleBuilder.DoPadding = true;
            _webStyleBuilder.DoTextAlign = true;
            _webStyleBuilder.DoVerticalAlign = true;
            _webStyleBuilder.DoBackground = true;
        }

		public String Text
		{
			set
			{
				_text = value;
			}
		}

		public String ImageClass
		{
			get
			{
				return _imageClass;
			}
			set
			{
				_imageClass = value;
			}
		}

		public Unit Width
		{
			get
			{
				return _width;
			}
			set
			{
				_width = value;
			}
		}

		public bool IsVisible
		{
			get
			{
				return _isVisible;
			}
			set
			{
				_isVisible = value;
			}
		}

		public String Source
		{
			get
			{
				return _source;
			}
			set
			{
				_source = value;
			}
		}

        /// <summary>
        /// Example: with ControlID btn1 and Source 42, the picture gets ID btn1_Picture and URL
        /// Image.ashx?ImID=42, and the anchor gets ID btn1_CustomToolbarButton, which the extender
        /// then targets.
        /// </summary>
        protected override void CreateChildControls()
        {
			ImageInternal picture = new ImageInternal();
			picture.ControlID = this.ControlID + "_Picture";
			picture.ImageUrl = "Image.ashx?ImID=" + _source;

			_webStyleBuilder.SetStyles(this.Styles, picture);

			picture.Width = new Unit(16, UnitType.Pixel);
			picture.Height = new Unit(16, UnitType.Pixel);

            HyperLinkInternal link = new HyperLinkInternal();
            link.ControlID = this.ControlID + "_CustomToolbarButton";
			link.ToolTip = _text;
            link.CssClass = "toolbar-button toolbar-button-inline" ;
			
			// With no image source, the default class list becomes toolbar-button
			// toolbar-button-inline edit, and the picture built above is never added.
			if (_source == "")
			{
				link.CssClass = link.CssClass + " " + _imageClass;
			}

            // The disabled class is added if either the control or its parent is disabled.
            if (!this.IsEnabled || !this.IsParentEnabled)
            {
                link.CssClass += " disabled";
            }

			link.NavigateUrl = "javascript:;";

			// Styles reach the anchor only outside Design state, while the picture receives them
			// in every state.
			if (State != ControlState.Design)
			{
				_webStyleBuilder.SetStyles(this.Styles, link);
			}

            System.Web.UI.WebControls.Label l = new System.Web.UI.WebControls.Label();
            l.CssClass = "button-l";

            System.Web.UI.WebControls.Label c = new System.Web.UI.WebControls.Label();
            c.CssClass = "button-c";

            System.Web.UI.WebControls.Label i  = new System.Web.UI.WebControls.Label();
            i.CssClass = "button-icon";
			
			if (_source != "")
			{
				i.Controls.Add(picture);
			}

            c.Controls.Add(i);

            System.Web.UI.WebControls.Label t = new System.Web.UI.WebControls.Label();
            t.CssClass = "button-text";
            t.Text = _text;

            System.Web.UI.WebControls.Label r = new System.Web.UI.WebControls.Label();
            r.CssClass = "button-r";
            
			c.Controls.Add(t);

            link.Controls.Add(l);
            link.Controls.Add(c);
            link.Controls.Add(r);

			this.Controls.Add(link);

			// The extender copies the current visibility and enabled flags, and it is added after
			// the anchor so that both become children of this control.
			ToolbarButtonExtender extender = new ToolbarButtonExtender();
            extender.ControlID = this.ControlID;
            extender.TargetControlID = this.ControlID + "_CustomToolbarButton";
            extender.IsVisible = this.IsVisible;
            extender.IsParentVisible = this.IsParentVisible;
            extender.IsEnabled = this.IsEnabled;
            extender.IsParentEnabled = this.IsParentEnabled;
			
			this.Controls.Add(extender);

			base.CreateChildControls();
		}

		public override void RenderControl(HtmlTextWriter writer)
		{
			base.RenderControl(writer);

			// The markup written here is a separate copy that is disposed after rendering. It
			// checks only IsEnabled for the disabled class, and it styles the picture only in
			// Preview, because Design is excluded.
			if (State == ControlState.Design || State == ControlState.Preview)
			{
				using (HyperLinkInternal link = new HyperLinkInternal())
				{
					ImageInternal picture = new ImageInternal();
					picture.ControlID = this.ControlID + "_Picture";
					picture.ImageUrl = "Image.ashx?ImID=" + _source;
					picture.Width = new Unit(16, UnitType.Pixel);
					picture.Height = new Unit(16, UnitType.Pixel);

					if (State != ControlState.Design)
					{
						_webStyleBuilder.SetStyles(this.Styles, picture);
					}

					link.ControlID = this.ControlID + "_CustomToolbarButton";
					link.CssClass = "toolbar-button toolbar-button-inline";
					if (_source == "")
					{
						link.CssClass = link.CssClass + " " + _imageClass;
					}

                    if (!this.IsEnabled)
                    {
                        link.CssClass += " disabled";
                    }

					link.NavigateUrl = "javascript:;";

					if (State != ControlState.Design)
					{
						_webStyleBuilder.SetStyles(this.Styles, link);
					}
					System.Web.UI.WebControls.Label l = new System.Web.UI.WebControls.Label();
					l.CssClass = "button-l";
					
					LabelInternal c = new LabelInternal();
					c.CssClass = "button-c";

					System.Web.UI.WebControls.Label r = new System.Web.UI.WebControls.Label();
					r.CssClass = "button-r";

					System.Web.UI.WebControls.Label i  = new System.Web.UI.WebControls.Label();
					i.CssClass = "button-icon";
					if (_source != "")
					{
						i.Controls.Add(picture);
					}

					c.Controls.Add(i);

					LabelInternal t = new LabelInternal();
					t.CssClass = "button-text";
					t.Text = _text;

					c.Controls.Add(t);

					link.Controls.Add(l);
					link.Controls.Add(c);
					link.Controls.Add(r);

                    link.RenderControl(writer);
				}
			}
		}
	}
}
