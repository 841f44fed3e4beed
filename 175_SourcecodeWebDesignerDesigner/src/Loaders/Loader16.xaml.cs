/*
 * Wraps the loader_16 animation: InitializeComponent builds the control and its markup-declared
 * fields, then Start and Stop only begin or halt that animation and keep no state of their own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Sourcecode.WebDesigner.Designer.Loaders
{
    public partial class Loader16 : UserControl
    {
        public Loader16()
        {
            InitializeComponent();
        }

        #region Methods
        public void Start()
        {
            loader_16.Begin();
        }

        public void Stop()
        {
            loader_16.Stop();
        }
        #endregion
    }
}
