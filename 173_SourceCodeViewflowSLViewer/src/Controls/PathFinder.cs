using System.Collections.Generic;
using System.Windows;

namespace SourceCode.Viewflow.SLViewer.Controls
{
    /// <summary>
    /// Routes a line between two connectors with horizontal and vertical segments only: out of the
    /// source along its orientation, across, and into the sink against its orientation.
    /// </summary>
    public static class PathFinder
    {
        /// <summary>How far a line runs straight out of a connector before it turns.</summary>
        private const double Margin = 20;

        /// <summary>
        /// The points of the route from source to sink. With showLastLine the route ends with a
        /// straight run into the sink as long as the margin; without, it turns straight onto it.
        /// </summary>
        public static List<Point> GetConnectionLine(ConnectorInfo source, ConnectorInfo sink, bool showLastLine)
        {
            List<Point> points = new List<Point>();
            Point start = Offset(source.Position, source.Orientation);
            Point end = showLastLine ? Offset(sink.Position, sink.Orientation) : sink.Position;

            points.Add(source.Position);
            points.Add(start);

            bool leavesHorizontally = IsHorizontal(source.Orientation);
            bool entersHorizontally = IsHorizontal(sink.Orientation);
            if (start.X != end.X && start.Y != end.Y)
            {
                if (leavesHorizontally && !entersHorizontally)
                    points.Add(new Point(end.X, start.Y));
                else if (!leavesHorizontally && entersHorizontally)
                    points.Add(new Point(start.X, end.Y));
                else if (leavesHorizontally)
                {
                    double middleX = (start.X + end.X) / 2;
                    points.Add(new Point(middleX, start.Y));
                    points.Add(new Point(middleX, end.Y));
                }
                else
                {
                    double middleY = (start.Y + end.Y) / 2;
                    points.Add(new Point(start.X, middleY));
                    points.Add(new Point(end.X, middleY));
                }
            }

            points.Add(end);
            if (showLastLine)
                points.Add(sink.Position);
            return points;
        }

        private static bool IsHorizontal(ConnectorOrientation orientation)
        {
            return orientation == ConnectorOrientation.Left || orientation == ConnectorOrientation.Right;
        }

        private static Point Offset(Point position, ConnectorOrientation orientation)
        {
            switch (orientation)
            {
                case ConnectorOrientation.Left: return new Point(position.X - Margin, position.Y);
                case ConnectorOrientation.Right: return new Point(position.X + Margin, position.Y);
                case ConnectorOrientation.Top: return new Point(position.X, position.Y - Margin);
                case ConnectorOrientation.Bottom: return new Point(position.X, position.Y + Margin);
                default: return position;
            }
        }
    }
}
