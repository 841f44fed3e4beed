using System.Windows.Media.Animation;

namespace SourceCode.Viewflow.Controls
{
    public partial class Loader16
    {
        /// <summary>
        /// The spinning storyboard of the resources (a resource's x:Name gives no field in WPF).
        /// </summary>
        private Storyboard Spin
        {
            get { return (Storyboard)this.Resources["Spin"]; }
        }
    }
}
