using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SourceCode.Viewflow.Controls
{
    public static class Extensions
    {
        /// <summary>
        /// Fixed days:hours:minutes:seconds pattern, each part padded to two digits. For example, 1
        /// day 2 h 3 min 4 s gives "01:02:03:04". Day counts above 99 print in full, and the output
        /// does not depend on the culture despite the name.
        /// </summary>
        public static string FormatToCurrentCulture(this TimeSpan span)
        {
            return String.Format("{0:00}:{1:00}:{2:00}:{3:00}", span.Days, span.Hours, span.Minutes, span.Seconds);
        }

        /// <summary>
        /// A null format means the general pattern of the current thread culture.
        /// </summary>
        public static string FormatToCurrentCulture(this DateTime dateTime)
        {
            return dateTime.ToString(null, System.Threading.Thread.CurrentThread.CurrentCulture);
        }

        #region WPF Methods ported to Silverlight

        /// <summary>
        /// Get the top left point of this rectangle
        /// </summary>
        /// <returns></returns>
        public static Point TopLeft(this Rect @this)
        {
            return new Point(@this.Left, @this.Top);
        }

        /// <summary>
        /// Get the top right point of this rectangle
        /// </summary>
        /// <returns></returns>
        public static Point TopRight(this Rect @this)
        {
            return new Point(@this.Right, @this.Top);
        }

        /// <summary>
        /// Get the bottom left point of this rectangle
        /// </summary>
        /// <returns></returns>
        public static Point BottomLeft(this Rect @this)
        {
            return new Point(@this.Left, @this.Bottom);
        }

        /// <summary>
        /// Get the bottom right point of this rectangle
        /// </summary>
        /// <returns></returns>
        public static Point BottomRight(this Rect @this)
        {
            return new Point(@this.Right, @this.Bottom);
        }

        /// <summary>
        /// This enlarges the rectangle using a specific <see cref="Size"/>
        /// </summary>
        /// <param name="size"></param>
        public static Rect Inflate(this Rect @this, Size size)
        {
            return Inflate(@this, size.Width, size.Height);
        }

        /// <summary>
        /// This expands the rectangle by a given amount.  The direction
        /// is in accord with the sign of the input.  The same number is added
        /// and subtracted from the Width (respectively Height),
        /// so the center of the Rectangle remains the same.  If the result
        /// has a negative Width or Height, the empty rectangle is returned.
        /// An empty rectangle cannot be inflated.
        /// </summary>
        public static Rect Inflate(this Rect @this, Double width, Double height)
        {
            // Rect.Empty has no usable position or size, so it is rejected before any arithmetic.
            if (@this.IsEmpty)
            {
                throw new InvalidOperationException("Cannot inflate empty rectangle");
            }

            // The origin moves out by the amount and each dimension grows by twice it, keeping the
            // centre fixed. For example, 10x10 at (0,0) inflated by 2 becomes 14x14 at (-2,-2).
            @this.X = @this.X - width;
            @this.Y = @this.Y - height;

            // Added twice, once for each side.
            if ((@this.Width + width + width < 0) || (@this.Height + height + height < 0))
            {
                return Rect.Empty;
            }

            @this.Width = @this.Width + width;
            @this.Width = @this.Width + width;

            @this.Height = @this.Height + height;
            @this.Height = @this.Height + height;

            // We catch the case where we inflated by a negative X or Y amount
            // such that the width of height are < 0.  If so, we set the rectangle to Empty.
            if ((@this.Width < 0) || (@this.Height < 0))
            {
                @this = Rect.Empty;
            }
            
            // Rect is a struct, so @this is a copy and callers must use the returned value.
            return @this;
        }

        /// <summary>
        /// Comparisons are inclusive, so rectangles that only share an edge count as intersecting.
        /// An empty rectangle never intersects anything.
        /// </summary>
        public static bool IntersectsWith(this Rect @this, Rect rect)
        {
            if (@this.IsEmpty || rect.IsEmpty)
            {
                return false;
            }

            bool notleft = rect.Left <= @this.Right;
            bool notright = rect.Right >= @this.Left;
            bool nottop = rect.Top <= @this.Bottom;
            bool notbottom = rect.Bottom >= @this.Top;

            return (notleft && notright && nottop && notbottom);
        }
        #endregion
    }

    public class Utilities
    {
        /// <summary>
        /// Walks up the visual tree to the first ancestor with that runtime type name and calls its
        /// DelayInstanceRefresh by reflection. Nothing happens if no such ancestor or method
        /// exists.
        /// </summary>
        internal static void DelayInstanceRefresh(FrameworkElement element, bool delay)
        {
            // A direct cast, so this throws if the immediate parent is not a FrameworkElement. The
            // loop below uses "as" instead.
            FrameworkElement itemSelect = (FrameworkElement)VisualTreeHelper.GetParent(element);

            while (itemSelect != null && itemSelect.GetType().FullName != "SourceCode.Viewflow.SLViewer.ViewContainer")
            {
                itemSelect = VisualTreeHelper.GetParent(itemSelect) as FrameworkElement;
                if (itemSelect == null)
                    break;
            }

            if (itemSelect != null)
            {
                // The lookup is by name alone, so an overloaded DelayInstanceRefresh would make
                // GetMethod throw AmbiguousMatchException.
                var delayRefresh = itemSelect.GetType().GetMethod("DelayInstanceRefresh");
                if (delayRefresh != null)
                    delayRefresh.Invoke(itemSelect, new object[] { delay });
            }

        }

        #region RoutingTools
        /// <summary>
        /// Goes over the sequence of points, ensuring, that each point only moves on one axis.
        /// </summary>
        /// <param name="points">The points.</param>
        public static void CorrectLines(IList<Point> points)
        {
            // The first point stays fixed. Each later point is snapped against the already
            // corrected previous point.
            if (points == null || points.Count == 0)
            {
                return;
            }

            var a = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                var next = CorrectLine(a, points[i]);
                points[i] = next;
                a = next;
            }
        }

        private static Point CorrectLine(Point a, Point b)
        {
            // The point keeps the coordinate along the axis with the larger difference, giving one
            // horizontal or vertical segment. For example, (0,0) to (10,3) becomes (10,0).
            // Differences are truncated to int, and ties produce a horizontal segment.
            var dx = (int)Math.Abs(a.X - b.X);
            var dy = (int)Math.Abs(a.Y - b.Y);
            if (dx < dy)
            {
                return new Point(a.X, b.Y);
            }
            else
            {
                return new Point(b.X, a.Y);
            }
        }

        public static void RemoveUnessecaryPoints(IList<Point> points)
        {
            // The first and last points are never removed, and lists under three points are left
            // as they are.
            if (points == null || points.Count < 3)
            {
                return;
            }

            // The scan restarts after every removal, because indices shift, and stops after a pass
            // that removes nothing.
            bool removedPoint = true;
            while (removedPoint)
            {
                removedPoint = false;
                for (int i = 1; i < points.Count - 1; i++)
                {
                    Point a = points[i - 1];
                    Point b = points[i];
                    Point c = points[i + 1];
                    // Truncation treats offsets smaller than 1 as zero.
                    var dx = (int)(c.X - a.X);
                    var dy = (int)(c.Y - a.Y);

                    // Only collinearity is checked, not betweenness, so a point that doubles back
                    // on the same vertical or horizontal line is also removed.
                    if (dx == 0)
                    {
                        if ((int)(b.X - a.X) == 0)
                        {
                            removedPoint = true;
                            points.RemoveAt(i);
                            break;
                        }
                    }
                    else if (dy == 0) {
                        dy = (int)(b.Y - a.Y);
                        if (dy == 0)
                        {
                            removedPoint = true;
                            points.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }
        #endregion RoutingTools
    }
}
