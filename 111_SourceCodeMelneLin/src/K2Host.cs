/*
 * Builds the main window layout in the constructor. A full-fill main panel holds an application
 * host panel, which holds an outer splitter. That splitter's second pane holds an inner splitter,
 * whose first pane holds a header group around a hidden content panel. A bottom-docked menu panel
 * is added straight to the form. The header group shows its primary header only while its heading
 * is non-empty. Whenever the application host panel changes size or visibility, SetSplitter
 * reapplies the profile's splitter distance to the outer splitter. The properties expose each
 * piece so other code can fill them.
 */
using ComponentFactory.Krypton.Navigator;
using ComponentFactory.Krypton.Toolkit;
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Resources;
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace SourceCode.MelneLin
{
	public class K2Host : IPanelHost
	{
		#region Definitions
		private KryptonForm _kryptonForm;
		private K2ApplicationManager _applicationManager;
		private KryptonPanel _pnlMainWindow;
		private KryptonPanel _pnlApplicationHost;
		private KryptonPanel _contentPanel;
		private KryptonPanel _pnlApplicationMenu;
		private KryptonHeaderGroup _kryptonHeaderGroup;
		private KryptonSplitContainer _mainSplitter1;
		private KryptonSplitContainer _mainSplitter2;
		private ButtonSpecHeaderGroup _buttonSpecHeaderGroup;
		#endregion
		public K2Host(K2ApplicationManager ApplicationManager)
		{
			_applicationManager = ApplicationManager;
			_kryptonForm = _applicationManager.MainForm;

			_pnlMainWindow = new KryptonPanel();
			_pnlMainWindow.Dock = DockStyle.Fill;

			_pnlApplicationMenu = new KryptonPanel();
			_pnlApplicationMenu.Dock = DockStyle.Bottom;
			_pnlApplicationMenu.BackColor = Color.White;
			_pnlApplicationMenu.Height = 0;
			//As soon as the MenuPanel is hidden it triggers a resize
			//Setting the size to something crazy high so that we can resize it later
			_pnlApplicationMenu.Size = new Size(5000, 5000);
			_applicationManager.MainForm.Controls.Add(_pnlApplicationMenu);
			_pnlApplicationMenu.BringToFront();

			_mainSplitter1 = new KryptonSplitContainer();
			_mainSplitter1.Dock = DockStyle.Fill;
			// Setting Anchor after Dock in WinForms clears the docking, so the splitter keeps
			// these shifted and shrunk bounds and then stretches with its parent on all four
			// sides.
			_mainSplitter1.Top += 8;
			_mainSplitter1.Left += 8;
			_mainSplitter1.Width -= 66;
			_mainSplitter1.Height -= 66;
			_mainSplitter1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			_mainSplitter2 = new KryptonSplitContainer();
			_mainSplitter2.Dock = DockStyle.Fill;
			// The second pane of the inner splitter starts collapsed, so the header group in the
			// first pane fills the whole area until that pane is shown.
			_mainSplitter2.Panel2Collapsed = true;
			_mainSplitter1.Panel2.Controls.Add(_mainSplitter2);

			_buttonSpecHeaderGroup = new ButtonSpecHeaderGroup();
			_buttonSpecHeaderGroup.Image = Resource2.Image_CloseCross_16x16;
			// The close button and the content panel start hidden and must be made visible by
			// other code before they appear.
			_buttonSpecHeaderGroup.Visible = false;

			_contentPanel = new KryptonPanel();
			_contentPanel.Dock = DockStyle.Fill;
			_contentPanel.Visible = false;

			_kryptonHeaderGroup = new KryptonHeaderGroup();
			_kryptonHeaderGroup.ValuesPrimary.Heading = string.Empty;
			_kryptonHeaderGroup.TextChanged += new EventHandler(KryptonHeaderGroup_TextChanged);
			_kryptonHeaderGroup.HeaderVisiblePrimary = false;
			_kryptonHeaderGroup.HeaderVisibleSecondary = false;
			_kryptonHeaderGroup.ValuesPrimary.Image = null;
			_kryptonHeaderGroup.HeaderStylePrimary = HeaderStyle.Secondary;
			// Clearing first leaves the close button added below as the header group's only button
			// spec.
			_kryptonHeaderGroup.ButtonSpecs.Clear();
			_kryptonHeaderGroup.Panel.BackColor = Color.White;
			_kryptonHeaderGroup.Dock = DockStyle.Fill;
			_kryptonHeaderGroup.Panel.PanelBackStyle = PaletteBackStyle.ControlRibbon;
			_kryptonHeaderGroup.Panel.Controls.Add(_contentPanel);
			_kryptonHeaderGroup.ButtonSpecs.Add(_buttonSpecHeaderGroup);
			_mainSplitter2.Panel1.Controls.Add(_kryptonHeaderGroup);

			_pnlApplicationHost = new KryptonPanel();
			_pnlApplicationHost.Dock = DockStyle.Fill;
			_pnlApplicationHost.Controls.Add(_mainSplitter1);
			_pnlMainWindow.Controls.Add(_pnlApplicationHost);
			_pnlApplicationHost.BringToFront();

			_kryptonForm.Controls.Add(_pnlMainWindow);
			// These handlers are wired after the whole tree is built, because SetSplitter reads
			// MainSplitter1 and the toolbox service.
			KryptonApplicationHost.VisibleChanged += new EventHandler(KryptonApplicationHost_VisibleChanged);
			KryptonApplicationHost.SizeChanged += new EventHandler(KryptonApplicationHost_SizeChanged);
		}


		#region Properties
		public K2ApplicationManager ApplicationManager
		{
			get { return _applicationManager; }
			set { _applicationManager = value; }
		}

		/// <summary>
		/// Gets or sets the main window, this is the colored guide border behind the 
		/// application border.
		/// </summary>
		public KryptonPanel MainWindow
		{
			get { return _pnlMainWindow; }
			set { _pnlMainWindow = value; }
		}

		/// <summary>
		/// Gets or sets the application host, which is the border between the 
		/// window and the application
		/// </summary>
		public KryptonPanel KryptonApplicationHost
		{
			get { return _pnlApplicationHost; }
			set { _pnlApplicationHost = value; }
		}

		public KryptonPanel ContentPanel
		{
			get { return _contentPanel; }
			set { _contentPanel = value; }
		}

		public KryptonPanel KryptonApplicationMenu
		{
			get { return _pnlApplicationMenu; }
			set { _pnlApplicationMenu = value; }
		}

		public KryptonHeaderGroup KryptonHeaderGroup
		{
			get { return _kryptonHeaderGroup; }
			set { _kryptonHeaderGroup = value; }
		}
		
		public KryptonSplitContainer MainSplitter1
		{
			get { return _mainSplitter1; }
			set { _mainSplitter1 = value; }
		}
		
		public KryptonSplitContainer MainSplitter2
		{
			get { return _mainSplitter2; }
			set { _mainSplitter2 = value; }
		}

		public ButtonSpecHeaderGroup ButtonSpecHeaderGroup
		{
			get { return _buttonSpecHeaderGroup; }
			set { _buttonSpecHeaderGroup = value; }
		}

		/// <summary>
		/// The explicit cast throws if the registered IToolBoxContainer is some other type, and a
		/// missing service yields null, which SetSplitter then dereferences.
		/// </summary>
		private K2ToolBoxContainer KryptonNavigatorService
		{
			get { return (K2ToolBoxContainer)ApplicationManager.GetService(typeof(IToolBoxContainer)); }
		}

		#endregion

		#region methods
		/// <summary>
		/// Scales 30% of the primary screen width by the height/width ratio and truncates it. For
		/// example, at 1920x1080 the ratio is 0.5625, 1920*0.3 is 576, and 576*0.5625 is 324.
		/// </summary>
		public int SetSplitterDefaultValue()
		{
			//Calculate the ratio between the width and heigth of the screen
			var w = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
			var h = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
			double r = h / (double)w;

			//Calculate and truncate the default width of the object browser
			var d = System.Math.Truncate((w * 0.3) * r);

			return int.Parse(d.ToString());
		}

		private void SetSplitter()
		{
			if (!KryptonNavigatorService.Collapsed)
			{
				// A stored distance below half the default is overwritten in the profile with the
				// default, so later reads see it. At 1920x1080 any value under 162 is replaced,
				// including -1.
				if (this.ApplicationManager.MelneLinProfileConfiguration.SplitterDistance < (SetSplitterDefaultValue() / 2))
				{
					this.ApplicationManager.MelneLinProfileConfiguration.SplitterDistance = SetSplitterDefaultValue();
				}

				if (this.ApplicationManager.MelneLinProfileConfiguration.SplitterDistance != -1)
				{
					// Returning here keeps the default below from replacing a stored distance that
					// passed the check above.
					this.MainSplitter1.SplitterDistance = this.ApplicationManager.MelneLinProfileConfiguration.SplitterDistance;
					return;
				}

				//Set the splitter to the default value
				this.MainSplitter1.SplitterDistance = SetSplitterDefaultValue();
			}
		}
		#endregion


		#region Event Handlers
		/// <summary>
		/// Heading is compared with the empty string, so a heading of only whitespace still shows
		/// the header.
		/// </summary>
		private void KryptonHeaderGroup_TextChanged(object sender, EventArgs e)
		{
			if (_kryptonHeaderGroup.ValuesPrimary.Heading.Equals(string.Empty))
			{
				this._kryptonHeaderGroup.HeaderVisiblePrimary = false;
				return;
			}
			this._kryptonHeaderGroup.HeaderVisiblePrimary = true;
		}

		/// <summary>
		/// Both handlers call SetSplitter, so the stored distance is applied again on every resize
		/// and visibility change of the host panel.
		/// </summary>
		private void KryptonApplicationHost_SizeChanged(object sender, EventArgs e)
		{
			SetSplitter();
		}

		private void KryptonApplicationHost_VisibleChanged(object sender, EventArgs e)
		{
			SetSplitter();
		}
		#endregion
	}
}
