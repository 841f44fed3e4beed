/*
 * Renders a section layout by placing each section's layout control inside its own panel. For
 * every Section, a control is retrieved by the full type name of the section's layout. The layout
 * object is then handed to that control through the flow, grid or section interface that matches
 * its LayoutType. RenderControl writes these panels straight to the writer, tagged with the
 * section's Guid and type. CreateChildControls instead adds ID'd panels to the control tree and
 * passes down the parent flags, state and file path. Both methods iterate SectionLayout, so it
 * must be set before either runs.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Client;
using SourceCode.Forms.Controls.Web.Shared;
using Control = System.Web.UI.Control;
using Panel = System.Web.UI.WebControls.Panel;

namespace SourceCode.Forms.Rendering.Web
{
	public class SectionRenderer : BaseControl, INamingContainer, ISectionLayoutControl
	{
		#region Constructors
		public SectionRenderer()
		{
			Name = "SectionRenderer";
			FriendlyName = "SectionRenderer";
			StyleSheetName = "SectionRenderer";
		}
		#endregion
		
		#region Properties
		public SectionLayout SectionLayout { get; set; }
		#endregion

		#region Methods
		public override void RenderControl(HtmlTextWriter writer)
		{
			base.RenderControl(writer);

			// In any other state, only the base output is written and no section panels appear.
			if (State == ControlState.Design || State == ControlState.Runtime)
			{
				foreach (Section section in SectionLayout.Sections)
				{
					// The panel is disposed right after it is written, so it lives only for this
					// render pass.
					using (Panel panel = new Panel())
					{
						panel.Page = Page;
						panel.Attributes.Add("id", section.Guid.ToString());
						panel.Attributes.Add("type", section.SectionType.ToString());

						IControl control = ControlUtils.Instance.RetrieveControl(section.Layout.Type.FullName, null);

						switch (section.Layout.LayoutType)
						{
							case LayoutType.Flow:
								(control as IFlowLayoutControl).FlowLayout = section.Layout as FlowLayout;
								break;
							case LayoutType.Grid:
								(control as IGridLayoutControl).GridLayout = section.Layout as GridLayout;
								break;
							case LayoutType.Section:
								(control as ISectionLayoutControl).SectionLayout = section.Layout as SectionLayout;
								break;
						}

						panel.Controls.Add(control as Control);
						panel.Attributes.Add("class", "section");
						panel.RenderControl(writer);
					}
				}
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			foreach (Section section in SectionLayout.Sections)
			{
				Panel panel = new Panel();

				// The ID joins this renderer's ID and the section type with an underscore, whereas
				// RenderControl uses the section Guid as the id.
				panel.ID = ID + "_" + section.SectionType.ToString();

				IControl control = ControlUtils.Instance.RetrieveControl(section.Layout.Type.FullName, null);
				control.IsParentEnabled = IsParentEnabled;
				control.IsParentReadOnly = IsParentReadOnly;
				control.IsParentVisible = IsParentVisible;
				control.FilePath = FilePath;

				switch (section.Layout.LayoutType)
				{
					case LayoutType.Flow:
						(control as IFlowLayoutControl).FlowLayout = section.Layout as FlowLayout;
						break;
					case LayoutType.Grid:
						(control as IGridLayoutControl).GridLayout = section.Layout as GridLayout;
						break;
					case LayoutType.Section:
						(control as ISectionLayoutControl).SectionLayout = section.Layout as SectionLayout;
						break;
				}

				// The child takes this renderer's state once its layout has been assigned.
				control.State = State;
				control.FilePath = FilePath;

				panel.Controls.Add(control as Control);
				Controls.Add(panel);
			}
		}
		#endregion
	}
}
