/*
 * Grid built from its XAML markup, shown as the message box icon for info messages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class InfoImage : Grid
    {
        public InfoImage()
        {
            InitializeComponent();
        }
    }
}
