/*
 * Shows a fixed XAML layout: the constructor only loads it, and the control holds no state or
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace SourceCode.Viewflow.SLViewer
{
    public partial class ViewNotAvailable : UserControl
    {
        #region Constructor
        public ViewNotAvailable()
        {
            InitializeComponent();

        }
        #endregion

    }
}
