/*
 * Serializes a process view's layout into an XML string: a Process root with the process's
 * attributes, an Acts element holding one Act per resolvable activity layout (each with Evt
 * children), then a Lines element holding one Line per resolvable line layout. Each Line carries
 * either offset and activity-box attributes or, when render points exist, a route that
 * CorrectLines and RemoveUnessecaryPoints turn into axis-aligned segments inside an Anchor child,
 * followed by a Label child. Layout objects are matched to process objects by parsing layout names
 * as GUIDs. Every attribute of an element is written before any of its child elements, because
 * XmlWriter rejects attributes once a child has started.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Deployment;
using SourceCode.Workflow.Authoring;
using XmlConvert = System.Xml.XmlConvert;

namespace SourceCode.Workflow.Design
{
    internal static class DeploymentLayoutFileCreator
    {
        /// <summary>
        /// Creates the layout file.
        /// </summary>
        /// <param name="deploymentPackage">The deployment package.</param>
        /// <param name="processView">The process view.</param>
        /// <returns></returns>
        public static string CreateLayoutFile(DeploymentPackage deploymentPackage, ProcessView processView)
        {
            // The XML is built in memory and returned as a string; nothing is written to disk
            // here.
            StringBuilder sb = new StringBuilder();

            // The writer buffers output, so the builder is read only after the using block has
            // disposed and flushed it.
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                WriteProcess(processView, writer);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes the lines.
        /// </summary>
        /// <param name="processView">The process view.</param>
        /// <param name="writer">The writer.</param>
        private static void WriteLines(ProcessView processView, XmlWriter writer)
        {
            // Layouts whose GUID does not resolve to a Line in the process are skipped, so the
            // element can be empty.
            writer.WriteStartElement("Lines");
            foreach (ProcessViewLineLayoutData lineLayout in processView.LinesLayoutData)
            {
                // The Guid constructor throws FormatException when a layout name is not a GUID
                // string, which aborts the whole layout file.
                Guid lineGuid = new Guid(lineLayout.Name);
                Line line = processView.Process.FindChild(lineGuid, true) as Line;
                if (line != null)
                {
                    WriteLine(writer, lineLayout, line);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Height added to an activity's box for each event row below it, e.g. three events on a
        /// 60-high activity give 60 + 3 * 26 = 138.
        /// </summary>
        private const int ProcessEventHeight = 26;

        /// <summary>
        /// Writes the line.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="lineLayout">The line layout.</param>
        /// <param name="line">The line.</param>
        private static void WriteLine(XmlWriter writer, ProcessViewLineLayoutData lineLayout, Line line)
        {
            Activity startActivity = line.StartActivity;
            Activity endActivity = line.FinishActivity;

            // A line with no start activity produces no Line element at all.
            if (startActivity == null) return;

            ProcessViewActivityLayoutData startActivityLayout = null;
            // Activity layouts are keyed by the braced GUID form, so the lookup must use format
            // "B".
            string key = startActivity.Guid.ToString("B");
            // If the start activity has no layout entry, the line is dropped silently instead of
            // being written without geometry.
            if (lineLayout.ParentView.ActivitiesLayoutData.Contains(key)) startActivityLayout = lineLayout.ParentView.ActivitiesLayoutData[key];
            else return;

            ProcessViewActivityLayoutData endActivityLayout = null;
            // A line without a finish activity is still written, but endActivityLayout stays null,
            // which later suppresses the offset attributes and the end-edge point.
            if (endActivity != null)
            {
                key = endActivity.Guid.ToString("B");
                if (lineLayout.ParentView.ActivitiesLayoutData.Contains(key)) endActivityLayout = lineLayout.ParentView.ActivitiesLayoutData[key];
                else return;
            }

            // write line
            writer.WriteStartElement("Line");

            WriteAttributeValue(writer, "Name", line.Name);
            WriteAttributeValue(writer, "Color", lineLayout.Color);
            WriteAttributeValue(writer, "Start", (line.StartActivity == null) ? "" : line.StartActivity.Name);
            WriteAttributeValue(writer, "End", (line.FinishActivity == null) ? "" : line.FinishActivity.Name);
            
            // Offset attributes are written only when there are no render points; when render
            // points exist, the geometry goes into the Anchor's Coords instead.
            if (lineLayout.LineRenderPoints.Count == 0)
            {
                if ((startActivityLayout != null) && (endActivityLayout != null))
                {

                    Point startOffset;
                    // The anchor offset depends on whether the activity is drawn minimized,
                    // because the box, and therefore the anchor point, differs between the two
                    // states.
                    if (startActivityLayout.IsMinimized == true)
                    {
                        startOffset = lineLayout.StartOffsetMinimized;
                    } else {
                        startOffset = lineLayout.StartOffsetMaximized;
                    }
                    WriteAttributeValue(writer, "LineStart", ConvertPoint(startOffset));
                    WriteAttributeValue(writer, "ActivityStartLoc", ConvertPoint(startActivityLayout.Location));
                
                    Size activityStartSize = startActivityLayout.UserSize;
                    // Size is widened vertically by the event strip, e.g. 100x60 with 2 events
                    // becomes 100x112, so the reader sees the full box including its events.
                    activityStartSize = new Size(activityStartSize.Width, activityStartSize.Height + startActivityLayout.EventsLayoutData.Count * ProcessEventHeight);
                    WriteAttributeValue(writer, "ActivityStartSize", ConvertSize(activityStartSize));
                    
                    Point endOffset;
                    if (endActivityLayout.IsMinimized == true)
                    {
                        endOffset = lineLayout.EndOffsetMinimized;
                    }
                    else
                    {
                        endOffset = lineLayout.EndOffsetMaximized;
                    }
                    WriteAttributeValue(writer, "LineEnd", ConvertPoint(endOffset));
                    WriteAttributeValue(writer, "ActivityEndLoc", ConvertPoint(endActivityLayout.Location));

                    Size activityEndSize = endActivityLayout.UserSize;
                    activityEndSize = new Size(activityEndSize.Width, activityEndSize.Height + endActivityLayout.EventsLayoutData.Count * ProcessEventHeight);
                    WriteAttributeValue(writer, "ActivityEndSize", ConvertSize(activityEndSize));
                }
            }
            
            // Anchor and Label are child elements, so they must come after every attribute of Line
            // has been written.
            WriteLineState(writer, startActivityLayout, endActivityLayout, line, lineLayout);
            WriteLineLabel(writer, lineLayout);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the state of the line.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="lineLayout">The line layout.</param>
        private static void WriteLineState(XmlWriter writer, ProcessViewActivityLayoutData startActivityLayout, ProcessViewActivityLayoutData endActivityLayout, Line line, ProcessViewLineLayoutData lineLayout)
        {
            writer.WriteStartElement("Anchor");
            // The anchor directions are always taken from the maximized state, whatever
            // IsMinimized says.
            ProcessViewLineDirections startPosition = lineLayout.StartDirectionMaximized;
            WriteAttributeValue(writer, "Start", startPosition);
            ProcessViewLineDirections endPosition = lineLayout.EndDirectionMaximized;
            WriteAttributeValue(writer, "End", endPosition);

            IncludeEvents(new Rectangle(startActivityLayout.Location, startActivityLayout.UserSize), startActivityLayout);
            if (endActivityLayout != null)
            {
                IncludeEvents(new Rectangle(endActivityLayout.Location, endActivityLayout.UserSize), endActivityLayout);
            }
            // The render points are copied into a new list so that correcting and trimming them
            // does not alter the layout object's own collection.
            List<Point> points = new List<Point>();
            foreach (Point point in lineLayout.LineRenderPoints)
            {
                points.Add(point);
            }

            // CorrectLines snaps each point onto the previous point's horizontal or vertical axis
            // before the end point is appended.
            CorrectLines(points);
            
            if (points.Count > 0)
            {
                // The final point keeps lastPoint's other coordinate, so the appended segment
                // stays axis-aligned while reaching the end activity's edge.
                Point lastPoint = points[points.Count - 1];
                if (endActivityLayout != null)
                {
                    switch (endPosition)
                    {
                        case ProcessViewLineDirections.Up:
                            // Up means the line enters the end activity at its top edge; Down uses
                            // Location.Y + UserSize.Height, the bottom of the user size without
                            // the event strip.
                            points.Add(new Point(lastPoint.X, endActivityLayout.Location.Y));
                            break;
                        case ProcessViewLineDirections.Down:
                            points.Add(new Point(lastPoint.X, endActivityLayout.Location.Y + endActivityLayout.UserSize.Height));
                            break;
                        case ProcessViewLineDirections.Left:
                            points.Add(new Point(endActivityLayout.Location.X, lastPoint.Y));
                            break;
                        case ProcessViewLineDirections.Right:
                            points.Add(new Point(endActivityLayout.Location.X + endActivityLayout.UserSize.Width, lastPoint.Y));
                            break;
                    }
                }
                // Trimming runs after the end point is added so a collinear run such as
                // (50,0),(50,30),(50,100) collapses to (50,0),(50,100).
                RemoveUnessecaryPoints(points);
                // An empty render-point list yields an Anchor with only Start and End and no
                // Coords attribute.
                WriteAttributeValue(writer, "Coords", points);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Includes the events into the passed in rectangle
        /// </summary>
        /// <param name="startRect">The start rect.</param>
        /// <param name="startActivityLayout">The start activity layout.</param>
        /// <returns></returns>
        private static Rectangle IncludeEvents(Rectangle startRect, ProcessViewActivityLayoutData startActivityLayout)
        {
            // Rectangle is a value type, so only the returned copy carries the extra event-strip
            // height; the caller's rectangle is unchanged.
            startRect.Height += startActivityLayout.EventsLayoutData.Count * ProcessEventHeight;
            return startRect;
        }

        /// <summary>
        /// Writes the label of the line.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="lineLayout">The line layout.</param>
        private static void WriteLineLabel(XmlWriter writer, ProcessViewLineLayoutData lineLayout)
        {
            // Label is written as a separate child element with its text, location, rotation and
            // drag state as attributes.
            writer.WriteStartElement("Label");
            WriteAttributeValue(writer, "Label", lineLayout.Label);
            WriteAttributeValue(writer, "Loc", lineLayout.LabelLocation);
            WriteAttributeValue(writer, "Rot", lineLayout.LineRotateAngle);
            WriteAttributeValue(writer, "Pos", lineLayout.LabelDragged);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the pinned coordinates of the line.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="lineLayout">The line layout.</param>
        private static void WriteLineCoordinates(XmlWriter writer, ProcessViewLineLayoutData lineLayout)
        {
            // Must be called while a start tag is still open, because it adds an attribute to the
            // current element.
            writer.WriteStartAttribute("Coordinates");
            bool first = true;
            foreach (Point point in lineLayout.LinePinnedPoints)
            {
                // Successive WriteValue calls append to the same attribute value, giving "x,y+x,y"
                // with "+" between pairs.
                if (first == false) writer.WriteValue("+");
                writer.WriteValue(string.Format("{0},{1}", point.X, point.Y));
                first = false;
            }
            writer.WriteEndAttribute();
        }

        /// <summary>
        /// Constrains the point within the rectangle. (in this token case forces the point to touch the rectangle)
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="rectangle">The rectangle.</param>
        /// <returns></returns>
        private static Point ConstrainPoint(Point position, ProcessViewLineDirections direction, Rectangle rectangle)
        {
            // The first switch moves the point onto the edge named by the direction, e.g. Right
            // sets X to rectangle.Right (X + Width).
            switch (direction)
            {
                case ProcessViewLineDirections.Left:
                    position.X = rectangle.Left;
                    break;
                case ProcessViewLineDirections.Right:
                    position.X = rectangle.Right;
                    break;
                case ProcessViewLineDirections.Up:
                    position.Y = rectangle.Top;
                    break;
                case ProcessViewLineDirections.Down:
                    position.Y = rectangle.Bottom;
                    break;
            }

            // The second switch clamps the other coordinate to that edge's span, e.g. rect
            // (10,20,100,50), Right, point (0,90) becomes (110,70).
            switch (direction)
            {
                case ProcessViewLineDirections.Left:
                case ProcessViewLineDirections.Right:
                    if (position.Y < rectangle.Top)
                    {
                        position.Y = rectangle.Top;
                    }
                    if (position.Y > rectangle.Bottom)
                    {
                        position.Y = rectangle.Bottom;
                    }
                    break;
                case ProcessViewLineDirections.Up:
                case ProcessViewLineDirections.Down:
                    if (position.X < rectangle.Left)
                    {
                        position.X = rectangle.Left;
                    }
                    if (position.X > rectangle.Right)
                    {
                        position.X = rectangle.Right;
                    }
                    break;
            }
            return position;
        }

        /// <summary>
        /// Converts a position relative to an activity into absolute coordinates; Left anchors are
        /// measured from the vertical middle of the left edge and Up anchors from the horizontal
        /// middle of the top edge.
        /// </summary>
        private static Point OffsetPointTopLeft(Point position, ProcessViewActivityLayoutData layout, ProcessViewLineDirections dir)
        {
            int x = layout.Location.X;
            int y = layout.Location.Y;

            // Example: location (100,200), size 80x40, Left, point (5,5) becomes (105,225).
            if (dir == ProcessViewLineDirections.Left) y += layout.UserSize.Height / 2;
            if (dir == ProcessViewLineDirections.Up) x += layout.UserSize.Width / 2;

            position.Offset(x, y);

            return position;
        }

        /// <summary>
        /// Converts a position relative to the top-center of the activity, e.g. location (100,200),
        /// width 80, point (5,5) becomes (145,205).
        /// </summary>
        private static Point OffsetPoint(Point position, ProcessViewActivityLayoutData layout)
        {
            position.Offset(layout.Location.X + (layout.UserSize.Width / 2), layout.Location.Y);
            return position;
        }

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <param name="startActivity">The start activity.</param>
        /// <param name="endActivity">The end activity.</param>
        /// <param name="startPosition">The start position.</param>
        /// <param name="endPosition">The end position.</param>
        /// <param name="interimCoords">The interim coords.</param>
        /// <returns></returns>
        private static Point[] GetPoints(Point startActivity, Point endActivity, Point startPosition, Point endPosition, Point[] interimCoords)
        {
            // A null interim array is treated as a route with only the start and end points.
            if (interimCoords == null)
            {
                interimCoords = new Point[0];
            }

            // The list is pre-sized with default points so the start, end and interim slots can be
            // assigned by index.
            List<Point> points = new List<Point>(new Point[interimCoords.Length + 2]);

            //fix up offsets
            startPosition.Offset(startActivity);
            // Point is a struct, so these Offset calls change only the local copies, not the
            // caller's values.
            endPosition.Offset(endActivity);

            //fix up first and last point
            points[0] = startPosition;
            points[points.Count - 1] = endPosition;

            for (int i = 0; i < interimCoords.Length; i++)
            {
                Point interimPoint = interimCoords[i];
                // Every interim point is offset by the start activity's location, so interim
                // coordinates are relative to the start activity.
                interimPoint.Offset(startActivity);

                points[i + 1] = interimPoint;
            }

            // Correction runs before trimming, because points only become collinear once they have
            // been snapped to shared axes.
            CorrectLines(points);
            RemoveUnessecaryPoints(points);

            return points.ToArray();
        }

        /// <summary>
        /// Handle the case when two vertices are atop of each other
        /// drop them in such a case as one unnessecary point
        /// </summary>
        /// <param name="points">The points.</param>
        public static void RemoveUnessecaryPoints(IList<Point> points)
        {
            // Fewer than three points cannot contain a middle point to drop.
            if (points == null || points.Count < 3)
            {
                return;
            }
            bool foundFoldingPoint = true;
            // After each removal the scan restarts from the front, since dropping a point can make
            // a new collinear triple earlier in the list.
            while (foundFoldingPoint)
            {
                foundFoldingPoint = false;
                for (int i = 1; i < points.Count - 1; i++)
                {
                    Point pointA = points[i - 1];
                    Point pointB = points[i];
                    Point pointC = points[i + 1];

                    // rx and ry test whether the outer points A and C share a vertical (rx == 0)
                    // or horizontal (ry == 0) line.
                    int rx = pointC.X - pointA.X;
                    int ry = pointC.Y - pointA.Y;

                    if (rx == 0)
                    {
                        // On a vertical A–C, B is dropped only if it has the same X, even when it
                        // lies beyond C, e.g. (0,0),(0,10),(0,5) loses (0,10).
                        if (pointB.X - pointA.X != 0)
                        {
                            continue;
                        }
                    }
                    else if (ry == 0)
                    {
                        // ry is reused here to hold B's vertical distance from A; B is dropped
                        // only when it sits on A's row.
                        ry = pointB.Y - pointA.Y;
                        if (ry != 0)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // A and C that share neither axis form a real corner, so B is kept.
                        continue;
                    }
                    foundFoldingPoint = true;
                    points.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Correct corners 
        /// A valid point, has either the X or the Y axis exactly the same as the previous
        /// this method recalculates coordinates until it comes up with a valid set of points
        /// </summary>
        /// <param name="points">The points.</param>
        public static void CorrectLines(IList<Point> points)
        {
            // Each point after the first is replaced in place, and the corrected value becomes the
            // reference for the next point.
            if (points == null || points.Count == 0)
            {
                return;
            }

            Point pointA = points[0];
            for (int i = 1; i < points.Count; i++)
            {
                Point pointB = CorrectLine(pointA, points[i]);
                points[i] = pointB;
                pointA = pointB;
            }
        }

        /// <summary>
        /// Keeps the larger movement and drops the smaller, so the result shares one axis with a.
        /// </summary>
        private static Point CorrectLine(Point a, Point b)
        {
            int adx = Math.Abs(a.X - b.X);
            int ady = Math.Abs(a.Y - b.Y);

            // Example: a=(0,0), b=(3,10) gives (0,10), a vertical segment; b=(10,3) gives (10,0);
            // ties such as (5,5) go horizontal, giving (5,0).
            if (adx < ady) return new Point(a.X, b.Y);

            return new Point(b.X, a.Y);
        }

        /// <summary>
        /// Writes the activities.
        /// </summary>
        /// <param name="processView">The process view.</param>
        /// <param name="writer">The writer.</param>
        private static void WriteActivities(ProcessView processView, XmlWriter writer)
        {
            writer.WriteStartElement("Acts");
            foreach (ProcessViewActivityLayoutData activityLayout in processView.ActivitiesLayoutData)
            {
                // Activity layouts are matched to activities by GUID; a layout that does not
                // resolve to an Activity is left out.
                Guid activityGuid = new Guid(activityLayout.Name);
                Activity activity = processView.Process.FindChild(activityGuid, true) as Activity;
                if (activity != null)
                {
                    WriteActivity(writer, activityLayout, activity);
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the activity.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="activityLayout">The activity layout.</param>
        /// <param name="activity">The activity.</param>
        private static void WriteActivity(XmlWriter writer, ProcessViewActivityLayoutData activityLayout, Activity activity)
        {
            writer.WriteStartElement("Act");
            WriteAttributeValue(writer, "Name", activity.Name);
            WriteAttributeValue(writer, "DisplayName", activity.DisplayName);
            WriteAttributeValue(writer, "Desc", activity.Description);
            // Writes two attributes, Loc as "x,y" and Size as "w,h", from the user size without
            // the event strip.
            WriteAttributeValue(writer, "Loc", "Size", activityLayout.Location, activityLayout.UserSize);
            // The Max attribute carries the event strip's open state.
            WriteAttributeValue(writer, "Max", activityLayout.IsEventStripOpen);
            // Color is written as "A,R,G,B", e.g. opaque red becomes "255,255,0,0".
            WriteAttributeValue(writer, "Color", activityLayout.MainColor);
            WriteAttributeValue(writer, "StrOpn", activityLayout.IsActivityStripOpen);

            // ExpDur is written only for positive durations, so zero and negative values leave the
            // attribute out.
            if (activity.ExpectedDuration > 0)
            {
                WriteAttributeValue(writer, "ExpDur", activity.ExpectedDuration);
            }

            // Event elements are children of Act, so they must follow all of the activity's
            // attributes.
            WriteEvents(writer, activityLayout, activity);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the events.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="activityLayout">The activity layout.</param>
        /// <param name="activity">The activity.</param>
        private static void WriteEvents(XmlWriter writer, ProcessViewActivityLayoutData activityLayout, Activity activity)
        {
            foreach (Event eventItem in activity.Events)
            {
                // Events without an EventItem are not written.
                if (eventItem.EventItem != null)
                {
                    WriteEvent(writer, activityLayout.EventsLayoutData.GetItemByName(eventItem.Guid.ToString()), eventItem);
                }
            }
        }

        /// <summary>
        /// Writes the event.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="eventLayout">The event layout.</param>
        /// <param name="eventItem">The event.</param>
        private static void WriteEvent(XmlWriter writer, ProcessViewEventLayoutData eventLayout, Event eventItem)
        {
            writer.WriteStartElement("Evt");
            WriteAttributeValue(writer, "Name", eventItem.Name);
            WriteAttributeValue(writer, "Desc", eventItem.Description);
            // Client maps to ClientEvent and IPC to IPCEvent; every other event type is written as
            // ServerEvent.
            if (eventItem.Type == EventTypes.Client)
            {
                WriteAttributeValue(writer, "Type", "ClientEvent");
            }
            else if (eventItem.Type == EventTypes.IPC)
            {
                WriteAttributeValue(writer, "Type", "IPCEvent");
            }
            else
            {
                WriteAttributeValue(writer, "Type", "ServerEvent");
            }

            if (eventItem.ExpectedDuration > 0)
            {
                WriteAttributeValue(writer, "ExpDur", eventItem.ExpectedDuration.ToString());
            }

            // The runtime class name is recorded so that the concrete event type can be told apart
            // from its broad category.
            WriteAttributeValue(writer, "EventType", eventItem.GetType().FullName);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the process.
        /// </summary>
        /// <param name="processView">The process view.</param>
        /// <param name="writer">The writer.</param>
        private static void WriteProcess(ProcessView processView, XmlWriter writer)
        {
            writer.WriteStartElement("Process");
            // Version is fixed at "1" for this layout format.
            writer.WriteAttributeString("Version", "1");

            // The process must have a start activity; a null StartActivity throws
            // NullReferenceException here.
            WriteAttributeValue(writer, "Start", processView.Process.StartActivity.Name);
            WriteAttributeValue(writer, "Name", processView.Process.Name);
            WriteAttributeValue(writer, "Folder", processView.Process.ServerFolderPath);
            WriteAttributeValue(writer, "Desc", processView.Process.Description);

            if (processView.Process.ExpectedDuration > 0)
            {
                WriteAttributeValue(writer, "ExpDur", processView.Process.ExpectedDuration.ToString());
            }

            // Activities are written before lines, so a reader sees every named activity before
            // any Line refers to it by Start or End.
            WriteActivities(processView, writer);
            WriteLines(processView, writer);

            writer.WriteEndElement();
        }

        #region General Helpers
        /// <summary>
        /// Joins points as "x,y" pairs separated by "+", e.g. (0,0),(0,50),(80,50) becomes
        /// "0,0+0,50+80,50"; an empty sequence gives an empty attribute.
        /// </summary>
        private static void WriteAttributeValue(XmlWriter writer, string attributeName, IEnumerable<Point> points)
        {
            writer.WriteStartAttribute(attributeName);
            bool first = true;
            foreach (Point point in points)
            {
                if (first == false) writer.WriteValue("+");
                writer.WriteValue(string.Format("{0},{1}", point.X, point.Y));
                first = false;
            }
            writer.WriteEndAttribute();
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, string value)
        {
            writer.WriteAttributeString(attributeName, value);
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, int value)
        {
            // XmlConvert gives culture-invariant text, so integers and booleans ("true"/"false")
            // read back the same on any locale.
            writer.WriteAttributeString(attributeName, XmlConvert.ToString(value));
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, bool value)
        {
            writer.WriteAttributeString(attributeName, XmlConvert.ToString(value));
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, Point point)
        {
            writer.WriteAttributeString(attributeName, string.Format("{0},{1}", point.X, point.Y));
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, Color color)
        {
            writer.WriteAttributeString(attributeName, string.Format("{0},{1},{2},{3}", color.A, color.R, color.G, color.B));
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, string sizeName, Point point, Size size)
        {
            writer.WriteAttributeString(attributeName, string.Format("{0},{1}", point.X, point.Y));
            writer.WriteAttributeString(sizeName, string.Format("{0},{1}", size.Width, size.Height));
        }

        /// <summary>
        /// Splits a rectangle into the same Loc/Size attribute pair that the Point-and-Size
        /// overload writes.
        /// </summary>
        private static void WriteAttributeValue(XmlWriter writer, string attributeName, string sizeName, Rectangle rect)
        {
            WriteAttributeValue(writer, attributeName, sizeName, rect.Location, rect.Size);
        }

        private static void WriteAttributeValue(XmlWriter writer, string attributeName, ProcessViewLineDirections direction)
        {
            // The direction enum is written by member name, e.g. "Up" or "Left".
            writer.WriteAttributeString(attributeName, direction.ToString());
        }

        /// <summary>
        /// Returns the same "x,y" text the Point attribute overload writes, for callers that pass a
        /// string.
        /// </summary>
        private static string ConvertPoint(Point point)
        {
            return string.Format("{0},{1}", point.X, point.Y);
        }

        private static string ConvertSize(Size size)
        {
            return string.Format("{0},{1}", size.Width, size.Height);
        }
        #endregion
    }
}
