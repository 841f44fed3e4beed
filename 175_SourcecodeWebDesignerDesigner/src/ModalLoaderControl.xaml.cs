/*
 * A user control that starts its loader animation on construction and lets code in the same
 * assembly collapse it later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer.Loaders;

namespace Sourcecode.WebDesigner.Designer
{
    public partial class ModalLoaderControl : UserControl, IDisposable
    {
        public ModalLoaderControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates LoaderAnimation from the XAML.
            this.LoaderAnimation.StartAnimation();
        }

        public void Dispose()
        {

        }

        internal void HideLoader()
        {
            // Collapses only the animation element; the control itself stays in the layout.
            this.LoaderAnimation.Visibility = Visibility.Collapsed;
        }
    }
}
