/*
 * Shows a page of recent work: recently used project files on the left, the folders that hold them
 * on the right, and, when switched on, quick-access buttons placed in a panel the host supplies.
 * The lists and the buttons all come from the recent-project entries in the application manager's
 * profile configuration, which ProjectItems turns into "stamp|path" strings. Picking a recent item
 * or a button hides the application file menu and asks the application manager to open that file.
 * Picking a recent place instead opens a file dialog in that folder. Reset clears the selections
 * and rebuilds the lists and buttons, and it runs after each recent-item pick and each button
 * click.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SourceCode.MelneLin.Common;
using ComponentFactory.Krypton.Toolkit;
using System.Linq;

using SourceCode.Workflow.Client;
using SourceCode.Workflow.Authoring;

#endregion

namespace SourceCode.MelneLin
{
	public class ctlRecentItems : UserControl
	{
		#region Private Data
		/// <summary>
		/// Stays null with the parameterless constructor, so it must be assigned through
		/// ApplicationManager before ProjectItems, the quick-access builder or Theme run, because
		/// they dereference it.
		/// </summary>
		private K2ApplicationManager _applicationmanager;
		/// <summary>
		/// Host-owned panel handed in through QAPanel; the quick-access builder clears and resizes
		/// it and does nothing while it is null.
		/// </summary>
		private KryptonPanel _qaPanel;
		/// <summary>
		/// Caps the recent lists and the quick-access count, and is also used as the top offset of
		/// the first quick-access button.
		/// </summary>
		private const int recentLimit = 15;

		private IContainer components;
		private KryptonSplitContainer kryptonSplitContainer1;
		private Panel pnlMainParentLeft;
		private KryptonListBox lstRecentDocs;
		private Panel pnlHeaderLeft;
		private KryptonLabel lblHeaderLeft;
		private PictureBox picDiv2;
		private Panel pnFooterParent;
		private KryptonNumericUpDown cmbQuickAccess;
		private KryptonCheckBox chkQuickAccess;
		private PictureBox picDiv3;
		private Panel pnlMainParentRight;
		private KryptonListBox lstRecentPlaces;
		private Panel pnlHeaderRight;
		private PictureBox picDiv1;
		private KryptonLabel lblHeaderRight;
		private KryptonPanel pnlMargin;
		#endregion

		#region Constructors
		public ctlRecentItems()
		{
			InitializeComponent();
			PostInitializeComponent();
		}

		public ctlRecentItems(K2ApplicationManager ApplicationManager)
		{
			_applicationmanager = ApplicationManager;
			InitializeComponent();
			PostInitializeComponent();
		}

		/// <summary>
		/// The up-down control starts disabled, so the first CheckedChanged only enables it and
		/// builds no buttons, since the builder runs only when it is already enabled.
		/// </summary>
		private void PostInitializeComponent()
		{
			lblHeaderLeft.Values.Text = Resources.Resource2.String_RibbonFile_RecentHeading;
			lblHeaderRight.Values.Text = Resources.Resource2.String_RibbonFile_RecentPlacesHeading;
			chkQuickAccess.Text = Resources.Resource2.String_RibbonFile_QAAcessesLable;
			cmbQuickAccess.Enabled = false;
			cmbQuickAccess.Text = "4";
			kryptonSplitContainer1.SplitterWidth = 0;
			lstRecentDocs.SelectedIndexChanged += new EventHandler(lstRecentDocs_SelectedIndexChanged);
			lstRecentPlaces.SelectedIndexChanged += new EventHandler(lstRecentPlaces_SelectedIndexChanged);


		}

		/// <summary>
		/// Exact duplicate strings are dropped, but one path with two timestamps stays twice. Sort
		/// then Reverse gives descending string order, so the timestamp prefix decides the order.
		/// </summary>
		private List<string> ProjectItems()
		{
			var projectItems = new List<string>();

			foreach (RecentProject recent in this.ApplicationManager.MelneLinProfileConfiguration.RecentProject)
			{
				var i = recent.TimeStamp + "|" + recent.Path;
				if (!projectItems.Contains(i))
					projectItems.Add(i);
			}

			projectItems.Sort();
			projectItems.Reverse();
			
			return projectItems;
		}

		/// <summary>
		/// A caller's list must use the same "stamp|path" form, and null reads the profile again.
		/// Missing files are skipped. count starts at -1, rises only when a new title is added, and
		/// is checked before each entry: after 16 titles it is 15 and the method returns, so at
		/// most 16 titles show.
		/// </summary>
		public void BuildRecentItemsAndPlaces(List<string> projectItems)
		{
			
			if (projectItems == null)
				projectItems = ProjectItems();

			lstRecentDocs.Items.Clear();
			lstRecentPlaces.Items.Clear();
			
			var addedTitles = new List<string>();
			var addedPlaces = new List<string>();
			var count = -1;

			foreach (var projectItem in projectItems)
			{
				if (count >= recentLimit)
					return;

				var stamp = projectItem.Split('|')[0];
				var projectPath = projectItem.Split('|')[1];

				if (File.Exists(projectPath))
				{	
					var projTitle = Shared.FileName(projectPath, false);
					// Titles compare by file name only, so a second project with the same name in
					// another folder is not listed, yet its folder can still be added to places.
					if (!addedTitles.Contains(projTitle))
					{
						var kitem = new KryptonListItem();
						kitem.ShortText = projTitle;
						kitem.Image = (Image)Resources.Resource2.Image_K2Project_32x32;
						kitem.Tag = projectPath;
						lstRecentDocs.Items.Add(kitem);

						addedTitles.Add(projTitle);
						count++;
					}
					
					// The place keeps the project path as its Tag, not the folder; the places
					// handler takes the parent again to start its dialog there.
					var folder = Directory.GetParent(projectPath).FullName;
					if (!addedPlaces.Contains(folder))
					{
						var kitem = new KryptonListItem();
						kitem.ShortText = folder;
						kitem.Tag = projectPath;
						kitem.Image = (Image)Resources.Resource2.Image_OpenFolder_32x32;
						lstRecentPlaces.Items.Add(kitem);

						addedPlaces.Add(folder);
					}
				}
			}
		}

		/// <summary>
		/// Clears both selections, then rebuilds both lists from the profile. The last call
		/// rebuilds the quick-access buttons only when the up-down control is already enabled.
		/// </summary>
		public void Reset()
		{
			lstRecentDocs.SelectedIndex = -1;
			lstRecentPlaces.SelectedIndex = -1;
			BuildRecentItemsAndPlaces(null);
			chkQuickAccess_CheckedChanged(null, null);
		}

		#endregion

		#region Quick Access
		/// <summary>
		/// Runs on every value change and from Reset; unlike the lists, it does not check that
		/// files exist, leaving that to the click handler.
		/// </summary>
		private void BuildQuickAccessPanel()
		{
			if (_qaPanel == null)
				return;

			_qaPanel.Controls.Clear();
			_qaPanel.Height = 0;

			if (!chkQuickAccess.Checked)
				return;

			var addedTitles = new List<string>();
			
			PictureBox picDiv1 = new PictureBox();
			picDiv1.Image = global::SourceCode.MelneLin.Resources.Resource2.line;
			picDiv1.Height = 5;
			picDiv1.BackColor = Color.Transparent;
			picDiv1.Width = _qaPanel.Width;
			_qaPanel.Controls.Add(picDiv1);
			_qaPanel.Height = 10;

			var count = 0;
			var height = 30;
			// The first button sits at top 15 and each later one 35 below the previous, giving 15,
			// 50, 85.
			var top = recentLimit;

			foreach (string projectItem in ProjectItems())
			{
				var stamp = projectItem.Split('|')[0];
				var projectPath = projectItem.Split('|')[1];
				var projTitle = Shared.FileName(projectPath, false);
				
				if (!addedTitles.Contains(projTitle))
				{
					count++;
					// count rises before this test, so the value-th distinct title stops the loop
					// unbuilt: with 4, three buttons are made and count ends at 4.
					if (count.Equals((int)cmbQuickAccess.Value))
						break;
					var qButton = new KryptonButton();
					qButton.ButtonStyle = ButtonStyle.CalendarDay;
					qButton.Values.Image = (Image)Resources.Resource2.Image_K2Process_16x16;
					qButton.StateCommon.Content.LongText.Font = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
					qButton.StateCommon.Content.ShortText.Font = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
					qButton.StateTracking.Content.LongText.Font = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
					qButton.StateTracking.Content.ShortText.Font = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
					qButton.StatePressed.Content.ShortText.Font = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
					qButton.StatePressed.Content.LongText.Font = new Font("Segoe UI", 8, FontStyle.Regular, GraphicsUnit.Point, 0);
					qButton.Text = projTitle;
					qButton.Left = _qaPanel.Left + 17;
					qButton.Width = _qaPanel.Width - 22;
					qButton.Height = height;
					qButton.Tag = projectPath;
					qButton.Click += new EventHandler(qabutton_Click);
					
					if (count == 1)
					{
						qButton.Top = top;
					}
					else
					{
						qButton.Top = top + 35;
					}

					// Theme 3 gets a darker hover background; theme 1 and every other value get
					// the same light colors.
					if (Theme == 1)
					{
						qButton.StateNormal.Back.Color1 = Color.Transparent;
						qButton.StateNormal.Back.Color2 = Color.Transparent;
						qButton.StateNormal.Border.Color1 = Color.Transparent;
						qButton.StateNormal.Border.Color2 = Color.Transparent;

						qButton.StateTracking.Back.Color1 = Color.FromArgb(233, 242, 252);
						qButton.StateTracking.Back.Color2 = Color.Transparent;
						qButton.StateTracking.Border.Color1 = Color.FromArgb(82, 125, 224);
						qButton.StateTracking.Border.Color2 = Color.FromArgb(82, 125, 224);
					}
					else if (Theme == 3)
					{
						qButton.StateNormal.Back.Color1 = Color.Transparent;
						qButton.StateNormal.Back.Color2 = Color.Transparent;
						qButton.StateNormal.Border.Color1 = Color.Transparent;
						qButton.StateNormal.Border.Color2 = Color.Transparent;

						qButton.StateTracking.Back.Color1 = Color.FromArgb(94, 111, 135);
						qButton.StateTracking.Back.Color2 = Color.Transparent;
						qButton.StateTracking.Border.Color1 = Color.FromArgb(82, 125, 224);
						qButton.StateTracking.Border.Color2 = Color.FromArgb(82, 125, 224);
					}
					else
					{
						qButton.StateNormal.Back.Color1 = Color.Transparent;
						qButton.StateNormal.Back.Color2 = Color.Transparent;
						qButton.StateNormal.Border.Color1 = Color.Transparent;
						qButton.StateNormal.Border.Color2 = Color.Transparent;

						qButton.StateTracking.Back.Color1 = Color.FromArgb(233, 242, 252);
						qButton.StateTracking.Back.Color2 = Color.Transparent;
						qButton.StateTracking.Border.Color1 = Color.FromArgb(82, 125, 224);
						qButton.StateTracking.Border.Color2 = Color.FromArgb(82, 125, 224);
					}

					top = qButton.Top;
					_qaPanel.Controls.Add(qButton);

					addedTitles.Add(projTitle);
				}
				
			}
			// Adds 30 per count on top of the 10 for the divider; with the value 4 and enough
			// titles, that is 10 + 4 × 30 = 130.
			_qaPanel.Height = _qaPanel.Height + (height * count);
		}
		#endregion

		#region Properties
		public K2ApplicationManager ApplicationManager
		{
			get { return _applicationmanager; }
			set { _applicationmanager = value; }
		}

		public K2Ribbon K2RibbonService
		{
			get { return (K2Ribbon)ApplicationManager.GetService(typeof(IRibbon)); }
		}

		public K2ApplicationMenu K2ApplicationMenuService
		{
			get { return (K2ApplicationMenu)ApplicationManager.GetService(typeof(IAppicationFileMenu)); }
		}

		public KryptonPanel QAPanel
		{
			get { return _qaPanel; }
			set { _qaPanel = value; }
		}

		public int Theme
		{
			// Throws unless the application manager's MainForm is a frmStudioBaseForm.
			get { return ((frmStudioBaseForm)ApplicationManager.MainForm).Theme; }
		}
		#endregion

		#region Dispose
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes the designer container only on an explicit dispose, then lets the base control
		/// release itself.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region EventHandling
		/// <summary>
		/// The file is checked again because it may be gone since the buttons were built. Reset
		/// runs even when nothing opened, so the entries are rebuilt either way.
		/// </summary>
		void qabutton_Click(object sender, EventArgs e)
		{
			if (sender is KryptonButton)
			{
				var filePath = (string)((KryptonButton)sender).Tag;
				if (File.Exists(filePath))
				{
					K2ApplicationMenuService.Hide();
					ApplicationManager.Open(filePath);
				}
			}
			Reset();
		}

		void lstRecentPlaces_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (sender != null && sender is KryptonListBox)
			{
				KryptonListBox lb = (KryptonListBox)sender;
				if (lb.SelectedItem != null && lb.SelectedItem is KryptonListItem)
				{
					KryptonListItem item = (KryptonListItem)lb.SelectedItem;
					var filePath = (string)item.Tag;

					// Clearing the selection before showing the dialog lets the same place be
					// picked again later; this handler does not call Reset.
					lstRecentPlaces.SelectedIndex = -1;

					OpenFileDialog ofd = new OpenFileDialog();
					ofd.Filter = Resources.Resource2.String_RibbonFile_OpenFilter;
					ofd.InitialDirectory = Directory.GetParent(filePath).ToString();
					ofd.Title = Resources.Resource2.String_RibbonFile_OpenFileTitel;

					if (ofd.ShowDialog() == DialogResult.OK)
					{
						K2ApplicationMenuService.Hide();
						ApplicationManager.Open(ofd.FileName);
					}
				}
			}
		}

		void lstRecentDocs_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (sender != null && sender is KryptonListBox)
			{
				KryptonListBox lb = (KryptonListBox)sender;
				if (lb.SelectedItem != null && lb.SelectedItem is KryptonListItem)
				{
					KryptonListItem item = (KryptonListItem)lb.SelectedItem;
					// Cleared before opening so the same item raises a new selection change next
					// time.
					lstRecentDocs.SelectedIndex = -1;

					var filePath = (string)item.Tag;
					if (File.Exists(filePath))
					{
						K2ApplicationMenuService.Hide();
						ApplicationManager.Open(filePath);
					}
				}
			}
			Reset();
		}

		private void cmbQuickAccess_ValueChanged_1(object sender, EventArgs e)
		{
			// Values above 15 are pulled back to 15 before the panel is rebuilt.
			if (cmbQuickAccess.Value > recentLimit)
				cmbQuickAccess.Value = recentLimit;
			BuildQuickAccessPanel();
		}

		private void chkQuickAccess_CheckedChanged(object sender, EventArgs e)
		{
			if (cmbQuickAccess.Enabled)
				BuildQuickAccessPanel();
			// Copies the check box's Enabled state, not its Checked state, onto the up-down
			// control.
			cmbQuickAccess.Enabled = chkQuickAccess.Enabled;
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Lays out a 30-pixel white left margin and a fixed split container: recent items with a
		/// quick-access footer on the left, recent places on the right. The header texts set here
		/// are replaced by resource strings afterwards.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(ctlRecentItems));
			this.kryptonSplitContainer1 = new KryptonSplitContainer();
			this.pnlMainParentLeft = new Panel();
			this.lstRecentDocs = new KryptonListBox();
			this.pnlHeaderLeft = new Panel();
			this.lblHeaderLeft = new KryptonLabel();
			this.picDiv2 = new PictureBox();
			this.pnFooterParent = new Panel();
			this.cmbQuickAccess = new KryptonNumericUpDown();
			this.chkQuickAccess = new KryptonCheckBox();
			this.picDiv3 = new PictureBox();
			this.pnlMainParentRight = new Panel();
			this.lstRecentPlaces = new KryptonListBox();
			this.pnlHeaderRight = new Panel();
			this.picDiv1 = new PictureBox();
			this.lblHeaderRight = new KryptonLabel();
			this.pnlMargin = new KryptonPanel();
			((ISupportInitialize)(this.kryptonSplitContainer1)).BeginInit();
			this.kryptonSplitContainer1.Panel1.SuspendLayout();
			this.kryptonSplitContainer1.Panel2.SuspendLayout();
			this.kryptonSplitContainer1.SuspendLayout();
			this.pnlMainParentLeft.SuspendLayout();
			this.pnlHeaderLeft.SuspendLayout();
			((ISupportInitialize)(this.picDiv2)).BeginInit();
			this.pnFooterParent.SuspendLayout();
			((ISupportInitialize)(this.picDiv3)).BeginInit();
			this.pnlMainParentRight.SuspendLayout();
			this.pnlHeaderRight.SuspendLayout();
			((ISupportInitialize)(this.picDiv1)).BeginInit();
			((ISupportInitialize)(this.pnlMargin)).BeginInit();
			this.SuspendLayout();
			// 
			// kryptonSplitContainer1
			// 
			this.kryptonSplitContainer1.Cursor = Cursors.Default;
			this.kryptonSplitContainer1.Dock = DockStyle.Fill;
			this.kryptonSplitContainer1.IsSplitterFixed = true;
			this.kryptonSplitContainer1.Location = new Point(30, 0);
			this.kryptonSplitContainer1.Name = "kryptonSplitContainer1";
			this.kryptonSplitContainer1.Panel1.Controls.Add(this.pnlMainParentLeft);
			this.kryptonSplitContainer1.Panel1.Controls.Add(this.pnFooterParent);
			this.kryptonSplitContainer1.Panel2.Controls.Add(this.pnlMainParentRight);
			this.kryptonSplitContainer1.Size = new Size(720, 701);
			this.kryptonSplitContainer1.SplitterDistance = 331;
			this.kryptonSplitContainer1.StateCommon.Back.Color1 = Color.White;
			this.kryptonSplitContainer1.StateCommon.Back.Color2 = Color.White;
			this.kryptonSplitContainer1.StateNormal.Back.Color1 = Color.White;
			this.kryptonSplitContainer1.StateNormal.Back.Color2 = Color.White;
			this.kryptonSplitContainer1.TabIndex = 1;
			// 
			// pnlMainParentLeft
			// 
			this.pnlMainParentLeft.Controls.Add(this.lstRecentDocs);
			this.pnlMainParentLeft.Controls.Add(this.pnlHeaderLeft);
			this.pnlMainParentLeft.Dock = DockStyle.Fill;
			this.pnlMainParentLeft.Location = new Point(0, 0);
			this.pnlMainParentLeft.Name = "pnlMainParentLeft";
			this.pnlMainParentLeft.Size = new Size(331, 667);
			this.pnlMainParentLeft.TabIndex = 2;
			// 
			// lstRecentDocs
			// 
			this.lstRecentDocs.BorderStyle = PaletteBorderStyle.ButtonCalendarDay;
			this.lstRecentDocs.Dock = DockStyle.Fill;
			this.lstRecentDocs.Location = new Point(0, 73);
			this.lstRecentDocs.Name = "lstRecentDocs";
			this.lstRecentDocs.Size = new Size(331, 594);
			this.lstRecentDocs.TabIndex = 18;
			// 
			// pnlHeaderLeft
			// 
			this.pnlHeaderLeft.Controls.Add(this.lblHeaderLeft);
			this.pnlHeaderLeft.Controls.Add(this.picDiv2);
			this.pnlHeaderLeft.Dock = DockStyle.Top;
			this.pnlHeaderLeft.Location = new Point(0, 0);
			this.pnlHeaderLeft.Name = "pnlHeaderLeft";
			this.pnlHeaderLeft.Size = new Size(331, 73);
			this.pnlHeaderLeft.TabIndex = 17;
			// 
			// lblHeaderLeft
			// 
			this.lblHeaderLeft.Location = new Point(0, 31);
			this.lblHeaderLeft.Name = "lblHeaderLeft";
			this.lblHeaderLeft.Size = new Size(117, 23);
			this.lblHeaderLeft.StateCommon.LongText.Color1 = Color.FromArgb(94, 94, 94);
			this.lblHeaderLeft.StateCommon.LongText.Color2 = Color.FromArgb(94, 94, 94);
			this.lblHeaderLeft.StateCommon.ShortText.Color1 = Color.FromArgb(94, 94, 94);
			this.lblHeaderLeft.StateCommon.ShortText.Color2 = Color.FromArgb(94, 94, 94);
			this.lblHeaderLeft.StateCommon.ShortText.Font = new Font("Ebrima", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.lblHeaderLeft.TabIndex = 16;
			this.lblHeaderLeft.Values.Text = "{Recent Items}";
			// 
			// picDiv2
			// 
			this.picDiv2.Dock = DockStyle.Bottom;
			this.picDiv2.Image = ((Image)(resources.GetObject("picDiv2.Image")));
			this.picDiv2.Location = new Point(0, 58);
			this.picDiv2.Name = "picDiv2";
			this.picDiv2.Size = new Size(331, 15);
			this.picDiv2.TabIndex = 15;
			this.picDiv2.TabStop = false;
			// 
			// pnFooterParent
			// 
			this.pnFooterParent.Controls.Add(this.cmbQuickAccess);
			this.pnFooterParent.Controls.Add(this.chkQuickAccess);
			this.pnFooterParent.Controls.Add(this.picDiv3);
			this.pnFooterParent.Dock = DockStyle.Bottom;
			this.pnFooterParent.Location = new Point(0, 667);
			this.pnFooterParent.Name = "pnFooterParent";
			this.pnFooterParent.Size = new Size(331, 34);
			this.pnFooterParent.TabIndex = 1;
			// 
			// cmbQuickAccess
			// 
			this.cmbQuickAccess.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.cmbQuickAccess.Location = new Point(264, 10);
			this.cmbQuickAccess.Name = "cmbQuickAccess";
			this.cmbQuickAccess.Size = new Size(64, 21);
			this.cmbQuickAccess.TabIndex = 18;
			this.cmbQuickAccess.ValueChanged += new EventHandler(this.cmbQuickAccess_ValueChanged_1);
			// 
			// chkQuickAccess
			// 
			this.chkQuickAccess.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left)));
			this.chkQuickAccess.Location = new Point(3, 10);
			this.chkQuickAccess.Name = "chkQuickAccess";
			this.chkQuickAccess.Size = new Size(102, 20);
			this.chkQuickAccess.StateCommon.LongText.Color1 = Color.FromArgb(94, 94, 94);
			this.chkQuickAccess.StateCommon.LongText.Color2 = Color.FromArgb(94, 94, 94);
			this.chkQuickAccess.StateCommon.ShortText.Color1 = Color.FromArgb(94, 94, 94);
			this.chkQuickAccess.StateCommon.ShortText.Color2 = Color.FromArgb(94, 94, 94);
			this.chkQuickAccess.StateCommon.ShortText.Font = new Font("Ebrima", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.chkQuickAccess.TabIndex = 17;
			this.chkQuickAccess.Values.Text = "{Quick Access}";
			this.chkQuickAccess.CheckedChanged += new EventHandler(this.chkQuickAccess_CheckedChanged);
			// 
			// picDiv3
			// 
			this.picDiv3.Dock = DockStyle.Top;
			this.picDiv3.Image = ((Image)(resources.GetObject("picDiv3.Image")));
			this.picDiv3.Location = new Point(0, 0);
			this.picDiv3.Name = "picDiv3";
			this.picDiv3.Size = new Size(331, 10);
			this.picDiv3.TabIndex = 16;
			this.picDiv3.TabStop = false;
			// 
			// pnlMainParentRight
			// 
			this.pnlMainParentRight.Controls.Add(this.lstRecentPlaces);
			this.pnlMainParentRight.Controls.Add(this.pnlHeaderRight);
			this.pnlMainParentRight.Dock = DockStyle.Fill;
			this.pnlMainParentRight.Location = new Point(0, 0);
			this.pnlMainParentRight.Name = "pnlMainParentRight";
			this.pnlMainParentRight.Size = new Size(384, 701);
			this.pnlMainParentRight.TabIndex = 3;
			// 
			// lstRecentPlaces
			// 
			this.lstRecentPlaces.BorderStyle = PaletteBorderStyle.ButtonCalendarDay;
			this.lstRecentPlaces.Dock = DockStyle.Fill;
			this.lstRecentPlaces.Location = new Point(0, 73);
			this.lstRecentPlaces.Name = "lstRecentPlaces";
			this.lstRecentPlaces.Size = new Size(384, 628);
			this.lstRecentPlaces.TabIndex = 19;
			// 
			// pnlHeaderRight
			// 
			this.pnlHeaderRight.Controls.Add(this.picDiv1);
			this.pnlHeaderRight.Controls.Add(this.lblHeaderRight);
			this.pnlHeaderRight.Dock = DockStyle.Top;
			this.pnlHeaderRight.Location = new Point(0, 0);
			this.pnlHeaderRight.Name = "pnlHeaderRight";
			this.pnlHeaderRight.Size = new Size(384, 73);
			this.pnlHeaderRight.TabIndex = 18;
			// 
			// picDiv1
			// 
			this.picDiv1.Dock = DockStyle.Bottom;
			this.picDiv1.Image = ((Image)(resources.GetObject("picDiv1.Image")));
			this.picDiv1.Location = new Point(0, 58);
			this.picDiv1.Name = "picDiv1";
			this.picDiv1.Size = new Size(384, 15);
			this.picDiv1.TabIndex = 16;
			this.picDiv1.TabStop = false;
			// 
			// lblHeaderRight
			// 
			this.lblHeaderRight.Location = new Point(-2, 31);
			this.lblHeaderRight.Name = "lblHeaderRight";
			this.lblHeaderRight.Size = new Size(122, 23);
			this.lblHeaderRight.StateCommon.LongText.Color1 = Color.FromArgb(94, 94, 94);
			this.lblHeaderRight.StateCommon.LongText.Color2 = Color.FromArgb(94, 94, 94);
			this.lblHeaderRight.StateCommon.ShortText.Color1 = Color.FromArgb(94, 94, 94);
			this.lblHeaderRight.StateCommon.ShortText.Color2 = Color.FromArgb(94, 94, 94);
			this.lblHeaderRight.StateCommon.ShortText.Font = new Font("Ebrima", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			this.lblHeaderRight.TabIndex = 17;
			this.lblHeaderRight.Values.Text = "{Recent Places}";
			// 
			// pnlMargin
			// 
			this.pnlMargin.Dock = DockStyle.Left;
			this.pnlMargin.Location = new Point(0, 0);
			this.pnlMargin.Name = "pnlMargin";
			this.pnlMargin.Size = new Size(30, 701);
			this.pnlMargin.StateCommon.Color1 = Color.White;
			this.pnlMargin.StateCommon.Color2 = Color.White;
			this.pnlMargin.StateNormal.Color1 = Color.White;
			this.pnlMargin.StateNormal.Color2 = Color.White;
			this.pnlMargin.TabIndex = 2;
			// 
			// ctlRecentItems
			// 
			this.BackColor = Color.White;
			this.Controls.Add(this.kryptonSplitContainer1);
			this.Controls.Add(this.pnlMargin);
			this.Name = "ctlRecentItems";
			this.Size = new Size(750, 701);
			this.kryptonSplitContainer1.Panel1.ResumeLayout(false);
			this.kryptonSplitContainer1.Panel2.ResumeLayout(false);
			((ISupportInitialize)(this.kryptonSplitContainer1)).EndInit();
			this.kryptonSplitContainer1.ResumeLayout(false);
			this.pnlMainParentLeft.ResumeLayout(false);
			this.pnlHeaderLeft.ResumeLayout(false);
			this.pnlHeaderLeft.PerformLayout();
			((ISupportInitialize)(this.picDiv2)).EndInit();
			this.pnFooterParent.ResumeLayout(false);
			this.pnFooterParent.PerformLayout();
			((ISupportInitialize)(this.picDiv3)).EndInit();
			this.pnlMainParentRight.ResumeLayout(false);
			this.pnlHeaderRight.ResumeLayout(false);
			this.pnlHeaderRight.PerformLayout();
			((ISupportInitialize)(this.picDiv1)).EndInit();
			((ISupportInitialize)(this.pnlMargin)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
