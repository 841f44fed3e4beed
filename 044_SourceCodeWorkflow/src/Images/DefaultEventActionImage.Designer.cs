#pragma warning disable 1591

namespace SourceCode.Workflow.Images {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Shell;
    
    
    /// <summary>
    /// DefaultEventActionImage
    /// </summary>
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class DefaultEventActionImage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        internal System.Windows.Controls.Canvas Custom_xpr;
        
        internal System.Windows.Controls.Canvas Layer_2;
        
        internal System.Windows.Controls.ItemsControl Group;
        
        internal System.Windows.Controls.ItemsControl Group_0;
        
        internal System.Windows.Controls.ItemsControl Group_1;
        
        internal System.Windows.Controls.ItemsControl Group_2;
        
        internal System.Windows.Controls.ItemsControl Group_3;
        
        internal System.Windows.Controls.ItemsControl Group_4;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// DefaultEventActionImage
        /// </summary>
        public DefaultEventActionImage() {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SourceCode.Workflow.Authoring;component/images/defaulteventactionimage.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.Custom_xpr = ((System.Windows.Controls.Canvas)(target));
                return;
            case 2:
                this.Layer_2 = ((System.Windows.Controls.Canvas)(target));
                return;
            case 3:
                this.Group = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 4:
                this.Group_0 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 5:
                this.Group_1 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 6:
                this.Group_2 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 7:
                this.Group_3 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 8:
                this.Group_4 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
