namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
    
    
    public partial class ModalDialogControl : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder txtFolderFilePath;
        
        internal System.Windows.Controls.Button EllipsesButton;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Controls/ModalDial" +
                        "ogControl.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.txtFolderFilePath = ((SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder)(this.FindName("txtFolderFilePath")));
            this.EllipsesButton = ((System.Windows.Controls.Button)(this.FindName("EllipsesButton")));
        }
    }
}
