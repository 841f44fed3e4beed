/*
 * Code-behind for the Page2 control. Its only job is to build the control from its XAML markup,
 * and it has no state or event logic.
 */
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.MainApplication;
using SourceCode.WebDesigner.DesignerPlugin;
using SourceCode.WebDesigner.DesignerPlugin.General;
using System.Windows.Browser;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.FormPlugins
{
    public partial class Page2 : UserControl
    {
        public Page2()
        {
            // Creates and wires up the elements declared in the page's XAML. Child elements are
            // not available before this call.
            InitializeComponent();
        }
    }
}
