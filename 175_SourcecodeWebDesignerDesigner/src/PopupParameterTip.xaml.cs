/*
 * Shows a tip bubble whose text is set once from the constructor argument, after the XAML is
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class PopupParameterTip : UserControl
    {
        public PopupParameterTip(string text)
        {
            InitializeComponent();
            BubbleText.Text = text;
        }
    }
}
