/*
 * Writes a framed panel as raw HTML with no child control tree of its own. The markup is an outer
 * div whose classes come from Behaviour, Header and Footer, then an optional header block, a 3×3
 * body grid with the child controls rendered into its centre wrapper, and an optional empty footer
 * block. The properties only store values; Render reads them in one pass.
 */
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Web.Controls
{
	[ DefaultProperty("Title"),
	  ToolboxData("<{0}:PanelBox runat=\"server\"></{0}:PanelBox>") ]
    public class PanelBox : System.Web.UI.Control {

        #region Public Methods


		#region Constructors

        public PanelBox() : base() { }
        public PanelBox(string id) : base()
        {
            ID = id;
        }
        public PanelBox(string id, string header)
            : base()
        {
            ID = id;
            Header = header;
        }
        public PanelBox(string id, string header, Behaviours behaviour)
            : base()
        {
            ID = id;
            Header = header;
            Behaviour = behaviour;
        }

        #endregion

        /// <summary>
        /// Full adds the "full" class to the outer div. Fluid, the default, adds nothing.
        /// </summary>
        public enum Behaviours {
            Full,
            Fluid
        }

		private string _header = "";
        private bool _footer;
        private Behaviours _behaviour;

		[ Bindable(true),
		  Category("Appearance"),
		  DefaultValue(""),
		  Localizable(true) ]
		public string Header {
			get {
                return _header;
            }
			set {
                _header = value;
            }
		}

		[ Bindable(true),
		  Category("Appearance"),
		  DefaultValue(""),
		  Localizable(true) ]
		public bool Footer {
			get {
                return _footer;
            }
			set {
                _footer = value;
            }
		}

		[ Bindable(true),
		  Category("Appearance"),
		  DefaultValue(""),
		  Localizable(true) ]
		public Behaviours Behaviour {
			get {
                return _behaviour;
            }
			set {
                _behaviour = value;
            }
		}

		#endregion

        #region Server Logic

		protected override void Render(HtmlTextWriter writer)
        {
            // Example: ID "pb1", Header "Details", Footer false, Behaviour Full gives <div
            // class="panel full with-header without-footer" id="pb1">. Header is compared with ""
            // exactly, so a null Header counts as present.
            writer.Write("<div class=\"panel");
                // Behaviour
                if (Behaviour == Behaviours.Full) {
                    writer.Write(" full");
                }
                // Header
                writer.Write(Header == ""
                    ? " without-header" : " with-header"
                    );
                // Footer
                writer.Write(Footer
                    ? " with-footer" : " without-footer"
                    );
                writer.Write("\"");
                // ID
                if (!string.IsNullOrEmpty(ID))
                {
                    // The id attribute is written only when ID is set. Otherwise the div has no
                    // id.
                    writer.Write(" id=\"" + ID + "\"");
                }
			writer.Write(">");

			// The header block is written only for a non-empty Header. Its text goes unencoded
			// into the centre cell's wrapper.
			if (Header != "") {
				writer.Write("<div class=\"panel-header\">");
					writer.Write("<div class=\"panel-header-l\"></div>");
					writer.Write("<div class=\"panel-header-c\">");
                    writer.Write("<div class=\"wrapper\">" + Header + "</div>");
					writer.Write("</div>");
					writer.Write("<div class=\"panel-header-r\"></div>");
				writer.Write("</div>");
			}

			writer.Write("<div class=\"panel-body\">");
				writer.Write("<div class=\"panel-body-t\">");
					writer.Write("<div class=\"panel-body-t-l\"></div>");
					writer.Write("<div class=\"panel-body-t-c\"></div>");
					writer.Write("<div class=\"panel-body-t-r\"></div>");
				writer.Write("</div>");
                writer.Write("<div class=\"panel-body-m\">");
                    writer.Write("<div class=\"panel-body-m-l\"></div>");
                    writer.Write("<div class=\"panel-body-m-c\">");
                            writer.Write("<div class=\"panel-body-wrapper\">");
                                // Child controls are the only dynamic content in the body. Every
                                // other cell is an empty div.
                                RenderChildren(writer);
                            writer.Write("</div>");
                    writer.Write("</div>");
                    writer.Write("<div class=\"panel-body-m-r\"></div>");
                writer.Write("</div>");
                writer.Write("<div class=\"panel-body-b\">");
                    writer.Write("<div class=\"panel-body-b-l\"></div>");
                    writer.Write("<div class=\"panel-body-b-c\"></div>");
                    writer.Write("<div class=\"panel-body-b-r\"></div>");
                writer.Write("</div>");
			writer.Write("</div>");
		 
			// Footer is only a switch: the footer block always has an empty wrapper and no
			// content.
			if (Footer) {
				writer.Write("<div class=\"panel-footer\">");
					writer.Write("<div class=\"panel-footer-l\"></div>");
					writer.Write("<div class=\"panel-footer-c\">");
						writer.Write("<div class=\"wrapper\"></div>");
					writer.Write("</div>");
					writer.Write("<div class=\"panel-footer-r\"></div>");
				writer.Write("</div>");
			}

			writer.Write("</div>");
		} // Render

		#endregion

    } // PanelBox
}
