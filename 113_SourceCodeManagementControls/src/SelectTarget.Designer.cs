using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using SourceCode.ComponentModel;
using SourceCode.Management.Controls.Framework;
using SourceCode.Management.Controls.Tree;
using SourceCode.Management.Controls.Tree.NodeControls;
using SourceCode.Text.RegularExpressions;

namespace SourceCode.Management.Controls
{
    partial class SelectTarget
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private ListView lvwTarget;
        private SearchBox sbSearchBox;
        private NodeIcon ncSelectTargetIcon;
        private NodeTextBox ncSelectTargetName;
        private TreeColumn tcSelectTargetIcon;
        private TreeColumn tcSelectTargetName;
        private ExpandingIcon ncExpandingIcon;
        public TreeViewAdv tvCategoryTree;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvwTarget = new System.Windows.Forms.ListView();
            this.tvCategoryTree = new SourceCode.Management.Controls.Tree.TreeViewAdv();
            this.tcSelectTargetIcon = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.tcSelectTargetName = new SourceCode.Management.Controls.Tree.TreeColumn();
            this.ncExpandingIcon = new SourceCode.Management.Controls.Tree.NodeControls.ExpandingIcon();
            this.ncSelectTargetIcon = new SourceCode.Management.Controls.Tree.NodeControls.NodeIcon();
            this.ncSelectTargetName = new SourceCode.Management.Controls.Tree.NodeControls.NodeTextBox();
            this.sbSearchBox = new SourceCode.Management.Controls.SearchBox();
            this.SuspendLayout();
            // 
            // lvwTarget
            // 
            this.lvwTarget.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right));
            this.lvwTarget.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lvwTarget.FullRowSelect = true;
            this.lvwTarget.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvwTarget.Location = new System.Drawing.Point(0, 20);
            this.lvwTarget.MultiSelect = false;
            this.lvwTarget.Name = "lvwTarget";
            this.lvwTarget.ShowGroups = false;
            this.lvwTarget.Size = new System.Drawing.Size(318, 440);
            this.lvwTarget.TabIndex = 0;
            this.lvwTarget.UseCompatibleStateImageBehavior = false;
            this.lvwTarget.View = System.Windows.Forms.View.Details;
            this.lvwTarget.Visible = false;
            this.lvwTarget.SelectedIndexChanged += new System.EventHandler(this.lvwTarget_SelectedIndexChanged);
            this.lvwTarget.DoubleClick += new System.EventHandler(this.lvwTarget_DoubleClick);
            // 
            // tvCategoryTree
            // 
            this.tvCategoryTree.AllowDrop = true;
            this.tvCategoryTree.BackColor = System.Drawing.SystemColors.Window;
            this.tvCategoryTree.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.tvCategoryTree.Columns.Add(this.tcSelectTargetIcon);
            this.tvCategoryTree.Columns.Add(this.tcSelectTargetName);
            this.tvCategoryTree.DefaultToolTipProvider = null;
            this.tvCategoryTree.DisplayDraggingNodes = true;
            this.tvCategoryTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvCategoryTree.DragDropMarkColor = System.Drawing.Color.Black;
            this.tvCategoryTree.EnableWaitSpinner = false;
            this.tvCategoryTree.FullRowSelect = true;
            this.tvCategoryTree.LineColor = System.Drawing.SystemColors.ControlDark;
            this.tvCategoryTree.LoadOnDemand = true;
            this.tvCategoryTree.Location = new System.Drawing.Point(0, 0);
            this.tvCategoryTree.Name = "tvCategoryTree";
            this.tvCategoryTree.NodeControls.Add(this.ncExpandingIcon);
            this.tvCategoryTree.NodeControls.Add(this.ncSelectTargetIcon);
            this.tvCategoryTree.NodeControls.Add(this.ncSelectTargetName);
            this.tvCategoryTree.RowHeight = 17;
            this.tvCategoryTree.SelectedNode = null;
            this.tvCategoryTree.Size = new System.Drawing.Size(321, 463);
            this.tvCategoryTree.SpinnerActive = false;
            this.tvCategoryTree.SpinnerText = null;
            this.tvCategoryTree.TabIndex = 47;
            this.tvCategoryTree.Visible = false;
            this.tvCategoryTree.SelectionChanged += new System.EventHandler(this.tvCategoryTree_SelectionChanged);
            // 
            // tcSelectTargetIcon
            // 
            this.tcSelectTargetIcon.Header = "";
            this.tcSelectTargetIcon.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcSelectTargetIcon.TooltipText = null;
            // 
            // tcSelectTargetName
            // 
            this.tcSelectTargetName.Header = "";
            this.tcSelectTargetName.SortOrder = System.Windows.Forms.SortOrder.None;
            this.tcSelectTargetName.TooltipText = null;
            // 
            // ncExpandingIcon
            // 
            this.ncExpandingIcon.LeftMargin = 0;
            this.ncExpandingIcon.ParentColumn = this.tcSelectTargetName;
            // 
            // ncSelectTargetIcon
            // 
            this.ncSelectTargetIcon.DataPropertyName = "Image";
            this.ncSelectTargetIcon.LeftMargin = 1;
            this.ncSelectTargetIcon.ParentColumn = this.tcSelectTargetIcon;
            this.ncSelectTargetIcon.ScaleMode = SourceCode.Management.Controls.Tree.ImageScaleMode.AlwaysScale;
            // 
            // ncSelectTargetName
            // 
            this.ncSelectTargetName.DataPropertyName = "Name";
            this.ncSelectTargetName.IncrementalSearchEnabled = true;
            this.ncSelectTargetName.LeftMargin = 3;
            this.ncSelectTargetName.ParentColumn = this.tcSelectTargetName;
            this.ncSelectTargetName.Trimming = System.Drawing.StringTrimming.EllipsisCharacter;
            // 
            // sbSearchBox
            // 
            this.sbSearchBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.sbSearchBox.Enabled = false;
            this.sbSearchBox.Location = new System.Drawing.Point(0, 0);
            this.sbSearchBox.Name = "sbSearchBox";
            this.sbSearchBox.Size = new System.Drawing.Size(318, 21);
            this.sbSearchBox.TabIndex = 46;
            this.sbSearchBox.Visible = false;
            this.sbSearchBox.SearchClicked += new System.EventHandler(this.sbSearchBox_SearchClicked);
            // 
            // SelectTarget
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.tvCategoryTree);
            this.Controls.Add(this.sbSearchBox);
            this.Controls.Add(this.lvwTarget);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "SelectTarget";
            this.Size = new System.Drawing.Size(321, 463);
            this.Load += new System.EventHandler(this.SelectTarget_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
