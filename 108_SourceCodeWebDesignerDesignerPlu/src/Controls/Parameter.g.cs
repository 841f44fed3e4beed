namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
    
    
    public partial class Parameter : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.CheckBox Selected;
        
        internal System.Windows.Controls.StackPanel controlPlaceHolder;
        
        internal SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder txtParamName;
        
        internal SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder txtParamValue;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Controls/Parameter." +
                        "xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.Selected = ((System.Windows.Controls.CheckBox)(this.FindName("Selected")));
            this.controlPlaceHolder = ((System.Windows.Controls.StackPanel)(this.FindName("controlPlaceHolder")));
            this.txtParamName = ((SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder)(this.FindName("txtParamName")));
            this.txtParamValue = ((SourceCode.WebDesigner.DesignerPlugin.General.Expressions.WatermarkExpressionBuilder)(this.FindName("txtParamValue")));
        }
    }
}
