/*
 * Lets a user connect parameters of a custom function and the reflected functions it depends on.
 * The left tree lists source parameters and the right tree lists target parameters. Dragging a
 * node from left to right adds a Mapping to the selected function's Mappings list, and each
 * mapping is drawn as a line across the graph control between the two trees. BindData must run
 * first, because it sets the module, parent component and function that every other method reads,
 * and then builds both trees. During a drag, oldMapping holds the red preview line and _foreColor
 * holds the last highlight color. The lines are rebuilt from Mappings whenever either tree raises
 * its custom paint event, so Mappings is the only lasting state.
 */
namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
    using NetronLight;
    using SourceCode.ServiceObjectModel.Core.Metadata;
    using SourceCode.ServiceObjectModel.Core.Platform;
    using SourceCode.ServiceObjectModel.Core.Runtime;
    using SourceCode.ServiceObjectModel.Server.Runtime.Service;
    using SteepValley.Windows.Forms;
    using SteepValley.Windows.Forms.ThemedControls;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using Vsip.ServiceObjectModelComposer.Editor.MappingLayerUI.UI;

    /// <summary>
    /// Hosts two mapping trees inside a graph control. treeView1 is the drag source and treeView2,
    /// the only control with AllowDrop, is the drop target. Both trees share the expand, mouse-move
    /// and drag-leave handlers.
    /// </summary>
    public class iNetCustomMapping : UserControl
    {
        private XPCaptionPane ctrlModuleCaption;
        private PictureBox pictureBox1;
        private XPGradientPanel xpGradientPanel1;
        private XPTaskBoxSpecial xpTaskBoxSpecial1;
        private IContainer components;
        /// <summary>
        /// Supplies the caption text and the structure definitions used to list structure fields as
        /// child nodes.
        /// </summary>
        private SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule ParentModule;
        /// <summary>
        /// Its Editor receives the property display and the dirty flag, and it shows the wizard
        /// that Go back returns to.
        /// </summary>
        private iNetComponentHeader ParentComponent;
        private XPLinkedLabelIcon llGoBack;
        /// <summary>
        /// Owns the Mappings list that every add, delete, duplicate check and redraw in this
        /// control reads or changes.
        /// </summary>
        private CustomFunction SelectedFunction;
        private MappingTreeView treeView1;
        private MappingTreeView treeView2;
        private GraphControl graphControl1;
        private ImageList imageList1;
        /// <summary>
        /// Caches the highlight color last applied to treeView2. ShowDroppableItems walks the tree
        /// only when the requested color differs. It starts as Black, so an early call with Black
        /// does nothing.
        /// </summary>
        private Color _foreColor = Color.Black;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbStatusInfo;
        private System.Windows.Forms.PictureBox imgStatusInfo;
        /// <summary>
        /// The preview mapping from the most recent drag-over that found a valid, new target.
        /// </summary>
        private SourceCode.ServiceObjectModel.Core.Metadata.Mapping oldMapping;
        /// <summary>
        /// Read once in the constructor. ShowConnection uses it to mirror x coordinates when
        /// drawing in the right-to-left target tree.
        /// </summary>
        private bool _IsRemoteSession = false;
        /// <summary>
        /// The connection most recently returned by the graph control. The drop handler uses it to
        /// open the transformation dialog on a mapping it has just added.
        /// </summary>
        private Connection lastAddedConnection;

        public iNetCustomMapping()
        {
            this.InitializeComponent();
            // Moving the icon and the link onto the caption bar makes them draw on the dark header
            // and not on the pane body.
            this.pictureBox1.Parent = this.ctrlModuleCaption.CaptionControl;
            this.llGoBack.Parent = this.ctrlModuleCaption.CaptionControl;
            this._IsRemoteSession = Win32Api.IsRemoteSession();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Image indices 0 to 4 of imageList1 are chosen by BindFunctionToTree.
        /// treeView1 reuses treeView2_DragLeave, and treeView2 reuses treeView1_AfterExpand and
        /// treeView1_MouseMove.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI.iNetCustomMapping));
            this.ctrlModuleCaption = new SteepValley.Windows.Forms.XPCaptionPane();
            this.llGoBack = new SteepValley.Windows.Forms.XPLinkedLabelIcon();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.xpGradientPanel1 = new SteepValley.Windows.Forms.XPGradientPanel();
            this.xpTaskBoxSpecial1 = new SteepValley.Windows.Forms.ThemedControls.XPTaskBoxSpecial();
            this.graphControl1 = new NetronLight.GraphControl();
            this.treeView2 = new Vsip.ServiceObjectModelComposer.Editor.MappingLayerUI.UI.MappingTreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.treeView1 = new Vsip.ServiceObjectModelComposer.Editor.MappingLayerUI.UI.MappingTreeView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbStatusInfo = new System.Windows.Forms.Label();
            this.imgStatusInfo = new System.Windows.Forms.PictureBox();
            this.ctrlModuleCaption.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.xpGradientPanel1.SuspendLayout();
            this.xpTaskBoxSpecial1.SuspendLayout();
            this.graphControl1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgStatusInfo)).BeginInit();
            this.SuspendLayout();
            // 
            // ctrlModuleCaption
            // 
            this.ctrlModuleCaption.CaptionControl.Active = true;
            this.ctrlModuleCaption.CaptionControl.ActiveGradientHighColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.ctrlModuleCaption.CaptionControl.ActiveGradientLowColor = System.Drawing.Color.Black;
            this.ctrlModuleCaption.CaptionControl.ActiveTextColor = System.Drawing.Color.White;
            this.ctrlModuleCaption.CaptionControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.ctrlModuleCaption.CaptionControl.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold);
            this.ctrlModuleCaption.CaptionControl.InactiveGradientHighColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.ctrlModuleCaption.CaptionControl.InactiveGradientLowColor = System.Drawing.Color.Black;
            this.ctrlModuleCaption.CaptionControl.Location = new System.Drawing.Point(1, 1);
            this.ctrlModuleCaption.CaptionControl.Name = "caption";
            this.ctrlModuleCaption.CaptionControl.Size = new System.Drawing.Size(566, 20);
            this.ctrlModuleCaption.CaptionControl.TabIndex = 0;
            this.ctrlModuleCaption.CaptionText = "";
            this.ctrlModuleCaption.Controls.Add(this.llGoBack);
            this.ctrlModuleCaption.Controls.Add(this.pictureBox1);
            this.ctrlModuleCaption.Controls.Add(this.xpGradientPanel1);
            this.ctrlModuleCaption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctrlModuleCaption.Location = new System.Drawing.Point(0, 0);
            this.ctrlModuleCaption.Name = "ctrlModuleCaption";
            this.ctrlModuleCaption.Padding = new System.Windows.Forms.Padding(1);
            this.ctrlModuleCaption.Size = new System.Drawing.Size(568, 368);
            this.ctrlModuleCaption.TabIndex = 12;
            // 
            // llGoBack
            // 
            this.llGoBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.llGoBack.BackColor = System.Drawing.Color.Transparent;
            this.llGoBack.DisabledLinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(159)))), ((int)(((byte)(159)))), ((int)(((byte)(0)))));
            this.llGoBack.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.llGoBack.Icon = ((System.Drawing.Icon)(resources.GetObject("llGoBack.Icon")));
            this.llGoBack.LinkArea = new System.Windows.Forms.LinkArea(0, 18);
            this.llGoBack.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
            this.llGoBack.LinkColor = System.Drawing.Color.White;
            this.llGoBack.Location = new System.Drawing.Point(488, 3);
            this.llGoBack.Name = "llGoBack";
            this.llGoBack.Size = new System.Drawing.Size(68, 18);
            this.llGoBack.TabIndex = 9;
            this.llGoBack.Text = "Go back";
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
            this.xpGradientPanel1.Size = new System.Drawing.Size(566, 366);
            this.xpGradientPanel1.StartColor = System.Drawing.SystemColors.ControlDarkDark;
            this.xpGradientPanel1.TabIndex = 12;
            // 
            // xpTaskBoxSpecial1
            // 
            this.xpTaskBoxSpecial1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.xpTaskBoxSpecial1.BackColor = System.Drawing.Color.Transparent;
            this.xpTaskBoxSpecial1.Controls.Add(this.graphControl1);
            this.xpTaskBoxSpecial1.HeaderText = "Mappings";
            this.xpTaskBoxSpecial1.Location = new System.Drawing.Point(8, 24);
            this.xpTaskBoxSpecial1.Name = "xpTaskBoxSpecial1";
            this.xpTaskBoxSpecial1.Padding = new System.Windows.Forms.Padding(4, 44, 4, 4);
            this.xpTaskBoxSpecial1.Size = new System.Drawing.Size(552, 336);
            this.xpTaskBoxSpecial1.TabIndex = 16;
            this.xpTaskBoxSpecial1.ThemeFormat.BodyColor = System.Drawing.Color.White;
            this.xpTaskBoxSpecial1.ThemeFormat.BodyFont = new System.Drawing.Font("Tahoma", 8F);
            this.xpTaskBoxSpecial1.ThemeFormat.BodyTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.xpTaskBoxSpecial1.ThemeFormat.BorderColor = System.Drawing.Color.White;
            this.xpTaskBoxSpecial1.ThemeFormat.ChevronDown = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDown")));
            this.xpTaskBoxSpecial1.ThemeFormat.ChevronDownHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronDownHighlight")));
            this.xpTaskBoxSpecial1.ThemeFormat.ChevronUp = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUp")));
            this.xpTaskBoxSpecial1.ThemeFormat.ChevronUpHighlight = ((System.Drawing.Bitmap)(resources.GetObject("resource.ChevronUpHighlight")));
            this.xpTaskBoxSpecial1.ThemeFormat.HeaderFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            this.xpTaskBoxSpecial1.ThemeFormat.HeaderTextColor = System.Drawing.Color.White;
            this.xpTaskBoxSpecial1.ThemeFormat.HeaderTextHighlightColor = System.Drawing.Color.FromArgb(((int)(((byte)(64)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.xpTaskBoxSpecial1.ThemeFormat.LeftHeaderColor = System.Drawing.Color.Black;
            this.xpTaskBoxSpecial1.ThemeFormat.RightHeaderColor = System.Drawing.Color.Black;
            // 
            // graphControl1
            // 
            this.graphControl1.BackColor = System.Drawing.Color.Gainsboro;
            this.graphControl1.Controls.Add(this.treeView2);
            this.graphControl1.Controls.Add(this.treeView1);
            this.graphControl1.Controls.Add(this.panel1);
            this.graphControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphControl1.Location = new System.Drawing.Point(4, 44);
            this.graphControl1.Name = "graphControl1";
            this.graphControl1.ShowGrid = false;
            this.graphControl1.Size = new System.Drawing.Size(544, 288);
            this.graphControl1.TabIndex = 1;
            this.graphControl1.OnShowProps += new NetronLight.GraphControl.ShowProps(this.graphControl1_OnShowProps);
            this.graphControl1.OnDeleteMapping += new NetronLight.GraphControl.DeleteMapping(this.graphControl1_OnDeleteMapping);
            this.graphControl1.OnDeleteTransformation += new NetronLight.GraphControl.DeleteTransformation(this.graphControl1_OnDeleteTransformation);
            this.graphControl1.OnDoubleClickConnection += new NetronLight.GraphControl.DoubleClickConnection(this.graphControl1_OnDoubleClickConnection);
            this.graphControl1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.graphControl1_MouseMove);
            // 
            // treeView2
            // 
            this.treeView2.AllowDrop = true;
            this.treeView2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.treeView2.BackColor = System.Drawing.SystemColors.Window;
            this.treeView2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView2.ImageIndex = 0;
            this.treeView2.ImageList = this.imageList1;
            this.treeView2.Location = new System.Drawing.Point(326, 2);
            this.treeView2.Name = "treeView2";
            this.treeView2.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.treeView2.RightToLeftLayout = true;
            this.treeView2.SelectedImageIndex = 0;
            this.treeView2.Size = new System.Drawing.Size(216, 250);
            this.treeView2.TabIndex = 1;
            this.treeView2.OnCustomPaint += new Vsip.ServiceObjectModelComposer.Editor.MappingLayerUI.UI.MappingTreeView.CustomPaint(this.treeView2_OnCustomPaint);
            this.treeView2.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterExpand);
            this.treeView2.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView2_DragDrop);
            this.treeView2.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView2_DragOver);
            this.treeView2.DragLeave += new System.EventHandler(this.treeView2_DragLeave);
            this.treeView2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseMove);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "");
            this.imageList1.Images.SetKeyName(1, "");
            this.imageList1.Images.SetKeyName(2, "");
            this.imageList1.Images.SetKeyName(3, "Collection16.png");
            this.imageList1.Images.SetKeyName(4, "text_bold_horizontal_flip.png");
            // 
            // treeView1
            // 
            this.treeView1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.treeView1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.treeView1.ImageIndex = 0;
            this.treeView1.ImageList = this.imageList1;
            this.treeView1.Location = new System.Drawing.Point(1, 2);
            this.treeView1.Name = "treeView1";
            this.treeView1.SelectedImageIndex = 0;
            this.treeView1.Size = new System.Drawing.Size(200, 250);
            this.treeView1.TabIndex = 0;
            this.treeView1.OnCustomPaint += new Vsip.ServiceObjectModelComposer.Editor.MappingLayerUI.UI.MappingTreeView.CustomPaint(this.treeView1_OnCustomPaint);
            this.treeView1.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterExpand);
            this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
            this.treeView1.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView1_DragOver);
            this.treeView1.DragLeave += new System.EventHandler(this.treeView2_DragLeave);
            this.treeView1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseMove);
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.Info;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.lbStatusInfo);
            this.panel1.Controls.Add(this.imgStatusInfo);
            this.panel1.Location = new System.Drawing.Point(1, 251);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(541, 37);
            this.panel1.TabIndex = 2;
            // 
            // lbStatusInfo
            // 
            this.lbStatusInfo.AutoSize = true;
            this.lbStatusInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbStatusInfo.Location = new System.Drawing.Point(31, 11);
            this.lbStatusInfo.Name = "lbStatusInfo";
            this.lbStatusInfo.Size = new System.Drawing.Size(347, 13);
            this.lbStatusInfo.TabIndex = 1;
            this.lbStatusInfo.Text = "Map the parameters by dragging the nodes from left to right.";
            // 
            // imgStatusInfo
            // 
            this.imgStatusInfo.Image = ((System.Drawing.Image)(resources.GetObject("imgStatusInfo.Image")));
            this.imgStatusInfo.Location = new System.Drawing.Point(5, 6);
            this.imgStatusInfo.Name = "imgStatusInfo";
            this.imgStatusInfo.Size = new System.Drawing.Size(21, 21);
            this.imgStatusInfo.TabIndex = 0;
            this.imgStatusInfo.TabStop = false;
            // 
            // iNetCustomMapping
            // 
            this.Controls.Add(this.ctrlModuleCaption);
            this.Name = "iNetCustomMapping";
            this.Size = new System.Drawing.Size(568, 368);
            this.ctrlModuleCaption.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.xpGradientPanel1.ResumeLayout(false);
            this.xpTaskBoxSpecial1.ResumeLayout(false);
            this.graphControl1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.imgStatusInfo)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Forwards whatever entity the graph control reports to the editor's property display,
        /// unchanged.
        /// </summary>
        private void graphControl1_OnShowProps(object ent)
        {
            this.ParentComponent.Editor.SetPropertyInfo(ent);
        }

        /// <summary>
        /// The fields must be set before BuildTrees runs, because tree building reads
        /// ParentModule.Structures and SelectedFunction. The leading spaces in the caption leave
        /// room for the icon placed at the left of the caption bar.
        /// </summary>
        public void BindData(iNetComponentHeader Component, SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule Module, CustomFunction Function)
        {
            this.ParentModule = Module;
            this.ParentComponent = Component;
            this.SelectedFunction = Function;
            this.ctrlModuleCaption.CaptionText = "     " + this.ParentModule.GeneratorInformation.Name;
            this.BuildTrees();
        }

        private void llGoBack_LinkClicked(object sender, EventArgs e)
        {
            // Returns to the wizard for the same module and function. The mappings made here
            // already live in SelectedFunction.Mappings.
            this.ParentComponent.ShowCustomFunctionWizard(this.ParentModule, this.SelectedFunction);
        }

        /// <summary>
        /// Builds a temporary mapping from the two nodes and asks the Mappings list whether it
        /// contains it. A match therefore depends on how Mapping defines equality, not on object
        /// identity.
        /// </summary>
        private bool MappingAllreadyExists(TreeNode From, TreeNode To)
        {
            SourceCode.ServiceObjectModel.Core.Metadata.Mapping tmpMapping = new SourceCode.ServiceObjectModel.Core.Metadata.Mapping();
            this.CreateFunctionParameterMapping(tmpMapping.FromFunction, From);
            this.CreateFunctionParameterMapping(tmpMapping.ToFunction, To);
            return this.SelectedFunction.Mappings.Contains(tmpMapping);
        }

        /// <summary>
        /// Colors one target node. A parameter node that the selected source is not yet mapped to
        /// turns black when the direction rule allows the pair and takes the given color otherwise.
        /// Every other node takes the given color. With LightGray during a drag, valid targets stay
        /// black and the rest fade.
        /// </summary>
        private void ShowDroppableItems(TreeNode node, ReflectedFunction From, ReflectedFunction To, Color Forecolor)
        {
            if ((node.Tag is ReflectedParameter) && (!this.MappingAllreadyExists(this.treeView1.SelectedNode, node)))
            {
                node.ForeColor = this.IsDragAble(From, To) ? Color.Black : Forecolor;
            }
            else
            {
                node.ForeColor = Forecolor;
            }
        }

        private void ShowDroppableItems(TreeNode node, ReflectedFunction From, Color Forecolor)
        {
            // Each node resolves its own owning function by walking up the tree. Function nodes,
            // group nodes and structure fields therefore all get the correct target function.
            ReflectedFunction To = GetFunctionDependencyObject(node);
            this.ShowDroppableItems(node, From, To, Forecolor);

            // Recursion reaches every depth: function, In/Out/Ref group, parameter and structure
            // field.
            foreach (TreeNode tChild in node.Nodes)
            {
                this.ShowDroppableItems(tChild, From, Forecolor);
            }
        }

        /// <summary>
        /// Drag-over calls this on every mouse move with LightGray. The color check means the tree
        /// is recolored only once per drag. Drop and drag-leave call it with Black to restore the
        /// tree. When the selected source has no owning function, the cached color still changes
        /// but no node is recolored.
        /// </summary>
        private void ShowDroppableItems(Color Forecolor)
        {
            if (this._foreColor != Forecolor)
            {
                this._foreColor = Forecolor;
                ReflectedFunction From = this.GetFunctionDependencyObject(this.treeView1.SelectedNode);

                if (From != null)
                {
                    foreach (TreeNode tNode in this.treeView2.Nodes)
                    {
                        this.ShowDroppableItems(tNode, From, Forecolor);
                    }
                }
            }
        }


        /// <summary>
        /// Only parameter nodes can be dragged; structure fields qualify too, since they carry
        /// ReflectedParameter tags. The node is selected first because the drag-over,
        /// duplicate-check and highlight code all read treeView1.SelectedNode as the source.
        /// </summary>
        private void treeView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            if (e.Item is TreeNode)
            {
                TreeNode DragNode = e.Item as TreeNode;

                if (DragNode.Tag is ReflectedParameter)
                {
                    treeView1.SelectedNode = DragNode;
                    treeView1.DoDragDrop(DragNode, DragDropEffects.Copy);
                }
            }
        }

        private void treeView2_DragOver(object sender, DragEventArgs e)
        {
            TreeView treeView = sender as TreeView;

            Point pos = treeView.PointToClient(new Point(e.X, e.Y));

            // dy is the pointer's distance from the bottom edge. Example with Height 250: at
            // y=200, dy is 50, below 125, so the next visible node is revealed and the tree
            // scrolls down. At y=40, dy is 210, above 125, so the tree scrolls up. At exactly 125
            // neither branch runs.
            int dy = treeView.Height - pos.Y;

            if ((dy < treeView.Height / 2) && (dy > 0))
            {
                TreeNode n = treeView.GetNodeAt(pos.X, pos.Y);

                if (n != null && n.NextVisibleNode != null)
                {
                    n.NextVisibleNode.EnsureVisible();
                }
            }

            if ((dy > treeView.Height / 2) && (dy < treeView.Height))
            {
                TreeNode n = treeView.GetNodeAt(pos.X, pos.Y);

                if (n != null && n.PrevVisibleNode != null)
                {
                    n.PrevVisibleNode.EnsureVisible();
                }
            }

            // Fades every target that the current source cannot be mapped to, so valid targets
            // stand out while dragging.
            this.ShowDroppableItems(Color.LightGray);

            // The hit test uses treeView2 directly rather than sender, so the preview always
            // refers to a target node.
            TreeNode node = this.treeView2.GetNodeAt(this.treeView2.PointToClient(new Point(e.X, e.Y)));

            if ((node != null) && (node.Tag is ReflectedParameter))
            {
                // Repainting rebuilds all connections from Mappings, which removes the red line of
                // the previous preview before a new one is drawn.
                if (this.oldMapping != null)
                {
                    this.treeView2_OnCustomPaint();
                    this.RemoveMapping(this.oldMapping);
                }

                // The direction rule is checked first, and then the duplicate check, so only new
                // and allowed pairs are previewed.
                if (this.IsDragAble(treeView1.SelectedNode, node))
                {
                    SourceCode.ServiceObjectModel.Core.Metadata.Mapping tmp = new SourceCode.ServiceObjectModel.Core.Metadata.Mapping();
                    this.CreateFunctionParameterMapping(tmp.FromFunction, treeView1.SelectedNode);
                    this.CreateFunctionParameterMapping(tmp.ToFunction, node);

                    if (!this.SelectedFunction.Mappings.Contains(tmp))
                    {
                        // Only this path accepts the drop. The early return keeps the effect from
                        // being reset to None below. The hovered node is selected so the user sees
                        // which target the drop will hit.
                        e.Effect = DragDropEffects.Copy;
                        this.ShowMapping(tmp, Color.Red);
                        this.oldMapping = tmp;
                        this.treeView2.Focus();
                        this.treeView2.SelectedNode = node;
                        this.ShowMappingInfoPanel(this.treeView1.SelectedNode, node);
                        return;
                    }
                }
            }

            // Reached for empty space, group or function nodes, disallowed pairs and duplicates,
            // so the drop is refused.
            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Describes both ends of a candidate mapping. The status label changes only when both
        /// nodes are parameters; otherwise it keeps its current text.
        /// </summary>
        private void ShowMappingInfoPanel(TreeNode From, TreeNode To)
        {
            string sFrom = string.Empty;

            if (From != null && From.Tag is ReflectedParameter)
            {
                ReflectedParameter param = From.Tag as ReflectedParameter;

                // Any declarer other than a plain value or a structure is described as a
                // collection.
                if (param.TypeDeclarer == Types.PlainTypeValue)
                {
                    sFrom = "Datatype: " + Converter.ServiceObjectModelTypeToStr(param.Datatype);
                }
                else
                {
                    sFrom = "Datatype: " + (param.TypeDeclarer == Types.StructureType ? "Structure of " + param.StructureIdentifier : "Collection of " + param.StructureIdentifier);
                }

                sFrom += " Documentation: " + (param.Documentation == null ? "Not available" : param.Documentation);
            }

            string sTo = string.Empty;

            if (To != null && To.Tag is ReflectedParameter)
            {
                ReflectedParameter param = To.Tag as ReflectedParameter;

                if (param.TypeDeclarer == Types.PlainTypeValue)
                {
                    sTo = "Datatype: " + Converter.ServiceObjectModelTypeToStr(param.Datatype);
                }
                else
                {
                    sTo = "Datatype: " + (param.TypeDeclarer == Types.StructureType ? "Structure of " + param.StructureIdentifier : "Collection of " + param.StructureIdentifier);
                }

                sTo += " Documentation: " + (param.Documentation == null ? "Not available" : param.Documentation);
            }

            if (sFrom != string.Empty && sTo != string.Empty)
            {
                this.ShowTooltip(sFrom + " -> " + sTo);
            }
        }

        /// <summary>
        /// Returns the first ancestor-or-self whose tag is a function, or null when there is none,
        /// including for a null node. Group nodes have no tag, so a parameter resolves to the node
        /// two levels up and a structure field to the node three levels up.
        /// </summary>
        private ReflectedFunction GetFunctionDependencyObject(TreeNode node)
        {
            while (node != null)
            {
                if (node.Tag != null)
                {
                    if (node.Tag is ReflectedFunction)
                    {
                        return node.Tag as ReflectedFunction;
                    }
                }

                node = node.Parent;
            }

            return null;
        }

        private bool IsDragAble(ReflectedFunction From, ReflectedFunction To)
        {
            if ((From != null) && (To != null))
            {
                // A pair is allowed when either side is the custom function, or when the source's
                // Position is lower than the target's. Example: Position 1 to 3 is allowed, 3 to 1
                // is refused, and equal positions are refused unless one side is the custom
                // function. A null on either side is refused.
                if ((From is CustomFunction) || (To is CustomFunction) || (From.Position < To.Position))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsDragAble(TreeNode From, TreeNode To)
        {
            ReflectedFunction FromFunction = this.GetFunctionDependencyObject(From);
            ReflectedFunction ToFunction = this.GetFunctionDependencyObject(To);
            return IsDragAble(FromFunction, ToFunction);
        }

        private void treeView2_DragDrop(object sender, DragEventArgs e)
        {
            // Restores the normal coloring before anything else, since the drag is over.
            this.ShowDroppableItems(Color.Black);
            TreeNode NodeSource = e.Data.GetData(typeof(TreeNode)) as TreeNode;

            if (NodeSource != null)
            {
                TreeNode NodeTarget = this.treeView2.GetNodeAt(this.treeView2.PointToClient(new Point(e.X, e.Y)));

                if (NodeTarget != null)
                {
                    // Removes the red preview connection, which was the last one added, so that
                    // only the gray connection drawn by AddConnection remains.
                    this.graphControl1.DeleteLastConnection();
                    this.AddConnection(NodeSource, NodeTarget);
                    this.treeView2.Refresh();

                    ReflectedParameter p1 = NodeSource.Tag as ReflectedParameter;
                    ReflectedParameter p2 = NodeTarget.Tag as ReflectedParameter;

                    // Types are compared by their string names. When they differ, the
                    // transformation dialog opens on the connection just added. If it closes with
                    // an empty Transformation, the mapping is taken back out of Mappings, its line
                    // is deleted and an error is shown.
                    if (Converter.ServiceObjectModelTypeToStr(p1.Datatype) != Converter.ServiceObjectModelTypeToStr(p2.Datatype))
                    {
                        this.graphControl1_OnDoubleClickConnection(this.lastAddedConnection);
                        SourceCode.ServiceObjectModel.Core.Metadata.Mapping tmpMapping = this.lastAddedConnection.Tag as SourceCode.ServiceObjectModel.Core.Metadata.Mapping;

                        if (tmpMapping != null && tmpMapping.Transformation == string.Empty)
                        {
                            this.RemoveMapping(tmpMapping);
                            this.SelectedFunction.Mappings.Remove(tmpMapping);
                            this.graphControl1.DeleteLastConnection();
                            MessageBox.Show("You cannot add this mapping without transform to destination datatype!", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mode 0 keeps every selected parameter, mode 1 drops outputs, and mode 2 drops inputs.
        /// The tree shape is function, then In/Out/Ref group, then parameter, then optional
        /// structure fields. GetTreeNode, CreateFunctionParameterMapping and GetVisibleNode depend
        /// on this depth.
        /// </summary>
        private void BindFunctionToTree(ReflectedFunction function, int Mode, TreeView Tree)
        {
            TreeNode n = new TreeNode(function.FriendlyName);
            n.Tag = function;
            n.ImageIndex = n.SelectedImageIndex = 0;
            TreeNode inParams = new TreeNode("In");
            TreeNode outParams = new TreeNode("Out");
            TreeNode refParams = new TreeNode("Ref");

            foreach (ReflectedParameter p in function.Parameters)
            {
                if (p.IsSelected)
                {
                    bool IsValid = false;

                    if (Mode == 0)
                    {
                        IsValid = true;
                    }

                    if ((Mode == 1) && (p.Direction != Direction.Output))
                    {
                        IsValid = true;
                    }

                    if ((Mode == 2) && (p.Direction != Direction.Input))
                    {
                        IsValid = true;
                    }

                    if (IsValid)
                    {
                        TreeNode tmp = new TreeNode(p.FriendlyName);
                        tmp.Tag = p;

                        switch (p.TypeDeclarer)
                        {
                            case Types.PlainTypeValue:
                                // Plain values use image 4 in the target tree and 1 in the source
                                // tree. Structures use 2 and collections use 3. Any other declarer
                                // keeps the image the node was created with.
                                tmp.ImageIndex = tmp.SelectedImageIndex = Tree == this.treeView2 ? 4 : 1;
                                break;
                            case Types.StructureType:
                                tmp.ImageIndex = tmp.SelectedImageIndex = 2;
                                break;
                            case Types.CollectionType:
                                tmp.ImageIndex = tmp.SelectedImageIndex = 3;
                                break;
                            default:
                                break;
                        }

                        // Structures are expanded exactly one level, from the module's structure
                        // with the same identifier, and only their selected fields are listed.
                        // Collections get no children.
                        if (p.TypeDeclarer == Types.StructureType)
                        {
                            if (p.StructureIdentifier != null)
                            {
                                ReflectedStructure structure = this.ParentModule.Structures[p.StructureIdentifier];

                                if (structure != null)
                                {
                                    foreach (ReflectedParameter field in structure.Fields)
                                    {
                                        if (field.IsSelected)
                                        {
                                            TreeNode tmpField = new TreeNode(field.FriendlyName);
                                            tmpField.Tag = field;
                                            tmpField.ImageIndex = tmpField.SelectedImageIndex = 1;
                                            tmp.Nodes.Add(tmpField);
                                        }
                                    }
                                }
                            }
                        }

                        switch (p.Direction)
                        {
                            case Direction.Input:
                                inParams.Nodes.Add(tmp);
                                break;

                            case Direction.Output:
                                outParams.Nodes.Add(tmp);
                                break;

                            // Parameters that go both ways are listed under Ref.
                            case Direction.Both:
                                refParams.Nodes.Add(tmp);
                                break;

                            default:
                                break;
                        }
                    }
                }
            }

            // Empty groups are left out, and the groups that remain keep the order In, Out, Ref.
            if (inParams.Nodes.Count > 0)
            {
                inParams.Expand();
                n.Nodes.Add(inParams);
            }

            if (outParams.Nodes.Count > 0)
            {
                outParams.Expand();
                n.Nodes.Add(outParams);
            }

            if (refParams.Nodes.Count > 0)
            {
                refParams.Expand();
                n.Nodes.Add(refParams);
            }

            Tree.Nodes.Add(n);
            n.Expand();
        }

        private void BuildTrees()
        {
            // The source tree starts with the custom function's inputs and refs, followed by every
            // reflected function in full. The target tree lists the reflected functions first and
            // the custom function's outputs and refs last.
            this.BindFunctionToTree(this.SelectedFunction, 1, this.treeView1);

            foreach (ReflectedFunction tmpFunction in this.SelectedFunction.ReflectedFunctions)
            {
                this.BindFunctionToTree(tmpFunction, 0, this.treeView1);
                this.BindFunctionToTree(tmpFunction, 0, this.treeView2);
            }

            BindFunctionToTree(this.SelectedFunction, 2, this.treeView2);
            // Existing mappings are drawn only after both trees are filled, because drawing needs
            // node bounds.
            this.ShowMappingDiagram();
            // Index 0 always exists, since the custom function is added to each tree. Neither tree
            // is cleared, so calling this a second time would add duplicate nodes.
            this.treeView1.SelectedNode = this.treeView1.Nodes[0];
            this.treeView2.SelectedNode = this.treeView2.Nodes[0];
        }

        /// <summary>
        /// Finds the node for one end of a mapping by display text: function name against root
        /// nodes, parameter name across all groups, then the optional field name. The first match
        /// wins. A missing parameter or field returns null.
        /// </summary>
        private TreeNode GetTreeNode(FunctionParameterMapping mapping, TreeView Tree)
        {
            foreach (TreeNode NodeFunction in Tree.Nodes)
            {
                if (mapping.FunctionName == NodeFunction.Text)
                {
                    foreach (TreeNode NodeParameterDirection in NodeFunction.Nodes)
                    {
                        foreach (TreeNode NodeParameter in NodeParameterDirection.Nodes)
                        {
                            if (mapping.ParameterName == NodeParameter.Text)
                            {
                                if (mapping.FieldName != null)
                                {
                                    foreach (TreeNode NodeField in NodeParameter.Nodes)
                                    {
                                        if (mapping.FieldName == NodeField.Text)
                                        {
                                            return NodeField;
                                        }
                                    }

                                    return null;
                                }
                                else
                                {
                                    return NodeParameter;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does the reverse of GetTreeNode, using depth. For a field node, the grandparent is a
        /// tag-less group, so the function is three levels up and the parameter is the parent. For
        /// a parameter node, the grandparent is the function itself. A node that fits neither case
        /// leaves MapFunction unchanged.
        /// </summary>
        private void CreateFunctionParameterMapping(FunctionParameterMapping MapFunction, TreeNode Node)
        {
            if (Node.Parent.Parent.Tag == null)
            {
                MapFunction.FunctionName = Node.Parent.Parent.Parent.Text;
                MapFunction.ParameterName = Node.Parent.Text;
                MapFunction.FieldName = Node.Text;
            }

            if (Node.Parent.Parent.Tag is ReflectedFunction)
            {
                MapFunction.FunctionName = Node.Parent.Parent.Text;
                MapFunction.ParameterName = Node.Text;
                MapFunction.FieldName = null;
            }
        }

        /// <summary>
        /// Adds the mapping, draws it in gray and marks the editor dirty. A mapping already in the
        /// list is not added again and only produces a message.
        /// </summary>
        private void AddConnection(TreeNode nodeFrom, TreeNode nodeTo)
        {
            SourceCode.ServiceObjectModel.Core.Metadata.Mapping tmpMapping = new SourceCode.ServiceObjectModel.Core.Metadata.Mapping();
            this.CreateFunctionParameterMapping(tmpMapping.FromFunction, nodeFrom);
            this.CreateFunctionParameterMapping(tmpMapping.ToFunction, nodeTo);

            if (!this.SelectedFunction.Mappings.Contains(tmpMapping))
            {
                this.SelectedFunction.Mappings.Add(tmpMapping);
                this.ShowMapping(tmpMapping, Color.Gray);
                this.ParentComponent.Editor.isDirty = true;
            }
            else
            {
                MessageBox.Show("Mapping already exists.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Returns the nearest ancestor that is actually shown when the node sits inside collapsed
        /// parents, looking at most three levels up. Example: a field whose parameter is collapsed
        /// but whose group is expanded returns the parameter. If every level is collapsed, the
        /// function root is returned.
        /// </summary>
        private TreeNode GetVisibleNode(TreeNode node)
        {
            if (node != null && node.Parent != null)
            {
                if (!node.Parent.IsExpanded)
                {
                    if (node.Parent.Parent != null)
                    {
                        if (!node.Parent.Parent.IsExpanded)
                        {
                            if (node.Parent.Parent.Parent != null)
                            {
                                if (!node.Parent.Parent.Parent.IsExpanded)
                                {
                                    return node.Parent.Parent.Parent;
                                }
                            }

                            return node.Parent.Parent;
                        }
                    }

                    return node.Parent;
                }
            }

            return node;
        }

        /// <summary>
        /// Draws the short stub of each end directly on the tree windows, then adds a graph
        /// connection across the gap between the trees. A dotted stub marks an end that was
        /// replaced by a collapsed ancestor. The middle line is dotted only when both ends were
        /// replaced.
        /// </summary>
        private void ShowConnection(TreeNode _nodeFrom, TreeNode _nodeTo, SourceCode.ServiceObjectModel.Core.Metadata.Mapping mapping, Color c)
        {
            if ((_nodeFrom != null) && (_nodeTo != null))
            {
                TreeNode nodeFrom = GetVisibleNode(_nodeFrom);
                TreeNode nodeTo = GetVisibleNode(_nodeTo);

                Pen PenGray = new Pen(c, 1);
                PenGray.DashStyle = nodeFrom == _nodeFrom ? DashStyle.Solid : DashStyle.Dot;

                Pen PenGray2 = new Pen(c, 1);
                PenGray2.DashStyle = nodeTo == _nodeTo ? DashStyle.Solid : DashStyle.Dot;

                // Both ends are anchored 8 pixels below the top of the node's row.
                Point FromPoint = new Point(nodeFrom.Bounds.Right, nodeFrom.Bounds.Top + 8);
                // In a remote session the target x is mirrored against the tree width. Example:
                // width 216 and node right edge 150 give x = 66, and the stub is then drawn from
                // the tree's left edge.
                Point ToPoint = this._IsRemoteSession ? new Point((this.treeView2.Width - nodeTo.Bounds.Right), nodeTo.Bounds.Top + 8) : new Point(nodeTo.Bounds.Right, nodeTo.Bounds.Top + 8);

                System.Drawing.Graphics g2 = System.Drawing.Graphics.FromHwnd(this.treeView1.Handle);
                g2.DrawLine(PenGray, FromPoint, new Point(this.treeView1.Bounds.Right, FromPoint.Y));

                System.Drawing.Graphics g3 = System.Drawing.Graphics.FromHwnd(this.treeView2.Handle);
                g3.DrawLine(PenGray2, _IsRemoteSession ? new Point(0, ToPoint.Y) : new Point(this.treeView2.Bounds.Right, ToPoint.Y), ToPoint);

                PenGray.Dispose();
                PenGray2.Dispose();
                g2.Dispose();
                g3.Dispose();

                // The y values go through screen coordinates into the graph control. The x values
                // are pinned to treeView1's right edge and treeView2's left edge, so the
                // connection spans only the gap between the trees.
                Point from = this.treeView1.PointToScreen(FromPoint);
                Point to = this.treeView2.PointToScreen(ToPoint);

                from.X = this.graphControl1.PointToScreen(new Point(this.treeView1.Bounds.Right, 0)).X;
                to.X = this.graphControl1.PointToScreen(new Point(this.treeView2.Bounds.Left, 0)).X;

                Connection Conn = new Connection(this.graphControl1.PointToClient(from), this.graphControl1.PointToClient(to));
                Conn.DashStyle = ((nodeFrom == _nodeFrom) || (nodeTo == _nodeTo)) ? DashStyle.Solid : DashStyle.Dot;
                Conn.Color = c;
                Conn.Tag = mapping;
                // Kept so the drag-drop handler can delete or edit the connection just created.
                this.lastAddedConnection = this.graphControl1.AddConnection(Conn);
            }
        }

        private void RemoveMapping(SourceCode.ServiceObjectModel.Core.Metadata.Mapping mapping)
        {
            TreeNode nodeFrom = this.GetTreeNode(mapping.FromFunction, this.treeView1);
            TreeNode nodeTo = this.GetTreeNode(mapping.ToFunction, this.treeView2);

            if ((nodeFrom != null) && (nodeTo != null))
            {
                Point FromPoint = new Point(nodeFrom.Bounds.Right, nodeFrom.Bounds.Top + 8);
                Point ToPoint = new Point((nodeTo.Nodes.Count > 0 ? nodeTo.Bounds.Left - 36 : nodeTo.Bounds.Left - 20), nodeTo.Bounds.Top + 8);
            }
        }

        private void ShowMapping(SourceCode.ServiceObjectModel.Core.Metadata.Mapping mapping, Color c)
        {
            // When either end cannot be found in its tree, ShowConnection draws nothing.
            TreeNode nodeFrom = this.GetTreeNode(mapping.FromFunction, this.treeView1);
            TreeNode nodeTo = this.GetTreeNode(mapping.ToFunction, this.treeView2);
            this.ShowConnection(nodeFrom, nodeTo, mapping, c);
        }

        private void ShowMappingDiagram()
        {
            foreach (SourceCode.ServiceObjectModel.Core.Metadata.Mapping mapping in this.SelectedFunction.Mappings)
            {
                this.ShowMapping(mapping, Color.Gray);
            }
        }

        /// <summary>
        /// Returns true only when the connection carries a mapping and the user confirms. In that
        /// case the mapping is removed from Mappings and the editor is marked dirty.
        /// </summary>
        private bool graphControl1_OnDeleteMapping(Connection c)
        {
            if ((c.Tag is SourceCode.ServiceObjectModel.Core.Metadata.Mapping) && ((MessageBox.Show("Do you really want to delete this mapping?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)))
            {
                this.RemoveMapping(c.Tag as SourceCode.ServiceObjectModel.Core.Metadata.Mapping);
                this.SelectedFunction.Mappings.Remove(c.Tag);
                this.ParentComponent.Editor.isDirty = true;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Connection geometry comes from node bounds at drawing time. Clearing and redrawing from
        /// Mappings on every paint keeps the lines aligned after scrolling or expanding. Both
        /// trees' paint handlers do the same work.
        /// </summary>
        private bool treeView1_OnCustomPaint()
        {
            this.graphControl1.ClearConnections();

            foreach (SourceCode.ServiceObjectModel.Core.Metadata.Mapping mapping in this.SelectedFunction.Mappings)
            {
                this.ShowMapping(mapping, Color.Gray);
            }

            return true;
        }

        private bool treeView2_OnCustomPaint()
        {
            this.graphControl1.ClearConnections();

            foreach (SourceCode.ServiceObjectModel.Core.Metadata.Mapping mapping in this.SelectedFunction.Mappings)
            {
                this.ShowMapping(mapping, Color.Gray);
            }

            return true;
        }

        private void treeView1_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Refreshing both trees raises their custom paint, so all lines are recomputed with
            // the new node bounds.
            this.treeView1.Refresh();
            this.treeView2.Refresh();
        }

        /// <summary>
        /// Shared by both trees. It drops the preview line, repaints, restores the colors and
        /// resets the status text.
        /// </summary>
        private void treeView2_DragLeave(object sender, EventArgs e)
        {
            this.graphControl1.DeleteLastConnection();
            this.treeView1.Refresh();
            this.treeView2.Refresh();
            this.ShowDroppableItems(Color.Black);
            this.ShowTooltip(string.Empty);
        }

        /// <summary>
        /// Edits a transformation only when the mapping targets a whole parameter, meaning no field
        /// name. Structure-field targets get a message instead. The drag-drop handler also calls
        /// this right after adding a connection.
        /// </summary>
        private void graphControl1_OnDoubleClickConnection(Connection c)
        {
            if ((c != null) && (c.Tag is SourceCode.ServiceObjectModel.Core.Metadata.Mapping))
            {
                SourceCode.ServiceObjectModel.Core.Metadata.Mapping tmpMapping = c.Tag as SourceCode.ServiceObjectModel.Core.Metadata.Mapping;

                if (tmpMapping.ToFunction.FieldName == null)
                {
                    TreeNode nodeSource = this.GetTreeNode(tmpMapping.FromFunction, this.treeView1);
                    TreeNode nodeTarget = this.GetTreeNode(tmpMapping.ToFunction, this.treeView2);

                    if ((nodeSource.Tag is ReflectedParameter) && (nodeTarget.Tag is ReflectedParameter))
                    {
                        ReflectedParameter SourceParameter = nodeSource.Tag as ReflectedParameter;
                        ReflectedParameter TargetParameter = nodeTarget.Tag as ReflectedParameter;

                        try
                        {
                            // The label is updated before the dialog is built. The finally block
                            // resets it even if the dialog throws.
                            this.ShowTooltip("Wait for Transformation Dialog...");
                            iNetCodeEditor dialog = new iNetCodeEditor();
                            dialog.BindData(this.ParentComponent, this.ParentModule, SourceParameter, TargetParameter, tmpMapping);

                            if (dialog.ShowDialog() == DialogResult.OK)
                            {
                                // The editor is marked dirty only when the dialog returns OK.
                                this.ParentComponent.Editor.isDirty = true;
                            }
                        }
                        finally
                        {
                            this.ShowTooltip(string.Empty);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("You can not add a transformation to a Structure Property Destination yet.", Information.MessageBoxHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private bool graphControl1_OnDeleteTransformation(Connection c)
        {
            if (c != null)
            {
                SourceCode.ServiceObjectModel.Core.Metadata.Mapping tmpMapping = c.Tag as SourceCode.ServiceObjectModel.Core.Metadata.Mapping;

                if (tmpMapping != null && (MessageBox.Show("Do you really want to delete this transformation?", Information.MessageBoxHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes))
                {
                    // Clears the transformation text but keeps the mapping itself.
                    tmpMapping.Transformation = string.Empty;
                    this.ParentComponent.Editor.isDirty = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shared by both trees. Hovering a function or parameter describes it in the status label,
        /// and hovering anything else restores the default instruction.
        /// </summary>
        private void treeView1_MouseMove(object sender, MouseEventArgs e)
        {
            TreeView treeview = sender as TreeView;

            if (treeview != null)
            {
                TreeNode node = treeview.GetNodeAt(e.X, e.Y);

                if (node != null)
                {
                    if (node.Tag is ReflectedFunction)
                    {
                        ReflectedFunction function = node.Tag as ReflectedFunction;

                        this.ShowTooltip("Documentation: " + (function.Documentation == null ? "Not available" : function.Documentation));

                        return;
                    }
                    else if (node.Tag is ReflectedParameter)
                    {
                        ReflectedParameter param = node.Tag as ReflectedParameter;

                        if (param.TypeDeclarer == Types.PlainTypeValue)
                        {
                            this.ShowTooltip("Datatype: " + Converter.ServiceObjectModelTypeToStr(param.Datatype) + " Documentation: " + (param.Documentation == string.Empty ? "Not available" : param.Documentation));
                        }
                        else
                        {
                            this.ShowTooltip("Datatype: " + (param.TypeDeclarer == Types.StructureType ? "Structure of " + param.StructureIdentifier : "Collection of " + param.StructureIdentifier) + " Documentation: " + (param.Documentation == string.Empty ? "Not available" : param.Documentation));
                        }

                        return;
                    }
                }
            }

            this.ShowTooltip(string.Empty);
        }

        private void ShowTooltip(string Text)
        {
            // An empty string restores the default instruction. Refresh paints the label at once,
            // so the text appears before blocking work such as building the transformation dialog.
            this.lbStatusInfo.Text = Text == string.Empty ? "Map the parameters by dragging the nodes from left to right." : Text;
            this.lbStatusInfo.Refresh();
        }

        private void graphControl1_MouseMove(object sender, MouseEventArgs e)
        {
            ShowTooltip(string.Empty);
        }

        /// <summary>
        /// Auto-scrolls the source tree with the same half-height rule as the target tree's
        /// drag-over, but sets no preview and no drop effect.
        /// </summary>
        private void treeView1_DragOver(object sender, DragEventArgs e)
        {
            TreeView treeView = sender as TreeView;

            Point pos = treeView.PointToClient(new Point(e.X, e.Y));

            int dy = treeView.Height - pos.Y;

            if ((dy < treeView.Height / 2) && (dy > 0))
            {
                TreeNode n = treeView.GetNodeAt(pos.X, pos.Y);

                if (n != null && n.NextVisibleNode != null)
                {
                    n.NextVisibleNode.EnsureVisible();
                }
            }

            if ((dy > treeView.Height / 2) && (dy < treeView.Height))
            {
                TreeNode n = treeView.GetNodeAt(pos.X, pos.Y);

                if (n != null && n.PrevVisibleNode != null)
                {
                    n.PrevVisibleNode.EnsureVisible();
                }
            }
        }
    }
}
