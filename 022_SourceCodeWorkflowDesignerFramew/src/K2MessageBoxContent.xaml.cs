/*
 * Grid holding the message box layout, whose icon border, message text and details link are filled
 * in by K2MessageBox.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using SourceCode.Framework;

namespace SourceCode.Workflow.DesignerFramework
{
    public partial class K2MessageBoxContent : Grid
    {
        public K2MessageBoxContent()
        {
            InitializeComponent();
        }
    }
}
