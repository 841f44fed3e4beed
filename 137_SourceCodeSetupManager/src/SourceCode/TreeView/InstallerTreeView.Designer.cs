#region Using Directives

using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace SourceCode.TreeView
{
    partial class InstallerTreeView
    {
        #region Fields

        private IContainer components;
        public System.Windows.Forms.TreeView _treeView;
        private System.Windows.Forms.Timer _timer;
        private System.Windows.Forms.Timer _doubleClickHandler;
        public System.Windows.Forms.ImageList _images;

        #endregion Fields

        #region Initialize Component

        private List<TreeNode> _node = new List<TreeNode>();

        #region Public Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {components.Dispose();}
            base.Dispose(disposing);
        }

        #endregion Public Methods

        #endregion Initialize Component

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor. [private]
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerTreeView));
            _treeView = new System.Windows.Forms.TreeView();
            _images = new ImageList(components);
            _timer = new System.Windows.Forms.Timer(components);
            _doubleClickHandler = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // treeView
            // 
            _treeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            _treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            _treeView.ForeColor = Color.FromArgb(64, 64, 64);
            _treeView.ImageIndex = 0;
            _treeView.ImageList = _images;
            _treeView.Location = new System.Drawing.Point(0, 0);
            _treeView.Name = "_treeView";
            _treeView.SelectedImageIndex = 0;
            _treeView.ShowPlusMinus = false;
            _treeView.Size = new System.Drawing.Size(649, 437);
            _treeView.TabIndex = 0;
            _treeView.BeforeCollapse += new TreeViewCancelEventHandler(_treeView_BeforeCollapse);
            _treeView.AfterCollapse += new TreeViewEventHandler(_treeView_AfterCollapse);
            _treeView.BeforeExpand += new TreeViewCancelEventHandler(_treeView_BeforeExpand);
            _treeView.BeforeSelect += new TreeViewCancelEventHandler(_treeView_BeforeSelect);
            _treeView.AfterSelect += new TreeViewEventHandler(_treeView_AfterSelect);
            _treeView.MouseClick += new System.Windows.Forms.MouseEventHandler(_treeView_MouseClick);
            // 
            // imageList
            // 
            _images.ImageStream = ((System.Windows.Forms.ImageListStreamer) (resources.GetObject("_images.ImageStream")));
            _images.TransparentColor = System.Drawing.Color.Transparent;
            _images.Images.SetKeyName(0, "0_HNT.gif");
            _images.Images.SetKeyName(1, "1_HTI.gif");
            _images.Images.SetKeyName(2, "2_HT.gif");
            _images.Images.SetKeyName(3, "3_Remove.gif");
            _images.Images.SetKeyName(4, "4_InstalledIndeterminant.gif");
            _images.Images.SetKeyName(5, "5_Installed.gif");
            _images.Images.SetKeyName(6, "6_Install.gif");
            _images.Images.SetKeyName(7, "7_Required.gif");
            _images.Images.SetKeyName(8, "8_Not Installed.gif");
            _images.Images.SetKeyName(9, "17_HTD.gif");
            _images.Images.SetKeyName(10, "10_HNTD.gif");
            _images.Images.SetKeyName(11, "11_Dependancies.gif");
            _images.Images.SetKeyName(12, "12_InstallDisable.gif");
            _images.Images.SetKeyName(13, "13_InstalledDisable.gif");
            _images.Images.SetKeyName(14, "14_HNT.jpg");
            _images.Images.SetKeyName(15, "15_Install - Copy.gif");
            _images.Images.SetKeyName(16, "16_NotInstalledDisabled.gif");
            _images.Images.SetKeyName(17, "9_HTID.gif");
            _images.Images.SetKeyName(18, "18_RemoveDisabled.gif");
            _images.Images.SetKeyName(19, "18_UpdateDisable.gif");
            // 
            // timer
            // 
            _timer.Interval = 500;
            _timer.Tick += new System.EventHandler(_timer_Tick);
            // 
            // _doubleClickHandler
            // 
            _doubleClickHandler.Interval = 250;
            _doubleClickHandler.Tick += new System.EventHandler(_doubleClickHandler_Tick);
            // 
            // InstallerTreeView
            // 
            Controls.Add(_treeView);
            LineColor = Color.Black;
            Size = new System.Drawing.Size(653, 441);
            ResumeLayout(false);
        }

        #endregion Windows Form Designer generated code
    }
}
