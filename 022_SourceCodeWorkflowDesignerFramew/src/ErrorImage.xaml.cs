/*
 * Grid built from its XAML markup, placed in the message box icon border for error messages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class ErrorImage : Grid
    {
        public ErrorImage()
        {
            InitializeComponent();
        }
    }
}
