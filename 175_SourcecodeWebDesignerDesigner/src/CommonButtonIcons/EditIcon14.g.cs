#pragma warning disable 1591

namespace Sourcecode.WebDesigner.Designer.CommonButtonIcons {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using System.Windows.Shapes;
    
    
    public partial class EditIcon14 : System.Windows.Controls.UserControl {
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Shapes.Path a1;
        
        internal System.Windows.Shapes.Path aa1;
        
        internal System.Windows.Shapes.Path aaa1;
        
        internal System.Windows.Shapes.Path aaaa1;
        
        internal System.Windows.Shapes.Path aaaaa1;
        
        internal System.Windows.Shapes.Path aaaaaa1;
        
        internal System.Windows.Shapes.Path b1;
        
        internal System.Windows.Shapes.Path bb1;
        
        internal System.Windows.Shapes.Path bbb1;
        
        internal System.Windows.Shapes.Path bbbb1;
        
        internal System.Windows.Shapes.Path bbbbb1;
        
        internal System.Windows.Shapes.Path bbbbbb1;
        
        internal System.Windows.Shapes.Path c1;
        
        internal System.Windows.Shapes.Path cc1;
        
        internal System.Windows.Shapes.Path ccc1;
        
        internal System.Windows.Shapes.Path cccc1;
        
        internal System.Windows.Shapes.Path ccccc1;
        
        internal System.Windows.Shapes.Path cccccc1;
        
        internal System.Windows.Shapes.Path d1;
        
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/Sourcecode.WebDesigner.Designer;component/CommonButtonIcons/EditIcon14.xam" +
                        "l", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.a1 = ((System.Windows.Shapes.Path)(this.FindName("a1")));
            this.aa1 = ((System.Windows.Shapes.Path)(this.FindName("aa1")));
            this.aaa1 = ((System.Windows.Shapes.Path)(this.FindName("aaa1")));
            this.aaaa1 = ((System.Windows.Shapes.Path)(this.FindName("aaaa1")));
            this.aaaaa1 = ((System.Windows.Shapes.Path)(this.FindName("aaaaa1")));
            this.aaaaaa1 = ((System.Windows.Shapes.Path)(this.FindName("aaaaaa1")));
            this.b1 = ((System.Windows.Shapes.Path)(this.FindName("b1")));
            this.bb1 = ((System.Windows.Shapes.Path)(this.FindName("bb1")));
            this.bbb1 = ((System.Windows.Shapes.Path)(this.FindName("bbb1")));
            this.bbbb1 = ((System.Windows.Shapes.Path)(this.FindName("bbbb1")));
            this.bbbbb1 = ((System.Windows.Shapes.Path)(this.FindName("bbbbb1")));
            this.bbbbbb1 = ((System.Windows.Shapes.Path)(this.FindName("bbbbbb1")));
            this.c1 = ((System.Windows.Shapes.Path)(this.FindName("c1")));
            this.cc1 = ((System.Windows.Shapes.Path)(this.FindName("cc1")));
            this.ccc1 = ((System.Windows.Shapes.Path)(this.FindName("ccc1")));
            this.cccc1 = ((System.Windows.Shapes.Path)(this.FindName("cccc1")));
            this.ccccc1 = ((System.Windows.Shapes.Path)(this.FindName("ccccc1")));
            this.cccccc1 = ((System.Windows.Shapes.Path)(this.FindName("cccccc1")));
            this.d1 = ((System.Windows.Shapes.Path)(this.FindName("d1")));
        }
    }
}

#pragma warning restore 1591
