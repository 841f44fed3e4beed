/*
 * Code-behind for a loading spinner control whose constructor only loads its XAML content via
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Interaction logic for LoadingSpinner40.xaml
    /// </summary>
    public partial class LoadingSpinner40 : UserControl
    {
        public LoadingSpinner40()
        {
            InitializeComponent();
        }
    }
}
