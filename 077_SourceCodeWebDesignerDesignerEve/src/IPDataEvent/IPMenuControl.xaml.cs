/*
 * A small right-click menu with Edit and Clear entries, each shown as an icon next to localized
 * text. Editable and Clearable dim an entry to 0.4 opacity. A click raises that entry's event and
 * then Closed, so the host can act on the choice and then close the menu.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Sourcecode.WebDesigner.Designer.RightClickIcons;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;

namespace Sourcecode.WebDesigner.Designer.Events.IPDataEvent
{
	public partial class IPMenuControl : System.Windows.Controls.UserControl, IDisposable
	{
		public event EventHandler Closed;
		public event EventHandler Edit_Clicked;
		public event EventHandler Clear_Clicked;

		public IPMenuControl()
		{
			InitializeComponent();
			
			this.Edit.Content = new IconTextContentControl(new CopyIcon(), SourceCode.WebDesigner.Designer.Events.Resources.RightClickMenuEdit);
			this.Clear.Content = new IconTextContentControl(new ClearField(), SourceCode.WebDesigner.Designer.Events.Resources.RightClickMenuClear);
		}
	
		/// <summary>
		/// Opacity only dims the entry; it does not disable it, so clicks still raise Edit_Clicked.
		/// </summary>
		public void Editable(bool value)
		{
			Edit.Opacity = (value) ? 1 : 0.4;
		}

		public void Clearable(bool value)
		{
			Clear.Opacity = (value) ? 1 : 0.4;
		}

		public void Dispose()
		{
		}

		private void Clear_Click(object sender, EventArgs e)
		{
			Clear_Clicked(this, EventArgs.Empty);
			if(Closed != null) Closed(this, EventArgs.Empty);
		}


		private void Edit_Click(object sender, EventArgs e)
		{
			Edit_Clicked(this, EventArgs.Empty);
			if (Closed != null) Closed(this, EventArgs.Empty);
		}
	}
}
