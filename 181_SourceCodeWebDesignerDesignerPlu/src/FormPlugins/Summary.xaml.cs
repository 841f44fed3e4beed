/*
 * A framed summary page whose header comes from resources and whose body text is read and written
 * through InformationText.
 */
using System.Windows.Controls;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
	public partial class Summary : UserControl
	{
		public Summary()
		{
			InitializeComponent();
			frameHeader.Text = Forms.FormPlugins.Resources.Summary;
		}

		public string InformationText
		{
			get { return this.informationText.Text; }
			set { this.informationText.Text = value; }
		}
	}
}
