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
    /// DefaultIPCEventImage
    /// </summary>
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class DefaultIPCEventImage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        internal System.Windows.Controls.Canvas IPC_Event1_xpr;
        
        internal System.Windows.Controls.Canvas Layer_1;
        
        internal System.Windows.Controls.ItemsControl Group;
        
        internal System.Windows.Controls.ItemsControl Group_0;
        
        internal System.Windows.Controls.ItemsControl Group_1;
        
        internal System.Windows.Controls.ItemsControl Group_2;
        
        internal System.Windows.Controls.ItemsControl Group_3;
        
        internal System.Windows.Controls.ItemsControl Group_4;
        
        internal System.Windows.Controls.ItemsControl Group_5;
        
        internal System.Windows.Controls.ItemsControl Group_6;
        
        internal System.Windows.Controls.ItemsControl Group_7;
        
        internal System.Windows.Controls.ItemsControl Group_8;
        
        internal System.Windows.Controls.ItemsControl Group_9;
        
        internal System.Windows.Controls.ItemsControl Group_10;
        
        internal System.Windows.Controls.ItemsControl Group_11;
        
        internal System.Windows.Controls.ItemsControl Group_12;
        
        internal System.Windows.Controls.ItemsControl Group_13;
        
        internal System.Windows.Controls.ItemsControl Group_14;
        
        internal System.Windows.Controls.ItemsControl Group_15;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// DefaultIPCEventImage
        /// </summary>
        public DefaultIPCEventImage() {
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
            System.Uri resourceLocater = new System.Uri("/SourceCode.Workflow.Authoring;component/images/defaultipceventimage.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.IPC_Event1_xpr = ((System.Windows.Controls.Canvas)(target));
                return;
            case 2:
                this.Layer_1 = ((System.Windows.Controls.Canvas)(target));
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
            case 9:
                this.Group_5 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 10:
                this.Group_6 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 11:
                this.Group_7 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 12:
                this.Group_8 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 13:
                this.Group_9 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 14:
                this.Group_10 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 15:
                this.Group_11 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 16:
                this.Group_12 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 17:
                this.Group_13 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 18:
                this.Group_14 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            case 19:
                this.Group_15 = ((System.Windows.Controls.ItemsControl)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
