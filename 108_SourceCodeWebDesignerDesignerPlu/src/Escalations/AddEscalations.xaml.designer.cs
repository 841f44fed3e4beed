#pragma warning disable 1591

namespace SourceCode.WebDesigner.DesignerPlugin.General.Escalations {
    
    
    public partial class AddEscalations : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Button AddButton;
        
        internal System.Windows.Controls.Grid AddActionSeparator;
        
        internal System.Windows.Controls.Button EditButton;
        
        internal System.Windows.Controls.Button RemoveButton;
        
        internal System.Windows.Controls.Button RemoveAllButton;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Shapes.Rectangle Rectangle_0;
        
        internal System.Windows.Shapes.Rectangle Rectangle_1;
        
        internal System.Windows.Shapes.Rectangle Rectangle_2;
        
        internal System.Windows.Controls.TextBlock NameHeading;
        
        internal System.Windows.Controls.TextBlock RuleHeading;
        
        internal System.Windows.Controls.TextBlock ActionHeading;
        
        internal System.Windows.Shapes.Rectangle Rectangle_8;
        
        internal System.Windows.Shapes.Rectangle Rectangle_9;
        
        internal System.Windows.Shapes.Rectangle Rectangle_10;
        
        internal System.Windows.Shapes.Rectangle Rectangle_11;
        
        internal System.Windows.Controls.StackPanel EscalationsStack;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SourceCode.WebDesigner.DesignerPlugin.General;component/Escalations/AddEscalations" +
                        ".xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.AddButton = ((System.Windows.Controls.Button)(this.FindName("AddButton")));
            this.AddActionSeparator = ((System.Windows.Controls.Grid)(this.FindName("AddActionSeparator")));
            this.EditButton = ((System.Windows.Controls.Button)(this.FindName("EditButton")));
            this.RemoveButton = ((System.Windows.Controls.Button)(this.FindName("RemoveButton")));
            this.RemoveAllButton = ((System.Windows.Controls.Button)(this.FindName("RemoveAllButton")));
            this.Rectangle = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle")));
            this.Rectangle_0 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_0")));
            this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_1")));
            this.Rectangle_2 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_2")));
            this.NameHeading = ((System.Windows.Controls.TextBlock)(this.FindName("NameHeading")));
            this.RuleHeading = ((System.Windows.Controls.TextBlock)(this.FindName("RuleHeading")));
            this.ActionHeading = ((System.Windows.Controls.TextBlock)(this.FindName("ActionHeading")));
            this.Rectangle_8 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_8")));
            this.Rectangle_9 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_9")));
            this.Rectangle_10 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_10")));
            this.Rectangle_11 = ((System.Windows.Shapes.Rectangle)(this.FindName("Rectangle_11")));
            this.EscalationsStack = ((System.Windows.Controls.StackPanel)(this.FindName("EscalationsStack")));
        }
    }
}

#pragma warning restore 1591
