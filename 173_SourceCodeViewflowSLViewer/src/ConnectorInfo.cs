/*
 * A plain value type that carries a designer item's left, top and size together with a connector's
 * position and orientation.
 */
using System.Windows;

namespace SourceCode.Viewflow.SLViewer
{
    public struct ConnectorInfo
    {
        public double DesignerItemLeft { get; set; }
        public double DesignerItemTop { get; set; }
        public Size DesignerItemSize { get; set; }
        public Point Position { get; set; }
        public ConnectorOrientation Orientation { get; set; }
    }
}
