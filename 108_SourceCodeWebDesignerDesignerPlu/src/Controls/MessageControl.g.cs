namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    public partial class MessageControl : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid ContentGrid;
        
        internal System.Windows.Controls.Grid TopFrame;
        
        internal System.Windows.Shapes.Path Path4;
        
        internal System.Windows.Shapes.Path Path_5;
        
        internal System.Windows.Shapes.Path Path_6;
        
        internal System.Windows.Shapes.Path Path_7;
        
        internal System.Windows.Shapes.Rectangle _03;
        
        internal System.Windows.Shapes.Rectangle _02;
        
        internal System.Windows.Shapes.Rectangle _01;
        
        internal System.Windows.Controls.TextBlock Heading;
        
        internal System.Windows.Controls.Grid HeadingGrid;
        
        internal System.Windows.Controls.StackPanel HeadingStack;
        
        internal System.Windows.Controls.TextBlock DotDotDot;
        
        internal System.Windows.Shapes.Path Path_8;
        
        internal System.Windows.Shapes.Path Path_9;
        
        internal System.Windows.Shapes.Path Path_12;
        
        internal System.Windows.Shapes.Rectangle WindowDragPanel;
        
        internal System.Windows.Controls.Border WipeoutTop;
        
        internal System.Windows.Controls.Grid PopupFrame;
        
        internal System.Windows.Shapes.Path Path_3;
        
        internal System.Windows.Shapes.Path Path_4;
        
        internal System.Windows.Shapes.Rectangle _2;
        
        internal System.Windows.Shapes.Rectangle _3;
        
        internal System.Windows.Shapes.Path Path_14;
        
        internal System.Windows.Shapes.Path Path_18;
        
        internal System.Windows.Controls.Canvas Group_1;
        
        internal System.Windows.Controls.Button PopupInfoButton;
        
        internal System.Windows.Controls.Button OKButton;
        
        internal System.Windows.Shapes.Rectangle DisabledRect;
        
        internal System.Windows.Controls.Grid WipeoutPopup;
        
        internal System.Windows.Shapes.Path Path8;
        
        internal System.Windows.Shapes.Path Path_17;
        
        internal System.Windows.Shapes.Path Path_19;
        
        internal System.Windows.Shapes.Rectangle _7;
        
        internal System.Windows.Shapes.Rectangle _8;
        
        internal System.Windows.Shapes.Rectangle _9;
        
        internal System.Windows.Shapes.Path Path9;
        
        internal System.Windows.Shapes.Path Path_20;
        
        internal System.Windows.Shapes.Path Path_21;
        
        internal System.Windows.Controls.Grid MiddleFrame;
        
        internal System.Windows.Controls.Border WipeoutMiddle;
        
        internal System.Windows.Shapes.Rectangle WipeoutContentBottom;
        
        internal System.Windows.Shapes.Rectangle WipeoutContentTop;
        
        internal System.Windows.Shapes.Path Path_10;
        
        internal System.Windows.Shapes.Path Path_11;
        
        internal System.Windows.Controls.TextBox Message;
        
        internal System.Windows.Controls.ContentControl Icon;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Controls/MessageCon" +
                        "trol.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.ContentGrid = ((System.Windows.Controls.Grid)(this.FindName("ContentGrid")));
            this.TopFrame = ((System.Windows.Controls.Grid)(this.FindName("TopFrame")));
            this.Path4 = ((System.Windows.Shapes.Path)(this.FindName("Path4")));
            this.Path_5 = ((System.Windows.Shapes.Path)(this.FindName("Path_5")));
            this.Path_6 = ((System.Windows.Shapes.Path)(this.FindName("Path_6")));
            this.Path_7 = ((System.Windows.Shapes.Path)(this.FindName("Path_7")));
            this._03 = ((System.Windows.Shapes.Rectangle)(this.FindName("_03")));
            this._02 = ((System.Windows.Shapes.Rectangle)(this.FindName("_02")));
            this._01 = ((System.Windows.Shapes.Rectangle)(this.FindName("_01")));
            this.Heading = ((System.Windows.Controls.TextBlock)(this.FindName("Heading")));
            this.HeadingGrid = ((System.Windows.Controls.Grid)(this.FindName("HeadingGrid")));
            this.HeadingStack = ((System.Windows.Controls.StackPanel)(this.FindName("HeadingStack")));
            this.DotDotDot = ((System.Windows.Controls.TextBlock)(this.FindName("DotDotDot")));
            this.Path_8 = ((System.Windows.Shapes.Path)(this.FindName("Path_8")));
            this.Path_9 = ((System.Windows.Shapes.Path)(this.FindName("Path_9")));
            this.Path_12 = ((System.Windows.Shapes.Path)(this.FindName("Path_12")));
            this.WindowDragPanel = ((System.Windows.Shapes.Rectangle)(this.FindName("WindowDragPanel")));
            this.WipeoutTop = ((System.Windows.Controls.Border)(this.FindName("WipeoutTop")));
            this.PopupFrame = ((System.Windows.Controls.Grid)(this.FindName("PopupFrame")));
            this.Path_3 = ((System.Windows.Shapes.Path)(this.FindName("Path_3")));
            this.Path_4 = ((System.Windows.Shapes.Path)(this.FindName("Path_4")));
            this._2 = ((System.Windows.Shapes.Rectangle)(this.FindName("_2")));
            this._3 = ((System.Windows.Shapes.Rectangle)(this.FindName("_3")));
            this.Path_14 = ((System.Windows.Shapes.Path)(this.FindName("Path_14")));
            this.Path_18 = ((System.Windows.Shapes.Path)(this.FindName("Path_18")));
            this.Group_1 = ((System.Windows.Controls.Canvas)(this.FindName("Group_1")));
            this.PopupInfoButton = ((System.Windows.Controls.Button)(this.FindName("PopupInfoButton")));
            this.OKButton = ((System.Windows.Controls.Button)(this.FindName("OKButton")));
            this.DisabledRect = ((System.Windows.Shapes.Rectangle)(this.FindName("DisabledRect")));
            this.WipeoutPopup = ((System.Windows.Controls.Grid)(this.FindName("WipeoutPopup")));
            this.Path8 = ((System.Windows.Shapes.Path)(this.FindName("Path8")));
            this.Path_17 = ((System.Windows.Shapes.Path)(this.FindName("Path_17")));
            this.Path_19 = ((System.Windows.Shapes.Path)(this.FindName("Path_19")));
            this._7 = ((System.Windows.Shapes.Rectangle)(this.FindName("_7")));
            this._8 = ((System.Windows.Shapes.Rectangle)(this.FindName("_8")));
            this._9 = ((System.Windows.Shapes.Rectangle)(this.FindName("_9")));
            this.Path9 = ((System.Windows.Shapes.Path)(this.FindName("Path9")));
            this.Path_20 = ((System.Windows.Shapes.Path)(this.FindName("Path_20")));
            this.Path_21 = ((System.Windows.Shapes.Path)(this.FindName("Path_21")));
            this.MiddleFrame = ((System.Windows.Controls.Grid)(this.FindName("MiddleFrame")));
            this.WipeoutMiddle = ((System.Windows.Controls.Border)(this.FindName("WipeoutMiddle")));
            this.WipeoutContentBottom = ((System.Windows.Shapes.Rectangle)(this.FindName("WipeoutContentBottom")));
            this.WipeoutContentTop = ((System.Windows.Shapes.Rectangle)(this.FindName("WipeoutContentTop")));
            this.Path_10 = ((System.Windows.Shapes.Path)(this.FindName("Path_10")));
            this.Path_11 = ((System.Windows.Shapes.Path)(this.FindName("Path_11")));
            this.Message = ((System.Windows.Controls.TextBox)(this.FindName("Message")));
            this.Icon = ((System.Windows.Controls.ContentControl)(this.FindName("Icon")));
        }
    }
}
