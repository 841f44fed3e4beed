/*
 * Code-behind for a user control whose content and look come wholly from its XAML; the constructor
 * only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Controls
{
    public partial class ClearField : UserControl
    {
        
        public ClearField()
        {
            InitializeComponent();
        }
    }
}
