/*
 * A WinForms user control that shows one reflected module inside a caption pane: the module name
 * in the caption bar, and below it a panel of clickable rows built from the module's custom and
 * reflected functions. When the module's package type is SQL, it shows a selection-field link and
 * a test-query icon in place of those rows. BindData must run first, because it stores the parent
 * iNetComponentHeader and the ReflectedModule that every later member reads and edits. Tree nodes
 * dropped on the panel become new ReflectedFunction entries. Renames, drops and deletions set the
 * parent editor's isDirty flag, and list changes are redrawn through ShowModule.
 */
using System;
using System.Net;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Data;
using System.Windows.Forms;
using SourceCode.ServiceObjectModel.Core;
using SourceCode.ServiceObjectModel.Core.Metadata;
using ServiceObjectModelObjectExplorer.ServiceObjectModelExplorer;
using Vsip.ServiceObjectModelComposer.Editors.ServiceWizards;
using Vsip.ServiceObjectModelComposer.Helper;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
	public class iNetModuleHeader : UserControl
	{
		private PictureBox pictureBox1;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// The module being shown and edited. It is assigned only in BindData, so the properties
		/// and handlers that read it depend on BindData having run.
		/// </summary>
		private ReflectedModule ModuleInformation;
		private SteepValley.Windows.Forms.XPCaptionPane ctrlModuleCaption;
		private SteepValley.Windows.Forms.XPGradientPanel xpGradientPanel1;
		private SteepValley.Windows.Forms.XPLine xpLine1;
		private SteepValley.Windows.Forms.XPLinkedLabelIcon llDelete;
		private ToolTip toolTip1;
		private SteepValley.Windows.Forms.XPLinkedLabelIcon lbQuery;
		private PictureBox pbTestQuery;

		private SteepValley.Windows.Forms.XPLinkedLabelIcon llAddCustomMethod;
	    /// <summary>
	    /// Inline rename box, hidden by the designer code and shown only while the caption is being
	    /// edited.
	    /// </summary>
	    private TextBox tbServiceCaption;
        /// <summary>
        /// Holds the rows that ShowModule creates at run time, and is also the drop target for tree
        /// nodes.
        /// </summary>
        private Panel listFunctions;
		/// <summary>
		/// Owning header. Through it this control reaches the editor, the progress bar and the
		/// wizards.
		/// </summary>
		private iNetComponentHeader ParentComponent;

	    /// <summary>
	    /// Fetched from the parent's editor on every access rather than cached, so it reflects
	    /// whatever component the editor currently holds.
	    /// </summary>
	    private ComponentInformation ParentComponentInformation
		{
            get { return this.ParentComponent.Editor.GetBusinessComponent(); }
		}

		/// <summary>
		/// The setter always rewrites the caption with the same five-space prefix that ShowModule
		/// uses. It only touches the module and isDirty when the name really differs, so assigning
		/// the current name again leaves the editor clean.
		/// </summary>
		public string ModuleName
		{
			get { return this.ModuleInformation.GeneratorInformation.Name; }
			set
			{
				//Change the title
				this.ctrlModuleCaption.CaptionText = "     " + value;
				if (this.ModuleInformation.GeneratorInformation.Name != value)
				{
					this.ModuleInformation.GeneratorInformation.Name = value;
					this.ParentComponent.Editor.isDirty = true;
				}
			}
		}

		/// <summary>
		/// Passes straight through to the module. Changing it neither marks the editor dirty nor
		/// rebuilds the rows, so callers must call ShowModule themselves to switch between the SQL
		/// and function layouts.
		/// </summary>
		public SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages ComponentPackagetype
		{
			get { return this.ModuleInformation.PackageType; }
			set
			{
				this.ModuleInformation.PackageType = value; 
			}
		}

		/// <summary>
		/// Reparents the icon, the delete link and the rename box from the pane onto its caption
		/// bar, so they sit on the gradient. This must follow InitializeComponent, which creates
		/// these controls.
		/// </summary>
		public iNetModuleHeader()
		{
			this.InitializeComponent();
			//Putting the pictureboxes inside the gradient, so does the icons
			this.pictureBox1.Parent = this.ctrlModuleCaption.CaptionControl;
			this.llDelete.Parent = this.ctrlModuleCaption.CaptionControl;
            this.tbServiceCaption.Parent = this.ctrlModuleCaption.CaptionControl;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		
		/// <summary>
		/// Designer layout. Some handler names differ from their controls: the Add Custom Method
		/// link is wired to llShowKeyFields_LinkClicked, the lbQuery link to pbQuery_Click, and
		/// both drag events of listFunctions to the lbFunctions handlers.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iNetModuleHeader));
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
            this.tbServiceCaption = new System.Windows.Forms.TextBox();
			this.llDelete = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
            this.listFunctions = new System.Windows.Forms.Panel();
			this.pbTestQuery = new System.Windows.Forms.PictureBox();
			this.lbQuery = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.llAddCustomMethod = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.xpLine1 = new SteepValley.Windows.Forms.XPLine();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.ctrlModuleCaption.SuspendLayout();
			this.xpGradientPanel1.SuspendLayout();
            this.listFunctions.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbTestQuery)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
			this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
			this.pictureBox1.Location = new System.Drawing.Point(2, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(21, 21);
			this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBox1.TabIndex = 3;
			this.pictureBox1.TabStop = false;
			// 
			// ctrlModuleCaption
			// 
			this.ctrlModuleCaption.BackColor = System.Drawing.Color.White;
			// 
			// 
			// 
			this.ctrlModuleCaption.CaptionControl.Active = true;
			this.ctrlModuleCaption.CaptionControl.ActiveGradientHighColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.ctrlModuleCaption.CaptionControl.ActiveGradientLowColor = System.Drawing.Color.Black;
			this.ctrlModuleCaption.CaptionControl.ActiveTextColor = System.Drawing.Color.White;
			this.ctrlModuleCaption.CaptionControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctrlModuleCaption.CaptionControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
			this.ctrlModuleCaption.CaptionControl.InactiveGradientHighColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.ctrlModuleCaption.CaptionControl.InactiveGradientLowColor = System.Drawing.Color.Black;
            this.ctrlModuleCaption.CaptionControl.Location = new System.Drawing.Point(1, 1);
			this.ctrlModuleCaption.CaptionControl.Name = "caption";
			this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(213, 20);
			this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
			this.ctrlModuleCaption.CaptionControl.DoubleClick += new System.EventHandler(this.ctrlModuleCaption_CaptionControl_DoubleClick);
			this.ctrlModuleCaption.CaptionControl.Leave += new System.EventHandler(this.ctrlModuleCaption_CaptionControl_Leave);
			this.ctrlModuleCaption.CaptionText = "";
            this.ctrlModuleCaption.Controls.Add(this.tbServiceCaption);
			this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
			this.ctrlModuleCaption.Controls.Add(this.llDelete);
			this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
			this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctrlModuleCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
			this.ctrlModuleCaption.Name = "ctrlModuleCaption";
			this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
			this.ctrlModuleCaption.Size = new System.Drawing.Size(215, 184);
			this.ctrlModuleCaption.TabIndex = 9;
			this.ctrlModuleCaption.Enter += new System.EventHandler(this.ctrlModuleCaption_Enter);
            // 
            // tbServiceCaption
            // 
            this.tbServiceCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbServiceCaption.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbServiceCaption.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbServiceCaption.Location = new System.Drawing.Point(24, 1);
            this.tbServiceCaption.Name = "tbServiceCaption";
            this.tbServiceCaption.Size = new System.Drawing.Size(169, 18);
            this.tbServiceCaption.TabIndex = 14;
            this.tbServiceCaption.Visible = false;
            this.tbServiceCaption.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbServiceCaption_KeyDown);
            this.tbServiceCaption.Leave += new System.EventHandler(this.tbServiceCaption_Leave);
            this.tbServiceCaption.Validated += new System.EventHandler(this.tbServiceCaption_Validated_1);
			// 
			// llDelete
			// 
			this.llDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.llDelete.BackColor = System.Drawing.Color.Transparent;
			this.llDelete.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(159)), ((System.Byte)(159)), ((System.Byte)(0)));
			this.llDelete.Icon = ((System.Drawing.Icon)(resources.GetObject("llDelete.Icon")));
			this.llDelete.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.llDelete.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llDelete.LinkColor = System.Drawing.Color.White;
			this.llDelete.Location = new System.Drawing.Point(193, 3);
			this.llDelete.Name = "llDelete";
			this.llDelete.Size = new System.Drawing.Size(96, 15);
			this.llDelete.TabIndex = 13;
			this.llDelete.Text = "LinkLabel1";
			this.toolTip1.SetToolTip(this.llDelete, "Remove this module from list");
			this.llDelete.VisitedLinkColor = System.Drawing.Color.White;
			this.llDelete.Click += new System.EventHandler(this.llDelete_Click);
			// 
			// xpGradientPanel1
			// 
			this.xpGradientPanel1.BackColor = System.Drawing.SystemColors.Info;
			this.xpGradientPanel1.Controls.Add(this.listFunctions);
			this.xpGradientPanel1.Controls.Add(this.llAddCustomMethod);
			this.xpGradientPanel1.Controls.Add(this.xpLine1);
			this.xpGradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xpGradientPanel1.EndColor = System.Drawing.SystemColors.ControlLightLight;
			this.xpGradientPanel1.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.xpGradientPanel1.Location = new System.Drawing.Point(1, 1);
			this.xpGradientPanel1.Name = "xpGradientPanel1";
			this.xpGradientPanel1.Size = new System.Drawing.Size(213, 182);
			this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
			this.xpGradientPanel1.TabIndex = 8;
			// 
			// listFunctions
			// 
            this.listFunctions.AllowDrop = true;
            this.listFunctions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listFunctions.AutoScroll = true;
            this.listFunctions.BackColor = System.Drawing.Color.Transparent;
            this.listFunctions.Controls.Add(this.pbTestQuery);
            this.listFunctions.Controls.Add(this.lbQuery);
            this.listFunctions.Location = new System.Drawing.Point(4, 55);
            this.listFunctions.Name = "listFunctions";
            this.listFunctions.Size = new System.Drawing.Size(205, 124);
            this.listFunctions.TabIndex = 14;
            this.listFunctions.DragDrop += new System.Windows.Forms.DragEventHandler(this.lbFunctions_DragDrop);
            this.listFunctions.DragEnter += new System.Windows.Forms.DragEventHandler(this.lbFunctions_DragEnter);
            // 
            // pbTestQuery
            // 
            this.pbTestQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.pbTestQuery.Image = ((System.Drawing.Image)(resources.GetObject("pbTestQuery.Image")));
			this.pbTestQuery.Location = new System.Drawing.Point(186, 8);
			this.pbTestQuery.Name = "pbTestQuery";
			this.pbTestQuery.Size = new System.Drawing.Size(16, 16);
			this.pbTestQuery.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pbTestQuery.TabIndex = 1;
			this.pbTestQuery.TabStop = false;
			this.pbTestQuery.Visible = false;
			this.pbTestQuery.Click += new System.EventHandler(this.pbTestQuery_Click);
			// 
			// lbQuery
			// 
			this.lbQuery.BackColor = System.Drawing.Color.Transparent;
			this.lbQuery.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(96)), ((System.Byte)(96)), ((System.Byte)(96)));
			this.lbQuery.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.lbQuery.Icon = ((System.Drawing.Icon)(resources.GetObject("lbQuery.Icon")));
			this.lbQuery.LinkArea = new System.Windows.Forms.LinkArea(0, 21);
			this.lbQuery.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.lbQuery.LinkColor = System.Drawing.Color.Black;
			this.lbQuery.Location = new System.Drawing.Point(3, 8);
			this.lbQuery.Name = "lbQuery";
			this.lbQuery.Size = new System.Drawing.Size(146, 15);
			this.lbQuery.TabIndex = 0;
			this.lbQuery.Text = "Show Selection Fields";
			this.lbQuery.Visible = false;
			this.lbQuery.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
			this.lbQuery.LinkClicked += new System.EventHandler(this.pbQuery_Click);
			// 
			// llAddCustomMethod
			// 
			this.llAddCustomMethod.BackColor = System.Drawing.Color.Transparent;
			this.llAddCustomMethod.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(159)), ((System.Byte)(159)), ((System.Byte)(0)));
			this.llAddCustomMethod.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.llAddCustomMethod.Icon = ((System.Drawing.Icon)(resources.GetObject("llAddCustomMethod.Icon")));
			this.llAddCustomMethod.LinkArea = new System.Windows.Forms.LinkArea(0, 17);
			this.llAddCustomMethod.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llAddCustomMethod.LinkColor = System.Drawing.Color.Black;
            this.llAddCustomMethod.Location = new System.Drawing.Point(4, 24);
			this.llAddCustomMethod.Name = "llAddCustomMethod";
			this.llAddCustomMethod.Size = new System.Drawing.Size(136, 15);
			this.llAddCustomMethod.TabIndex = 13;
			this.llAddCustomMethod.Text = "Add Custom Method";
			this.llAddCustomMethod.VisitedLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(128)), ((System.Byte)(0)), ((System.Byte)(128)));
			this.llAddCustomMethod.LinkClicked += new System.EventHandler(this.llShowKeyFields_LinkClicked);
			// 
			// xpLine1
			// 
			this.xpLine1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
			| System.Windows.Forms.AnchorStyles.Right)));
			this.xpLine1.BackColor = System.Drawing.Color.Transparent;
            this.xpLine1.Location = new System.Drawing.Point(3, 45);
			this.xpLine1.Name = "xpLine1";
			this.xpLine1.Size = new System.Drawing.Size(207, 3);
			this.xpLine1.TabIndex = 11;
			// 
			// iNetModuleHeader
			// 
			this.BackColor = System.Drawing.SystemColors.Info;
			this.Controls.Add(this.ctrlModuleCaption);
			this.Name = "iNetModuleHeader";
			this.Size = new System.Drawing.Size(215, 184);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.iNetModuleHeader_Paint);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.iNetModuleHeader_KeyDown);
			this.Resize += new System.EventHandler(this.iNetModuleHeader_Resize);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ctrlModuleCaption.ResumeLayout(false);
			this.ctrlModuleCaption.PerformLayout();
			this.xpGradientPanel1.ResumeLayout(false);
            this.listFunctions.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pbTestQuery)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		/// <summary>
		/// Entry point after construction. The parent and module must be stored before ShowModule
		/// runs, because it reads both.
		/// </summary>
		public void BindData(iNetComponentHeader Parent, ReflectedModule module)
		{
			this.ParentComponent = Parent;
			this.ModuleInformation = module;
			this.ShowModule();
		}

		/// <summary>
		/// Rebuilds the caption and the function rows from ModuleInformation, with layout suspended
		/// for the whole rebuild.
		/// </summary>
		private void ShowModule()
		{
			this.SuspendLayout();
			try
			{
				this.ctrlModuleCaption.CaptionText = "     " + this.ModuleInformation.GeneratorInformation.Name;
				// The SQL branch only toggles the designer's query controls. It leaves
				// listFunctions as it is.
				if (this.ModuleInformation.PackageType == SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.SQL)
				{
					this.lbQuery.Visible = true;
					this.pbTestQuery.Visible = true;
					this.llAddCustomMethod.Visible = false;
				}
				else
				{
					// Clearing also removes the designer-placed lbQuery and pbTestQuery, which are
					// children of this panel.
					this.listFunctions.Controls.Clear();
					foreach (CustomFunction customFunction in this.ModuleInformation.CustomFunctions)
					{
						// Each row sits 20 pixels below the last control added. That control is
						// the previous row's delete icon, which shares its row's top. For example,
						// rows land at 5, 25 and 45, and reflected rows continue the sequence
						// after the custom ones.
						int top = 5;
                        if (this.listFunctions.Controls.Count > 0)
                        {
                            top = this.listFunctions.Controls[this.listFunctions.Controls.Count - 1].Top + 20;
                        }
						SteepValley.Windows.Forms.XPLinkedLabelIcon linkActions = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
						linkActions.Tag = customFunction;
						linkActions.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Vsip.ServiceObjectModelComposer.Editors.Icons.CustomMethod.ico"));
						linkActions.Left = 0;
						linkActions.Font = new Font("Microsoft Sans Serif", 9);
						linkActions.Top = top;
                        linkActions.AutoSize = true;
						linkActions.Click += new EventHandler(this.llFunctionName_Click);
						linkActions.LinkClicked += new EventHandler(this.llFunctionName_Click);
						this.toolTip1.SetToolTip(linkActions, "Modify function structure");
						Graphics gr = this.CreateGraphics();
						string originalValue = customFunction.FriendlyName;
						SizeF nameSize = gr.MeasureString(originalValue, linkActions.Font);
						// The text width plus 16 for the icon must fit within the panel width
						// minus 65, which keeps it left of the action icons. With a 205-pixel
						// panel the limit is 140, so the text may measure at most 124. Characters
						// are dropped one at a time and remeasured with "..." appended until the
						// text fits.
						if (nameSize.Width + 16 > this.listFunctions.Width - 65)
						{
							do
							{
								originalValue = originalValue.Remove(originalValue.Length - 1, 1);
								nameSize = gr.MeasureString(originalValue + "...", linkActions.Font);
							} while (nameSize.Width + 16 > this.listFunctions.Width - 65);
							originalValue += "...";
						}
						linkActions.Text = originalValue;
						this.listFunctions.Controls.Add(linkActions);
						// The second control of a custom row is a text-less delete icon at Width
						// minus 40. It shares the row's top and its Tag, so the delete handler
						// knows which function to remove.
						linkActions = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
						linkActions.Text = "";
						linkActions.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Vsip.ServiceObjectModelComposer.Editors.Icons.DeleteFunction.ico"));
                        linkActions.Tag = customFunction;
						linkActions.Font = new Font("Microsoft Sans Serif", 9);
                        linkActions.Left = this.listFunctions.Width - 40;
						linkActions.Top = top;
						linkActions.Width = 16;
						linkActions.Click += new EventHandler(this.ll_DeleteFunctionClick);
						this.toolTip1.SetToolTip(linkActions, "Remove function from list");
						this.listFunctions.Controls.Add(linkActions);
					}
					// Reflected rows get three controls: the name label, a test icon at Width
					// minus 60 and a delete icon at Width minus 40, all tagged with the same
					// function.
					foreach (ReflectedFunction reflectedFunction in this.ModuleInformation.ReflectedFunctions)
					{
						int top = 5;
                        if (this.listFunctions.Controls.Count > 0)
                        {
                            top = this.listFunctions.Controls[this.listFunctions.Controls.Count - 1].Top + 20;
                        }
						SteepValley.Windows.Forms.XPLinkedLabelIcon linkActions = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
						linkActions.Tag = reflectedFunction;
						linkActions.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Vsip.ServiceObjectModelComposer.Editors.Icons.Method.ico"));
						linkActions.Left = 0;
						linkActions.Top = top;
						linkActions.Font = new Font("Microsoft Sans Serif", 9);
                        linkActions.AutoSize = true;
						linkActions.Click += new EventHandler(this.llFunctionName_Click);
						linkActions.LinkClicked += new EventHandler(this.llFunctionName_Click);
						Graphics gr = this.CreateGraphics();
						string originalValue = reflectedFunction.FriendlyName;
						if (gr.MeasureString(originalValue, linkActions.Font).Width + 16 > this.listFunctions.Width - 65)
						{
							SizeF nameSize;
							do
							{
								originalValue = originalValue.Remove(originalValue.Length - 1, 1);
								nameSize = gr.MeasureString(originalValue + "...", linkActions.Font);
							} while (nameSize.Width + 16 > this.listFunctions.Width - 65);
							originalValue += "...";
						}
						linkActions.Text = originalValue;
						// Unlike custom rows, the name's tooltip holds the full untruncated name,
						// so truncated entries can still be read.
						this.toolTip1.SetToolTip(linkActions, reflectedFunction.FriendlyName);
						this.listFunctions.Controls.Add(linkActions);
						//Testcockpit
						linkActions = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
						linkActions.Text = "";
						linkActions.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Vsip.ServiceObjectModelComposer.Editors.Icons.Testcockpit.ico"));
                        linkActions.Tag = reflectedFunction;
						linkActions.Font = new Font("Microsoft Sans Serif", 9);
                        linkActions.Left = this.listFunctions.Width - 60;
						linkActions.Top = top;
						linkActions.Width = 16;
                        linkActions.Click += new System.EventHandler(this.ll_TestcockpitClick);
						this.toolTip1.SetToolTip(linkActions, "Test Function in Test Cockpit");
						this.listFunctions.Controls.Add(linkActions);
						linkActions = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
						linkActions.Text = "";
						linkActions.Icon = new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("Vsip.ServiceObjectModelComposer.Editors.Icons.DeleteFunction.ico"));
                        linkActions.Tag = reflectedFunction;
						linkActions.Font = new Font("Microsoft Sans Serif", 9);
                        linkActions.Left = this.listFunctions.Width - 40;
						linkActions.Top = top;
						linkActions.Width = 16;
						linkActions.Click += new EventHandler(this.ll_DeleteFunctionClick);
						this.toolTip1.SetToolTip(linkActions, "Remove function from list");
						this.listFunctions.Controls.Add(linkActions);
					}
				}
			}
			finally
			{
				// In a finally block so layout resumes even if loading an icon resource or
				// measuring text throws.
				this.ResumeLayout();
			}
		}

		/// <summary>
		/// Centers the icon on the control's width using integer division. For example, a width of
		/// 215 gives 107 - 10 = 97.
		/// </summary>
		private void iNetModuleHeader_Resize(object sender, EventArgs e)
		{
			this.pictureBox1.Left = this.Width / 2 - this.pictureBox1.Width / 2;
		}

		private void iNetModuleHeader_Paint(object sender, PaintEventArgs e)
		{
		}

		/// <summary>
		/// Accepts the same two node kinds that lbFunctions_DragEnter allows. Any exception from
		/// either path ends in the outer message box, after each inner finally has hidden the
		/// progress bar.
		/// </summary>
		private void lbFunctions_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
                if (e.Data.GetDataPresent(typeof(TreeNode)))
                {
                TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
                if (node != null)
				{
                    // Web-service path. It fetches the WSDL for the filter's Functionname, builds
                    // the SOAP service class, then asks for methods matching the dropped node's
                    // function name while collecting the structures they use.
                    if (node.Tag is ReflectedFunction && node.Parent.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.FunctionFilter)
					{
						try
						{
							ParentComponent.pbProgress.Visible = true;
							ParentComponent.pbProgress.PerformStep();
							ParentComponent.pbProgress.Refresh();
							SourceCode.ServiceObjectModel.Server.Repository.Information.FunctionFilter server = node.Parent.Tag as SourceCode.ServiceObjectModel.Server.Repository.Information.FunctionFilter;
							SourceCode.ServiceObjectModel.Core.Runtime.WebServices.WsdlHandler wsHandler = new SourceCode.ServiceObjectModel.Core.Runtime.WebServices.WsdlHandler();
							string wsdl = wsHandler.GetWsdl(server.Functionname, new System.Net.NetworkCredential("<user>", "<password>"));
							ParentComponent.pbProgress.PerformStep();
							ParentComponent.pbProgress.Refresh();
							SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructures structures = new ReflectedStructures();
							Type clsService = wsHandler.GetSoapServiceClass(wsdl, server.Functionname);
							ParentComponent.pbProgress.PerformStep();
							ParentComponent.pbProgress.Refresh();
							SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunctions funcs = wsHandler.GetMethods(clsService, server.Functionname, (node.Tag as ReflectedFunction).Name, ref structures);
							ParentComponent.pbProgress.PerformStep();
							ParentComponent.pbProgress.Refresh();
							// Only structures whose name is not already in the module are added,
							// so shared types stay single. The functions are appended and the list
							// is rebuilt only when at least one function came back.
							if (funcs != null && funcs.Count > 0)
							{
								foreach (ReflectedStructure sObj in structures)
								{
									if (this.ModuleInformation.Structures[sObj.Name] == null)
									{
										this.ModuleInformation.Structures.Add(sObj);
									}
								}

								this.ModuleInformation.ReflectedFunctions.AddRange(funcs);
								this.ParentComponent.Editor.isDirty = true;
								this.ShowModule();
							}
							ParentComponent.pbProgress.PerformStep();
							ParentComponent.pbProgress.Refresh();
						}
						finally
						{
							ParentComponent.pbProgress.Visible = false;
						}
					}
                    // Method-node path. It needs a DestinationDetails found from the node through
                    // TreeViewHelper; when none is found the drop does nothing.
                    if (node.Tag is eTagInformation && (eTagInformation)node.Tag == eTagInformation.isMethod)
					{
                        DestinationDetails serverInfo = TreeViewHelper.GetTagTypeNode(node, typeof (DestinationDetails)) as DestinationDetails;
                        if (serverInfo != null)
						{
							ReflectedFunction func = null;
							try
							{
								ParentComponent.pbProgress.Visible = true;
								ParentComponent.pbProgress.PerformStep();
								ParentComponent.pbProgress.Refresh();

                                // Loads the repository only to read the developer's BeautifyNames
                                // setting, which is used both for metadata generation and for the
                                // friendly name.
                                var factory = new SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository();
							    var info =
							        factory.GetComponentRepository(false, null, SourceCode.ServiceObjectModel.Server.Repository
							                                                    .RepositoryLoadTypes.SMO);
								ParentComponent.pbProgress.PerformStep();
								ParentComponent.pbProgress.Refresh();
                                var gmd = new GenerateMetadata(serverInfo, info.DeveloperInfo.BeautifyNames);
								ParentComponent.pbProgress.PerformStep();
								ParentComponent.pbProgress.Refresh();
								string name = node.Text;
								string friendlyName = "";
								// Node text of the form "Friendly (NAME)" splits at the first
								// parenthesis into friendlyName "Friendly" and name "NAME". Text
								// without a parenthesis is used whole as name, and friendlyName
								// stays empty.
								int index = name.IndexOf("(", 0);
								if (index > -1)
								{
									friendlyName = name.Substring(0, index).Replace("(", "").Replace(")", "").Trim(); //need this to get the friendly version
									name = name.Substring(index).Replace("(", "").Replace(")", "").Trim();
								}
								ParentComponent.pbProgress.PerformStep();
								ParentComponent.pbProgress.Refresh();
								// Generation receives the module's own Structures collection.
								func = gmd.GenerateFromRfcFunction(name, this.ModuleInformation.Structures);
                                // Beautifies friendlyName when one was parsed, otherwise the
                                // technical name.
                                func.FriendlyName = TreeViewHelper.BeautifyName(info.DeveloperInfo.BeautifyNames, friendlyName == "" ? name : friendlyName);
								ParentComponent.pbProgress.PerformStep();
								ParentComponent.pbProgress.Refresh();
							}
							finally
							{
								ParentComponent.pbProgress.Visible = false;
							}
							if (func != null)
							{
								this.ModuleInformation.ReflectedFunctions.Add(func);
								this.ParentComponent.Editor.isDirty = true;
								this.ShowModule();
							}
						}
					}

				}
                }
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// Sets Copy only for non-SQL modules and only for the two node kinds that the drop handler
		/// processes. In every other case Effect is left unchanged.
		/// </summary>
		private void lbFunctions_DragEnter(object sender, DragEventArgs e)
		{
			if (this.ModuleInformation.PackageType != SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.SQL)
			{
				if (e.Data.GetDataPresent(typeof(TreeNode)))
				{
                    TreeNode node = e.Data.GetData(typeof(TreeNode)) as TreeNode;
                    if (node != null)
					{
                        if (node.Tag is eTagInformation && (eTagInformation)node.Tag == eTagInformation.isMethod)
						{
							e.Effect = DragDropEffects.Copy;
						}
                        if (node.Tag is ReflectedFunction && node.Parent.Tag is SourceCode.ServiceObjectModel.Server.Repository.Information.FunctionFilter)
                        {
                            e.Effect = DragDropEffects.Copy;
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Each time focus enters the pane, the editor's property view is given a ModuleProperties
		/// wrapper around this control.
		/// </summary>
		private void ctrlModuleCaption_Enter(object sender, EventArgs e)
		{
			this.ParentComponent.Editor.SetPropertyInfo(new ModuleProperties(this));
		}

		/// <summary>
		/// Name labels fire for both Click and LinkClicked. The Tag decides the wizard: a
		/// CustomFunction opens the custom wizard, and any other Tag goes through an as-cast to
		/// ReflectedFunction.
		/// </summary>
		private void llFunctionName_Click(object sender, EventArgs e)
		{
			SteepValley.Windows.Forms.XPLinkedLabelIcon xpLabel = sender as SteepValley.Windows.Forms.XPLinkedLabelIcon;
			if (xpLabel != null)
			{
				if (xpLabel.Tag is CustomFunction)
				{
					this.ParentComponent.ShowCustomFunctionWizard(this.ModuleInformation, xpLabel.Tag as CustomFunction);
				}
				else
				{
					this.ParentComponent.ShowFunctionWizard(this.ModuleInformation, xpLabel.Tag as ReflectedFunction, null);
				}
			}
		}

		/// <summary>
		/// Only test icons call this, and they carry a ReflectedFunction Tag. The test form
		/// receives that single method name and opens modeless.
		/// </summary>
		private void ll_TestcockpitClick(object sender, EventArgs e)
		{
			SteepValley.Windows.Forms.XPLinkedLabelIcon xpLabel = sender as SteepValley.Windows.Forms.XPLinkedLabelIcon;
			if (xpLabel != null)
			{
				SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunction reflFunc = xpLabel.Tag as SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunction;
				SourceCode.ServiceObjectModel.Developer.Designer.TestCockpitCredentials info = new SourceCode.ServiceObjectModel.Developer.Designer.TestCockpitCredentials();
				cydaNia.frmTestBapi f = new cydaNia.frmTestBapi();
				info.Methodnames = new string[] { reflFunc.Name };
				f.SetCredentials(info);
				f.Show();
			}
		}

		/// <summary>
		/// Removes the tagged function from whichever collection matches its type. It then drops
		/// structures no longer used, rebuilds the rows and marks the editor dirty.
		/// </summary>
		private void ll_DeleteFunctionClick(object sender, EventArgs e)
		{
			if (MessageBox.Show("Do you really want to delete this function?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				SteepValley.Windows.Forms.XPLinkedLabelIcon xpLabel = sender as SteepValley.Windows.Forms.XPLinkedLabelIcon;
				if (xpLabel != null)
				{
					if (xpLabel.Tag is CustomFunction)
					{
						this.ModuleInformation.CustomFunctions.Remove(xpLabel.Tag);
					}
					else
					{
						this.ModuleInformation.ReflectedFunctions.Remove(xpLabel.Tag);
					}
					this.ModuleInformation.ClearUnusedStructures();
					this.ShowModule();
					this.ParentComponent.Editor.isDirty = true;
				}
			}
		}

		/// <summary>
		/// Finds the module in the parent component by Guid rather than by reference. After
		/// removing it there, it asks the parent to remove this control; if the Guid is not found,
		/// nothing changes.
		/// </summary>
		private void llDelete_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Do you really want to delete this service?", SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				ReflectedModule mod = this.ParentComponentInformation.ReflectedModules.GetModuleByGuid(this.ModuleInformation.GeneratorInformation.Guid);
				if (mod != null)
				{
					this.ParentComponentInformation.ReflectedModules.Remove(mod);
					this.ParentComponent.Editor.isDirty = true;
					this.ParentComponent.DeleteBusinessModule(this);
				}
			}
		}

		/// <summary>
		/// Handles the Add Custom Method link and passes no existing function to the custom wizard.
		/// </summary>
		private void llShowKeyFields_LinkClicked(object sender, EventArgs e)
		{
			this.ParentComponent.ShowCustomFunctionWizard(this.ModuleInformation, null);
		}

		private void lbQuery_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			this.ParentComponent.ShowSelectionFieldWizard(this.ModuleInformation);
		}

		/// <summary>
		/// Adapts the EventHandler-typed LinkClicked event to lbQuery_LinkClicked, which ignores
		/// both of its arguments.
		/// </summary>
		private void pbQuery_Click(object sender, System.EventArgs e)
		{
			lbQuery_LinkClicked(null, null);
		}

		/// <summary>
		/// Tests the module's first reflected query. Any exception, from reading that query through
		/// showing the form, is reported in a message box instead of propagating.
		/// </summary>
		private void pbTestQuery_Click(object sender, EventArgs e)
		{
			try
			{
				SourceCode.ServiceObjectModel.Developer.Designer.TestCockpitCredentials info = new SourceCode.ServiceObjectModel.Developer.Designer.TestCockpitCredentials();
				info.QueryInformation = this.ModuleInformation.ReflectedQueries[0] as QueryInformation;
				cydaNia.frmTestQuery f = new cydaNia.frmTestQuery();
				f.SetCredentials(info);
				f.Show();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, SourceCode.ServiceObjectModel.Server.Runtime.Service.Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        /// <summary>
        /// Starts a rename by loading the current name into the hidden box and focusing it.
        /// </summary>
        private void ctrlModuleCaption_CaptionControl_DoubleClick(object sender, EventArgs e)
        {
            this.tbServiceCaption.Text = this.ModuleName;
            tbServiceCaption.Visible = true;
            tbServiceCaption.Focus();
        }

        /// <summary>
        /// Return commits only when ValidateModuleName accepts the text; a rejected name keeps the
        /// box open for correction. Escape hides the box without assigning anything.
        /// </summary>
        private void tbServiceCaption_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && TreeViewHelper.ValidateModuleName(ParentComponentInformation, tbServiceCaption.Text, this.ModuleName))
            {
                this.ModuleName = tbServiceCaption.Text;
                tbServiceCaption.Visible = false;
            }
            if (e.KeyCode == Keys.Escape)
                tbServiceCaption.Visible = false;
        }

        /// <summary>
        /// Losing focus hides the box. Only Return writes ModuleName, so uncommitted text is
        /// discarded.
        /// </summary>
        private void tbServiceCaption_Leave(object sender, EventArgs e)
        {
            tbServiceCaption.Visible = false;
        }

        /// <summary>
        /// Validation also just hides the box and leaves the name as it was.
        /// </summary>
        private void tbServiceCaption_Validated_1(object sender, EventArgs e)
        {
            tbServiceCaption.Visible = false;
        }

        private void ctrlModuleCaption_CaptionControl_Leave(object sender, EventArgs e)
        {

        }

        private void iNetModuleHeader_KeyDown(object sender, KeyEventArgs e)
        {
            
        }
	}
}
