#pragma warning disable 1591

namespace SourceCode.Workflow.Images {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    
    
    /// <summary>
    /// DefaultClientEventImage
    /// </summary>
    public partial class DefaultClientEventImage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        internal System.Windows.Controls.Canvas default_client_event_design;
        
        internal System.Windows.Controls.Canvas Layer_2;
        
        internal System.Windows.Shapes.Path Path;
        
        internal System.Windows.Shapes.Rectangle Rectangle;
        
        internal System.Windows.Shapes.Path Path_0;
        
        internal System.Windows.Shapes.Rectangle Rectangle_1;
        
        internal System.Windows.Shapes.Path Path_2;
        
        internal System.Windows.Shapes.Path Path_3;
        
        internal System.Windows.Shapes.Path Path_4;
        
        internal System.Windows.Shapes.Path Path_5;
        
        internal System.Windows.Controls.Viewbox Group;
        
        internal System.Windows.Shapes.Path Path_6;
        
        internal System.Windows.Shapes.Ellipse Ellipse;
        
        internal System.Windows.Shapes.Ellipse Ellipse_7;
        
        internal System.Windows.Shapes.Path Path_8;
        
        internal System.Windows.Shapes.Path Path_9;
        
        internal System.Windows.Shapes.Path Path_10;
        
        internal System.Windows.Shapes.Path Path_11;
        
        internal System.Windows.Shapes.Path Path_12;
        
        internal System.Windows.Shapes.Path Path_13;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// DefaultClientEventImage
        /// </summary>
        public DefaultClientEventImage() {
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
            System.Uri resourceLocater = new System.Uri("/SourceCode.Workflow.Authoring;component/images/defaultclienteventimage.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.default_client_event_design = ((System.Windows.Controls.Canvas)(target));
                return;
            case 2:
                this.Layer_2 = ((System.Windows.Controls.Canvas)(target));
                return;
            case 3:
                this.Path = ((System.Windows.Shapes.Path)(target));
                return;
            case 4:
                this.Rectangle = ((System.Windows.Shapes.Rectangle)(target));
                return;
            case 5:
                this.Path_0 = ((System.Windows.Shapes.Path)(target));
                return;
            case 6:
                this.Rectangle_1 = ((System.Windows.Shapes.Rectangle)(target));
                return;
            case 7:
                this.Path_2 = ((System.Windows.Shapes.Path)(target));
                return;
            case 8:
                this.Path_3 = ((System.Windows.Shapes.Path)(target));
                return;
            case 9:
                this.Path_4 = ((System.Windows.Shapes.Path)(target));
                return;
            case 10:
                this.Path_5 = ((System.Windows.Shapes.Path)(target));
                return;
            case 11:
                this.Group = ((System.Windows.Controls.Viewbox)(target));
                return;
            case 12:
                this.Path_6 = ((System.Windows.Shapes.Path)(target));
                return;
            case 13:
                this.Ellipse = ((System.Windows.Shapes.Ellipse)(target));
                return;
            case 14:
                this.Ellipse_7 = ((System.Windows.Shapes.Ellipse)(target));
                return;
            case 15:
                this.Path_8 = ((System.Windows.Shapes.Path)(target));
                return;
            case 16:
                this.Path_9 = ((System.Windows.Shapes.Path)(target));
                return;
            case 17:
                this.Path_10 = ((System.Windows.Shapes.Path)(target));
                return;
            case 18:
                this.Path_11 = ((System.Windows.Shapes.Path)(target));
                return;
            case 19:
                this.Path_12 = ((System.Windows.Shapes.Path)(target));
                return;
            case 20:
                this.Path_13 = ((System.Windows.Shapes.Path)(target));
                return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
