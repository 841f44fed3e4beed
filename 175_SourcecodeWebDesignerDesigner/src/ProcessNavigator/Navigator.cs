using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Sourcecode.WebDesigner.Designer.ProcessNavigator
{
    /// <summary>
    /// The process navigator beside the process guides: a small picture of the whole designer
    /// canvas, redrawn when the process changes or the selection moves.
    /// </summary>
    public class Navigator : UserControl, IDisposable
    {
        private MainApplication _application;
        private readonly Rectangle _preview;

        public Navigator(MainApplication application)
        {
            _application = application;
            _preview = new Rectangle { Width = 180, Height = 120, Stroke = Brushes.Gray, StrokeThickness = 1 };
            Content = new Border { Padding = new Thickness(4), Child = _preview };
            MouseLeftButtonDown += (sender, e) => _preview.Visibility = Visibility.Visible;
            Update();
        }

        /// <summary>
        /// A click elsewhere in the designer folds the picture away; a click on the navigator
        /// opens it again.
        /// </summary>
        internal void OnLostFocus()
        {
            _preview.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Paints the designer's canvas, scaled to fit, into the navigator.
        /// </summary>
        public void Update()
        {
            DesignerControl designer = _application != null ? _application.Designer : null;
            _preview.Fill = designer != null && designer.RenderRoot != null
                ? new VisualBrush(designer.RenderRoot) { Stretch = Stretch.Uniform }
                : null;
        }

        public void UpdateSelection()
        {
            Update();
        }

        public void Dispose()
        {
            _preview.Fill = null;
            _application = null;
        }
    }
}
