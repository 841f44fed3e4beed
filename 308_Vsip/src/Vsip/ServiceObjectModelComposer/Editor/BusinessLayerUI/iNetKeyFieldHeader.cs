/*
 * A captioned panel that shows a ReflectedModule's fields in a checkable, label-editable list
 * view. BindData stores the parent header and the module, sets the caption, and fills the list
 * according to the package type. Checking or renaming a row writes the change back to the field
 * object in the row's tag and sets the parent editor's isDirty flag. The Entity overview link
 * returns the parent editor to its business component view.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SteepValley.Windows.Forms;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
	public class iNetKeyFieldHeader : UserControl
	{
		private SteepValley.Windows.Forms.XPGradientPanel xpGradientPanel1;
		private SteepValley.Windows.Forms.XPCaptionPane ctrlModuleCaption;
		private System.Windows.Forms.PictureBox pictureBox1;
		private SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial xpTaskBoxSpecial1;
		private SteepValley.Windows.Forms.XPLinkedLabelIcon llGoBack;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Set by BindData; the link and list handlers dereference it, so BindData must run before
		/// the user can click or edit.
		/// </summary>
		private iNetComponentHeader ParentComponent;
		private XPListView xpStructureInterface;
		private ReflectedModule ParentModule;

		public iNetKeyFieldHeader()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			// InitializeComponent added both controls to ctrlModuleCaption itself; reparenting
			// them onto its CaptionControl shows them inside the caption bar.
			pictureBox1.Parent = this.ctrlModuleCaption.CaptionControl;
			this.llGoBack.Parent = this.ctrlModuleCaption.CaptionControl;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(iNetKeyFieldHeader));
			this.llGoBack = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
			this.xpTaskBoxSpecial1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
			this.xpStructureInterface = new SteepValley.Windows.Forms.XPListView(this.components);
			this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.xpGradientPanel1.SuspendLayout();
			this.xpTaskBoxSpecial1.SuspendLayout();
			this.ctrlModuleCaption.SuspendLayout();
			this.SuspendLayout();
			// 
			// llGoBack
			// 
			this.llGoBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.llGoBack.BackColor = System.Drawing.Color.Transparent;
			this.llGoBack.DisabledLinkColor = System.Drawing.Color.FromArgb(((System.Byte)(159)), ((System.Byte)(159)), ((System.Byte)(0)));
			this.llGoBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.llGoBack.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoBack.Icon")));
			this.llGoBack.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
			this.llGoBack.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.llGoBack.LinkColor = System.Drawing.Color.White;
			this.llGoBack.Location = new System.Drawing.Point(312, 3);
			this.llGoBack.Name = "llGoBack";
			this.llGoBack.Size = new System.Drawing.Size(106, 19);
			this.llGoBack.TabIndex = 9;
			this.llGoBack.Text = "Entity overview";
			this.llGoBack.VisitedLinkColor = System.Drawing.Color.White;
			this.llGoBack.LinkClicked += new System.EventHandler(this.llGoBack_LinkClicked);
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
			// xpGradientPanel1
			// 
			this.xpGradientPanel1.Controls.Add(this.xpTaskBoxSpecial1);
			this.xpGradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.xpGradientPanel1.EndColor = System.Drawing.SystemColors.ControlLightLight;
			this.xpGradientPanel1.Location = new System.Drawing.Point(1, 1);
			this.xpGradientPanel1.Name = "xpGradientPanel1";
			this.xpGradientPanel1.Size = new System.Drawing.Size(462, 214);
			this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
			this.xpGradientPanel1.TabIndex = 12;
			// 
			// xpTaskBoxSpecial1
			// 
			this.xpTaskBoxSpecial1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xpTaskBoxSpecial1.BackColor = System.Drawing.Color.Transparent;
			this.xpTaskBoxSpecial1.Controls.Add(this.xpStructureInterface);
			this.xpTaskBoxSpecial1.HeaderText = "Keyfields";
			this.xpTaskBoxSpecial1.Location = new System.Drawing.Point(8, 16);
			this.xpTaskBoxSpecial1.Name = "xpTaskBoxSpecial1";
			this.xpTaskBoxSpecial1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
			this.xpTaskBoxSpecial1.Size = new System.Drawing.Size(448, 192);
			this.xpTaskBoxSpecial1.TabIndex = 8;
			this.xpTaskBoxSpecial1.ThemeFormat.BodyColor = System.Drawing.Color.White;
			this.xpTaskBoxSpecial1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
			this.xpTaskBoxSpecial1.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.xpTaskBoxSpecial1.ThemeFormat.BorderColor = System.Drawing.Color.Black;
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
			this.xpTaskBoxSpecial1.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
			this.xpTaskBoxSpecial1.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
			this.xpTaskBoxSpecial1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
			this.xpTaskBoxSpecial1.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.FromArgb(((System.Byte)(224)), ((System.Byte)(224)), ((System.Byte)(224)));
			this.xpTaskBoxSpecial1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
			this.xpTaskBoxSpecial1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
			// 
			// xpStructureInterface
			// 
			this.xpStructureInterface.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.xpStructureInterface.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.xpStructureInterface.CheckBoxes = true;
			this.xpStructureInterface.FullRowSelect = true;
			this.xpStructureInterface.LabelEdit = true;
			this.xpStructureInterface.Location = new System.Drawing.Point(4, 44);
			this.xpStructureInterface.Name = "xpStructureInterface";
			this.xpStructureInterface.Size = new System.Drawing.Size(440, 129);
			this.xpStructureInterface.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.xpStructureInterface.TabIndex = 6;
			this.xpStructureInterface.TileColumns = new int[] {
        1};
			this.xpStructureInterface.UseCompatibleStateImageBehavior = false;
			this.xpStructureInterface.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.xpStructureInterface_AfterLabelEdit);
			this.xpStructureInterface.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.xpStructureInterface_ItemCheck);
			// 
			// ctrlModuleCaption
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
			this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(462, 20);
			this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
			this.ctrlModuleCaption.CaptionText = "";
			this.ctrlModuleCaption.Controls.Add(this.llGoBack);
			this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
			this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
			this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
			this.ctrlModuleCaption.Name = "ctrlModuleCaption";
			this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
			this.ctrlModuleCaption.Size = new System.Drawing.Size(464, 216);
			this.ctrlModuleCaption.TabIndex = 11;
			// 
			// iNetKeyFieldHeader
			// 
			this.Controls.Add(this.ctrlModuleCaption);
			this.Name = "iNetKeyFieldHeader";
			this.Size = new System.Drawing.Size(464, 216);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.xpGradientPanel1.ResumeLayout(false);
			this.xpTaskBoxSpecial1.ResumeLayout(false);
			this.ctrlModuleCaption.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public void BindData(iNetComponentHeader Parent, ReflectedModule Module)
		{
			ParentComponent = Parent;
			ParentModule = Module;
			// The leading spaces keep the module name clear of pictureBox1, which sits at the left
			// edge of the caption.
			ctrlModuleCaption.CaptionText = "     " + this.ParentModule.GeneratorInformation.Name;
			// The two checks are independent; a package type matching neither leaves the list as
			// the designer built it.
			if (Module.PackageType == SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.Selects)
			{
				ShowSelectionFields();
			}
			if (Module.PackageType == SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.Keys)
			{
				ShowKeyFields();
			}
		}

		private void ShowSelectionFields()
		{
			xpTaskBoxSpecial1.HeaderText = "Selectionfields";
			// Clear removes both columns and items, so the four columns added below replace any
			// earlier layout when BindData runs again.
			xpStructureInterface.Clear();
			xpStructureInterface.View = SteepValley.Windows.Forms.ExtendedView.Details;
			xpStructureInterface.Groups.Clear();
			xpStructureInterface.Items.Clear();
			xpStructureInterface.Clear();
			xpStructureInterface.Columns.Add("Friendly name", 150, System.Windows.Forms.HorizontalAlignment.Left);
			xpStructureInterface.Columns.Add("Name", 150, System.Windows.Forms.HorizontalAlignment.Left);
			xpStructureInterface.Columns.Add("Description", 200, System.Windows.Forms.HorizontalAlignment.Left);
			xpStructureInterface.Columns.Add("Type", 80, System.Windows.Forms.HorizontalAlignment.Left);
			foreach (ReflectedQuery query in this.ParentModule.ReflectedQueries)
			{
				foreach (ReflectedSelectionField selectionField in query.SelectionFields)
				{
					// One row per selection field across every query of the module; the Type cell
					// comes from converting the field's datatype, length and numeric scale.
					XPListViewItem item = new XPListViewItem(new string[] 
						{
							selectionField.FriendlyName,
							selectionField.Name,
							selectionField.Documentation,
							SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(selectionField.Datatype, selectionField.Length, selectionField.NumericScale).Datatype.ToString()}, 0);
					// The tag lets the check and label-edit handlers write changes back to this
					// field object.
					item.Tag = selectionField;
					item.Checked = selectionField.IsSelected;
					xpStructureInterface.Items.Add(item);
				}
			}
		}

		private void ShowKeyFields()
		{
			xpTaskBoxSpecial1.HeaderText = "Keyfields";
			xpStructureInterface.Clear();
			xpStructureInterface.View = SteepValley.Windows.Forms.ExtendedView.Details;
			xpStructureInterface.Groups.Clear();
			xpStructureInterface.Items.Clear();
			xpStructureInterface.Clear();
			xpStructureInterface.Columns.Add("Friendly name", 150, System.Windows.Forms.HorizontalAlignment.Left);
			xpStructureInterface.Columns.Add("Name", 150, System.Windows.Forms.HorizontalAlignment.Left);
			xpStructureInterface.Columns.Add("Description", 200, System.Windows.Forms.HorizontalAlignment.Left);
			xpStructureInterface.Columns.Add("Type", 80, System.Windows.Forms.HorizontalAlignment.Left);
		}

		#region ControlEvents
		private void llGoBack_LinkClicked(object sender, System.EventArgs e)
		{
			ParentComponent.Editor.ShowBusinessComponentInformation();
		}

		private void xpStructureInterface_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// Null or whitespace-only labels are rejected and the old text is kept; for example, "
			// Cust " is accepted and stored as "Cust".
			e.CancelEdit = (e.Label == null) || (e.Label.Trim() == "");
			if (e.CancelEdit) return;
			XPListViewItem item = xpStructureInterface.Items[e.Item];

			ReflectedParameter param = item.Tag as ReflectedParameter;

			if (param != null)
			{
				// Only selection fields get the new friendly name, but any ReflectedParameter tag
				// marks the editor dirty.
				if (item.Tag is ReflectedSelectionField)
				{
					param.FriendlyName = e.Label.Trim();
				}

				ParentComponent.Editor.isDirty = true;
			}
		}

		private void xpStructureInterface_ItemCheck(object sender, ItemCheckEventArgs e)
		{
			ReflectedParameter tag = xpStructureInterface.Items[e.Index].Tag as ReflectedParameter;
			if (tag != null)
			{
				// Optional parameters toggle IsSelected and flag dirty only on a real change;
				// required ones are forced back to Checked, so the user cannot untick them.
				if (tag.IsOptional)
				{
					bool newTag = e.NewValue == CheckState.Checked;
					if (tag.IsSelected != newTag)
					{
						tag.IsSelected = newTag;
						ParentComponent.Editor.isDirty = true;
					}
				}
				else
				{
					e.NewValue = CheckState.Checked;
				}
			}
		}
		#endregion
	}
}
