/*
 * Rebuilds the right-angled polyline of one connection line while its loose end moves, and places
 * the line's start connector and its arrowhead on the canvas. The start side of the start activity
 * is chosen first and gets a short outward stub. Then the loose end is snapped into line with the
 * start and hit-tested against the other activity designers, which are faded in or out, to pick a
 * stop activity and its entry side. Finally the route between the two stubs is either rebuilt from
 * the previous pinned route or built from a fixed table of bends. The ref parameters for the start
 * point, the directions and the stop activity carry state between calls, so the caller must keep
 * them and pass them back in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using SourceCode.Workflow.Authoring;
namespace SourceCode.Workflow.VisualDesigners
{
    public partial class ProcessDesigner : BaseDesigner, IDisposable
    {
        /// <summary>
        /// Writes the new route into resultingPoints, whose previous contents are read as the old
        /// route, and moves connector and arrowhead. actualEndPoint comes in as the pointer
        /// position and goes out as the docked or snapped end. relativeStartPoint, startDirection,
        /// stopDirection and stopActivity are read and updated so the next call can reuse them.
        /// isDraggingLineStart keeps the end fixed on lineDesigner.ToActivity. linesAreFixed turns
        /// off choosing a new target or stop side. pinnedPoints is set only when isLinePinned is
        /// true.
        /// </summary>
        internal static void CalculateLineCoordinates(ProcessLineDesigner lineDesigner, PointCollection resultingPoints, ref Point relativeStartPoint, ref Point actualEndPoint, ProcessDesigner designer, ProcessActivityDesigner startActivity, ref ProcessActivityDesigner stopActivity, ref LineStartDirections startDirection, ref LineStartDirections stopDirection, bool linesAreFixed, bool isDraggingLineStart, Canvas connector, Canvas arrowHead, bool isInLineState, ref bool isLinePinned, out List<Point> pinnedPoints)
        {
            // The out parameter stays null unless the pinned branch near the end assigns it.
            pinnedPoints = null;
            // This is the tolerance in pixels around an activity's bounds within which a pointer
            // still counts as over that activity.
            double transparentActivityDockMargin = 20.0;
            // This is the length of the stub that leaves or enters an activity at right angles
            // before any bend is added.
            double dockMargin = 10.0;
            Point modifiedActualEndPoint = new Point();
            Point modifiedActualStartPoint = new Point();
            Point stopMarginPoint = new Point();
            Point fixedActualStartPoint = new Point();
            // MainAreaXOffset and MainAreaYOffset serve as the left and top edges of the side
            // bands in every hit test below.
            ProcessActivityDesignerLayoutData layoutData = lineDesigner.ParentDesigner.ActivityLayoutData;
            bool stopEqualsStart = false;
            // The bounds are cut to whole pixels. stopEqualsStart is true when the end point,
            // moved 5 px up and left, lies strictly inside the start activity. Example: an
            // activity at (100,50) sized 120x60 and an end at (110,60) test (105,55), which is
            // inside.
            int startX = (int)Canvas.GetLeft(startActivity);
            int startY = (int)Canvas.GetTop(startActivity);
            int endX = startX + (int)startActivity.Width;
            int endY = startY + (int)startActivity.Height;
            if (actualEndPoint.X - 5.0 > startX && actualEndPoint.X - 5.0 < endX && actualEndPoint.Y - 5.0 > startY && actualEndPoint.Y - 5.0 < endY)
            {
                stopEqualsStart = true;
            }
            // The old route is copied before Clear, because pinned mode and its alignment loop
            // read the previous points by index.
            PointCollection originalResultingPoints = resultingPoints.Clone();
            resultingPoints.Clear();
            bool isNearStartActivity = false;
            // Near means inside the activity box grown by 20 px on each side, but outside its four
            // corner squares, which are cut 10 px in from the main-area offsets and from the far
            // edges. Fixed lines never count as near.
            if (startActivity != null && !linesAreFixed)
            {
                if ((actualEndPoint.X >= Canvas.GetLeft(startActivity) - transparentActivityDockMargin && actualEndPoint.X <= Canvas.GetLeft(startActivity) + startActivity.Width + transparentActivityDockMargin) && (actualEndPoint.Y >= Canvas.GetTop(startActivity) - transparentActivityDockMargin && actualEndPoint.Y <= Canvas.GetTop(startActivity) + startActivity.Height + transparentActivityDockMargin))
                {
                    if (!((actualEndPoint.X < Canvas.GetLeft(startActivity) + layoutData.MainAreaXOffset + 10.0) && (actualEndPoint.Y < Canvas.GetTop(startActivity) + layoutData.MainAreaYOffset + 10.0)))
                    {
                        if (!((actualEndPoint.X < Canvas.GetLeft(startActivity) + layoutData.MainAreaXOffset + 10.0) && (actualEndPoint.Y > Canvas.GetTop(startActivity) + startActivity.Height - 10.0)))
                        {
                            if (!((actualEndPoint.X > Canvas.GetLeft(startActivity) + startActivity.Width - 10.0) && (actualEndPoint.Y < Canvas.GetTop(startActivity) + layoutData.MainAreaYOffset + 10.0)))
                            {
                                if (!((actualEndPoint.X > Canvas.GetLeft(startActivity) + startActivity.Width - 10.0) && (actualEndPoint.Y > Canvas.GetTop(startActivity) + startActivity.Height - 10.0)))
                                {
                                    isNearStartActivity = true;
                                }
                            }
                        }
                    }
                }
            }
            // While the pointer hovers the start activity, or the user drags the line start, the
            // start side is chosen again from where the pointer is.
            if (isNearStartActivity || isDraggingLineStart)
            {
                // This converts the pointer to coordinates relative to the start activity, which
                // is the form GetFixedDockPoint takes.
                modifiedActualStartPoint = new Point(actualEndPoint.X - Canvas.GetLeft(startActivity), actualEndPoint.Y - Canvas.GetTop(startActivity));
                // The sides are tested in this order: a left band, then a right band, then a 30 px
                // band at the bottom, and anything else docks at the top.
                if (!stopEqualsStart)
                {
                    if (actualEndPoint.X < Canvas.GetLeft(startActivity) + layoutData.MainAreaXOffset + 10.0)
                    {
                        startDirection = LineStartDirections.Left;
                        // Here the start point is pulled 8 px back into the activity before the
                        // stub is measured, so the stub end sits 2 px outside the dock. Example: a
                        // Left dock at X 100 gives a start at X 108 and a stub end at X 98.
                        relativeStartPoint = GetFixedDockPoint(modifiedActualStartPoint, ref fixedActualStartPoint, startDirection, startActivity, layoutData);
                        fixedActualStartPoint.X += 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X - dockMargin, fixedActualStartPoint.Y);
                    }
                    else if (actualEndPoint.X > Canvas.GetLeft(startActivity) + startActivity.Width - 10.0)
                    {
                        startDirection = LineStartDirections.Right;
                        relativeStartPoint = GetFixedDockPoint(modifiedActualStartPoint, ref fixedActualStartPoint, startDirection, startActivity, layoutData);
                        fixedActualStartPoint.X -= 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X + dockMargin, fixedActualStartPoint.Y);
                    }
                    else if (actualEndPoint.Y > Canvas.GetTop(startActivity) + startActivity.Height - 30.0)
                    {
                        startDirection = LineStartDirections.Down;
                        relativeStartPoint = GetFixedDockPoint(modifiedActualStartPoint, ref fixedActualStartPoint, startDirection, startActivity, layoutData);
                        fixedActualStartPoint.Y -= 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X, fixedActualStartPoint.Y + dockMargin);
                    }
                    else
                    {
                        startDirection = LineStartDirections.Up;
                        relativeStartPoint = GetFixedDockPoint(modifiedActualStartPoint, ref fixedActualStartPoint, startDirection, startActivity, layoutData);
                        fixedActualStartPoint.Y += 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X, fixedActualStartPoint.Y - dockMargin);
                    }
                }
                else
                {
                    // When the pointer is back inside the start activity, the stored side and
                    // relative point are kept. The canvas point is rebuilt from the activity's
                    // current position, so the start does not jump.
                    fixedActualStartPoint = new Point(Canvas.GetLeft(startActivity) + relativeStartPoint.X, Canvas.GetTop(startActivity) + relativeStartPoint.Y);
                    if (startDirection == LineStartDirections.Left)
                    {
                        fixedActualStartPoint.X += 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X - dockMargin, fixedActualStartPoint.Y);
                    }
                    else if (startDirection == LineStartDirections.Right)
                    {
                        fixedActualStartPoint.X -= 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X + dockMargin, fixedActualStartPoint.Y);
                    }
                    else if (startDirection == LineStartDirections.Down)
                    {
                        fixedActualStartPoint.Y -= 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X, fixedActualStartPoint.Y + dockMargin);
                    }
                    else
                    {
                        fixedActualStartPoint.Y += 8.0;
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X, fixedActualStartPoint.Y - dockMargin);
                    }
                }
            }
            else
            {
                // In the usual case the stored relative start point is snapped again on its
                // current side. The stub is measured before the 8 px pull, so a Left dock at X 100
                // gives a stub end at X 90 and a start at X 108.
                relativeStartPoint = GetFixedDockPoint(relativeStartPoint, ref fixedActualStartPoint, startDirection, startActivity, layoutData);
                switch (startDirection)
                {
                    case LineStartDirections.Left:
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X - dockMargin, fixedActualStartPoint.Y);
                        fixedActualStartPoint.X += 8.0;
                        break;
                    case LineStartDirections.Right:
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X + dockMargin, fixedActualStartPoint.Y);
                        fixedActualStartPoint.X -= 8.0;
                        break;
                    case LineStartDirections.Up:
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X, fixedActualStartPoint.Y - dockMargin);
                        fixedActualStartPoint.Y += 8.0;
                        break;
                    case LineStartDirections.Down:
                        modifiedActualEndPoint = new Point(fixedActualStartPoint.X, fixedActualStartPoint.Y + dockMargin);
                        fixedActualStartPoint.Y -= 8.0;
                        break;
                }
            }
            // The start and its stub are always indexes 0 and 1. The end stub and the end are
            // added after them, and the routing below inserts its bends at index 2, between the
            // two stubs.
            resultingPoints.Add(fixedActualStartPoint);
            resultingPoints.Add(modifiedActualEndPoint);
            // The connector's top-left corner is set 4 px up and 4 px left of the start point.
            Canvas.SetLeft(connector, fixedActualStartPoint.X - 4.0);
            Canvas.SetTop(connector, fixedActualStartPoint.Y - 4.0);
            // These offsets record how far the end was pulled for alignment, so the same shift can
            // be undone after docking.
            double fixXOffset = 0.0;
            double fixYOffset = 0.0;
            bool didFixEndPoint = false;
            switch (startDirection)
            {
                case LineStartDirections.Down:
                case LineStartDirections.Up:
                    // If the start leaves vertically and the end is within 20 px horizontally, the
                    // end's X is snapped to the start's. Example: start X 200 and end X 212 give a
                    // difference of 12, so fixXOffset is -12 and the end X becomes 200.
                    if (Math.Abs(fixedActualStartPoint.X - actualEndPoint.X) <= 20.0)
                    {
                        fixXOffset = fixedActualStartPoint.X - actualEndPoint.X;
                        actualEndPoint = new Point(fixedActualStartPoint.X, actualEndPoint.Y);
                    }
                    break;
                case LineStartDirections.Left:
                case LineStartDirections.Right:
                    if (Math.Abs(fixedActualStartPoint.Y - actualEndPoint.Y) <= 20.0)
                    {
                        fixYOffset = fixedActualStartPoint.Y - actualEndPoint.Y;
                        actualEndPoint = new Point(actualEndPoint.X, fixedActualStartPoint.Y);
                    }
                    break;
            }
            if (!isDraggingLineStart)
            {
                // Fixed lines skip the hit test and keep whatever stopActivity the caller passed
                // in.
                if (linesAreFixed)
                {
                    didFixEndPoint = true;
                }
                else
                {
                    // The first activity that passes every test wins. Designers holding a
                    // StartActivity are never targets. The start activity itself is a target only
                    // while stopEqualsStart holds.
                    foreach (ProcessActivityDesigner pad in designer.ActivityDesigners)
                    {
                        if (!(pad.Activity is StartActivity))
                        {
                            if (pad != startActivity || (pad == startActivity && stopEqualsStart == true))
                            {
                                if (actualEndPoint.X >= Canvas.GetLeft(pad) - transparentActivityDockMargin && actualEndPoint.X <= Canvas.GetLeft(pad) + pad.Width + transparentActivityDockMargin && (actualEndPoint.Y >= Canvas.GetTop(pad) - transparentActivityDockMargin && actualEndPoint.Y <= Canvas.GetTop(pad) + pad.Height + transparentActivityDockMargin))
                                {
                                    // The corner squares here are 5 px deep, not the 10 px used
                                    // for the start activity, so ends dock closer to corners.
                                    if (!(actualEndPoint.X < Canvas.GetLeft(pad) + layoutData.MainAreaXOffset + 5.0 && actualEndPoint.Y < Canvas.GetTop(pad) + layoutData.MainAreaYOffset + 5.0))
                                    {
                                        if (!(actualEndPoint.X < Canvas.GetLeft(pad) + layoutData.MainAreaXOffset + 5.0 && actualEndPoint.Y > Canvas.GetTop(pad) + pad.Height - 5.0))
                                        {
                                            if (!(actualEndPoint.X > Canvas.GetLeft(pad) + pad.Width - 5.0 && actualEndPoint.Y < Canvas.GetTop(pad) + layoutData.MainAreaYOffset + 5.0))
                                            {
                                                if (!(actualEndPoint.X > Canvas.GetLeft(pad) + pad.Width - 5.0 && actualEndPoint.Y > Canvas.GetTop(pad) + pad.Height - 5.0))
                                                {
                                                    // Switching target fades the old one to
                                                    // semi-transparent and makes the new one opaque, but
                                                    // only in line state. Because stopActivity is a ref,
                                                    // the caller gets the new target.
                                                    if (pad != stopActivity)
                                                    {
                                                        if ((stopActivity != null) && isInLineState)
                                                        {
                                                            stopActivity.FadeToSemiTransparent();
                                                        }
                                                        stopActivity = pad;
                                                        if (isInLineState) pad.FadeToNonTransparent();
                                                    }
                                                    didFixEndPoint = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            Point fixedActualEndPoint = new Point();
            if (!isDraggingLineStart)
            {
                if (didFixEndPoint)
                {
                    // The end side is tested in this order: Down within 5 px of the bottom, then
                    // Left, then Right, and anything else is Up, which is not the start's order.
                    // With linesAreFixed the stored stopDirection is passed to GetFixedDockPoint,
                    // while the stub follows the branch picked from the position.
                    Point modifiedActualStopPoint = new Point(actualEndPoint.X - Canvas.GetLeft(stopActivity), actualEndPoint.Y - Canvas.GetTop(stopActivity));
                    if (actualEndPoint.Y > Canvas.GetTop(stopActivity) + stopActivity.Height - 5.0)
                    {
                        if (!linesAreFixed)
                        {
                            stopDirection = LineStartDirections.Down;
                        }
                        // The returned relative point is ignored, and only the docked point
                        // written through the ref is used.
                        GetFixedDockPoint(modifiedActualStopPoint, ref fixedActualEndPoint, stopDirection, stopActivity, layoutData);
                        stopMarginPoint = new Point(fixedActualEndPoint.X, fixedActualEndPoint.Y + dockMargin);
                    }
                    else if (actualEndPoint.X < Canvas.GetLeft(stopActivity) + layoutData.MainAreaXOffset + 5.0)
                    {
                        if (!linesAreFixed)
                        {
                            stopDirection = LineStartDirections.Left;
                        }
                        GetFixedDockPoint(modifiedActualStopPoint, ref fixedActualEndPoint, stopDirection, stopActivity, layoutData);
                        stopMarginPoint = new Point(fixedActualEndPoint.X - dockMargin, fixedActualEndPoint.Y);
                    }
                    else if (actualEndPoint.X >= Canvas.GetLeft(stopActivity) + stopActivity.Width - 5.0)
                    {
                        if (!linesAreFixed)
                        {
                            stopDirection = LineStartDirections.Right;
                        }
                        GetFixedDockPoint(modifiedActualStopPoint, ref fixedActualEndPoint, stopDirection, stopActivity, layoutData);
                        stopMarginPoint = new Point(fixedActualEndPoint.X + dockMargin, fixedActualEndPoint.Y);
                    }
                    else
                    {
                        if (!linesAreFixed)
                        {
                            stopDirection = LineStartDirections.Up;
                        }
                        GetFixedDockPoint(modifiedActualStopPoint, ref fixedActualEndPoint, stopDirection, stopActivity, layoutData);
                        stopMarginPoint = new Point(fixedActualEndPoint.X, fixedActualEndPoint.Y - dockMargin);
                    }
                    // The snap offset is applied back onto the docked point. Example: a docked X
                    // of 300 with fixXOffset -12 gives 312, and the caller receives that through
                    // the ref.
                    actualEndPoint = new Point(fixedActualEndPoint.X - fixXOffset, fixedActualEndPoint.Y - fixYOffset);
                }
                else
                {
                    // With no target, the raw pointer is both the end and its stub. The resulting
                    // repeated point is dropped by the duplicate loop in unpinned mode.
                    if (!linesAreFixed)
                    {
                        stopActivity = null;
                    }
                    fixedActualEndPoint = actualEndPoint;
                    stopMarginPoint = actualEndPoint;
                    // Every designer except the start that is still fully opaque is faded, so no
                    // activity looks selected once the end leaves all targets.
                    foreach (ProcessActivityDesigner pad in designer.ActivityDesigners)
                    {
                        if (pad != startActivity)
                        {
                            if (pad.Opacity == 1.0 && isInLineState) pad.FadeToSemiTransparent();
                        }
                    }
                }
            }
            else
            {
                // While the start is dragged, the end stays at ToActivity's stored offset and
                // stopDirection is left as it is. The stub side is picked against stopActivity's
                // bounds in the same order used for docking.
                fixedActualEndPoint = new Point(Canvas.GetLeft(lineDesigner.ToActivity) + lineDesigner.GetCurrentLineEndPointOffset().X, Canvas.GetTop(lineDesigner.ToActivity) + lineDesigner.GetCurrentLineEndPointOffset().Y);
                actualEndPoint = new Point(fixedActualEndPoint.X, fixedActualEndPoint.Y);
                Point modifiedActualStopPoint = new Point(actualEndPoint.X - Canvas.GetLeft(stopActivity), actualEndPoint.Y - Canvas.GetTop(stopActivity));
                GetFixedDockPoint(modifiedActualStopPoint, ref fixedActualEndPoint, stopDirection, stopActivity, layoutData);
                if (actualEndPoint.Y > Canvas.GetTop(stopActivity) + stopActivity.Height - 5.0)
                {
                    stopMarginPoint = new Point(fixedActualEndPoint.X, fixedActualEndPoint.Y + dockMargin);
                }
                else if (actualEndPoint.X < Canvas.GetLeft(stopActivity) + layoutData.MainAreaXOffset + 5.0)
                {
                    stopMarginPoint = new Point(fixedActualEndPoint.X - dockMargin, fixedActualEndPoint.Y);
                }
                else if (actualEndPoint.X >= Canvas.GetLeft(stopActivity) + stopActivity.Width - 5.0)
                {
                    stopMarginPoint = new Point(fixedActualEndPoint.X + dockMargin, fixedActualEndPoint.Y);
                }
                else
                {
                    stopMarginPoint = new Point(fixedActualEndPoint.X, fixedActualEndPoint.Y - dockMargin);
                }
            }
            // The route now has four points: start, start stub, end stub and end.
            resultingPoints.Add(stopMarginPoint);
            resultingPoints.Add(fixedActualEndPoint);
            // Pinned mode keeps the user's previous middle route instead of routing again.
            if (isLinePinned)
            {
                // When both ends use the same side, the two middle points keep their old depth
                // along that axis but line up with the new start and end. Example for Up and Down:
                // point 1 becomes (start X, old point-1 Y).
                if (stopDirection == startDirection)
                {
                    switch (startDirection)
                    {
                        case LineStartDirections.Down:
                        case LineStartDirections.Up:
                            resultingPoints[1] = new Point(resultingPoints[0].X, originalResultingPoints[1].Y);
                            resultingPoints[2] = new Point(resultingPoints[3].X, originalResultingPoints[2].Y);
                            break;
                        case LineStartDirections.Left:
                        case LineStartDirections.Right:
                            resultingPoints[1] = new Point(originalResultingPoints[1].X, resultingPoints[0].Y);
                            resultingPoints[2] = new Point(originalResultingPoints[2].X, resultingPoints[3].Y);
                            break;
                    }
                    pinnedPoints = new List<Point>();
                    pinnedPoints.Add(resultingPoints[1]);
                    pinnedPoints.Add(resultingPoints[2]);
                }
                else
                {
                    // When the sides differ, both stubs are removed, leaving only the start and
                    // end. The points from GetPinnablePoints for the old route are then placed
                    // between them.
                    resultingPoints.RemoveAt(1);
                    resultingPoints.RemoveAt(resultingPoints.Count - 2);
                    pinnedPoints = designer.GetPinnablePoints(originalResultingPoints);
                    int j = 1;
                    foreach (Point p in pinnedPoints)
                    {
                        resultingPoints.Insert(j, p);
                        j++;
                    }
                    // Each old interior point that shared an X or Y with the old first or last
                    // point moves onto the new first or last point's value, so the segments at the
                    // ends stay straight. The indexes follow the old list, so the rebuilt list
                    // needs the same length.
                    for (int i = 1; i < originalResultingPoints.Count - 1; i++)
                    {
                        if (originalResultingPoints[i].X == originalResultingPoints[0].X)
                        {
                            resultingPoints[i] = new Point(resultingPoints[0].X, resultingPoints[i].Y);
                        }
                        if (originalResultingPoints[i].Y == originalResultingPoints[0].Y)
                        {
                            resultingPoints[i] = new Point(resultingPoints[i].X, resultingPoints[0].Y);
                        }
                        if (originalResultingPoints[i].X == originalResultingPoints[originalResultingPoints.Count - 1].X)
                        {
                            resultingPoints[i] = new Point(resultingPoints[originalResultingPoints.Count - 1].X, resultingPoints[i].Y);
                        }
                        if (originalResultingPoints[i].Y == originalResultingPoints[originalResultingPoints.Count - 1].Y)
                        {
                            resultingPoints[i] = new Point(resultingPoints[i].X, resultingPoints[originalResultingPoints.Count - 1].Y);
                        }
                    }
                }
            }
            else
            {
                // startStub.X - xDifference works out to stopMarginPoint.X, and - xDifference / 2
                // is the midpoint. Example: stub X values of 90 and 300 give an xDifference of
                // -210 and a middle X of 195.
                double xDifference = modifiedActualEndPoint.X - stopMarginPoint.X;
                double yDifference = modifiedActualEndPoint.Y - stopMarginPoint.Y;
                switch (startDirection)
                {
                    case LineStartDirections.Left:
                        switch (stopDirection)
                        {
                            case LineStartDirections.Down:
                                // When the two-point insert runs, its second point falls on
                                // stopMarginPoint for whole-pixel coordinates. The duplicate loop
                                // removes it, leaving one bend at (stop X, start Y). Otherwise the
                                // single bend is (start X, stop Y), so the line runs vertically
                                // first.
                                if (modifiedActualEndPoint.Y > stopMarginPoint.Y)
                                {
                                    if (stopMarginPoint.X < modifiedActualEndPoint.X)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                break;
                            case LineStartDirections.Left:
                                // When the sides match, one bend is enough. It goes at the start
                                // stub's X if the end stub lies further right, and otherwise at
                                // the end stub's X.
                                if (stopMarginPoint.X > modifiedActualEndPoint.X)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            // Opposite sides need two bends through a midline. If the end stub
                            // lies further right, the route crosses at the middle Y. Example: stub
                            // Y values of 100 and 200 give a crossing at Y 150.
                            case LineStartDirections.Right:
                                if (stopMarginPoint.X > modifiedActualEndPoint.X)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                    resultingPoints.Insert(3, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference / 2.0, modifiedActualEndPoint.Y));
                                    resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference / 2.0, stopMarginPoint.Y));
                                }
                                break;
                            case LineStartDirections.Up:
                                // This mirrors the Down case with the vertical test reversed,
                                // because the end stub now sits above the end point.
                                if (modifiedActualEndPoint.Y < stopMarginPoint.Y)
                                {
                                    if (stopMarginPoint.X < modifiedActualEndPoint.X)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                break;
                        }
                        break;
                    // A Right start mirrors the Left cases, with the horizontal comparisons
                    // flipped.
                    case LineStartDirections.Right:
                        switch (stopDirection)
                        {
                            case LineStartDirections.Down:
                                if (modifiedActualEndPoint.Y > stopMarginPoint.Y)
                                {
                                    if (stopMarginPoint.X > modifiedActualEndPoint.X)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                break;
                            case LineStartDirections.Left:
                                if (stopMarginPoint.X < modifiedActualEndPoint.X)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                    resultingPoints.Insert(3, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference / 2.0, modifiedActualEndPoint.Y));
                                    resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference / 2.0, stopMarginPoint.Y));
                                }
                                break;
                            case LineStartDirections.Right:
                                if (stopMarginPoint.X < modifiedActualEndPoint.X)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            case LineStartDirections.Up:
                                if (modifiedActualEndPoint.Y < stopMarginPoint.Y)
                                {
                                    if (stopMarginPoint.X > modifiedActualEndPoint.X)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                break;
                        }
                        break;
                    // An Up or Down start uses the same bend rules with the X and Y roles swapped.
                    // A single bend is (start X, stop Y) or (stop X, start Y).
                    case LineStartDirections.Up:
                        switch (stopDirection)
                        {
                            case LineStartDirections.Left:
                                if (modifiedActualEndPoint.X < stopMarginPoint.X)
                                {
                                    if (stopMarginPoint.Y > modifiedActualEndPoint.Y)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    // Here the line leaves vertically, then runs horizontally at
                                    // the start stub's Y to reach the end stub.
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            case LineStartDirections.Right:
                                if (modifiedActualEndPoint.X > stopMarginPoint.X)
                                {
                                    if (stopMarginPoint.Y > modifiedActualEndPoint.Y)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            case LineStartDirections.Up:
                                if (stopMarginPoint.Y < modifiedActualEndPoint.Y)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            // Opposite vertical sides route through the middle Y when the end stub
                            // is higher, and through the middle X otherwise.
                            case LineStartDirections.Down:
                                if (stopMarginPoint.Y < modifiedActualEndPoint.Y)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                    resultingPoints.Insert(3, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference / 2.0, modifiedActualEndPoint.Y));
                                    resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference / 2.0, stopMarginPoint.Y));
                                }
                                break;
                        }
                        break;
                    // A Down start mirrors the Up cases, with the vertical comparisons flipped.
                    case LineStartDirections.Down:
                        switch (stopDirection)
                        {
                            case LineStartDirections.Left:
                                if (modifiedActualEndPoint.X < stopMarginPoint.X)
                                {
                                    if (stopMarginPoint.Y < modifiedActualEndPoint.Y)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            case LineStartDirections.Right:
                                if (modifiedActualEndPoint.X > stopMarginPoint.X)
                                {
                                    if (stopMarginPoint.Y < modifiedActualEndPoint.Y)
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference, modifiedActualEndPoint.Y));
                                        resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference, stopMarginPoint.Y));
                                    }
                                    else
                                    {
                                        resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                    }
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                            case LineStartDirections.Up:
                                if (stopMarginPoint.Y > modifiedActualEndPoint.Y)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                    resultingPoints.Insert(3, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y - yDifference / 2.0));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X - xDifference / 2.0, modifiedActualEndPoint.Y));
                                    resultingPoints.Insert(3, new Point(modifiedActualEndPoint.X - xDifference / 2.0, stopMarginPoint.Y));
                                }
                                break;
                            case LineStartDirections.Down:
                                if (stopMarginPoint.Y > modifiedActualEndPoint.Y)
                                {
                                    resultingPoints.Insert(2, new Point(modifiedActualEndPoint.X, stopMarginPoint.Y));
                                }
                                else
                                {
                                    resultingPoints.Insert(2, new Point(stopMarginPoint.X, modifiedActualEndPoint.Y));
                                }
                                break;
                        }
                        break;
                }
                // This removes one of each pair of consecutive identical points. continue checks
                // the same index again, so a run of three collapses to one.
                int i = 0;
                while (i < resultingPoints.Count - 1)
                {
                    if ((resultingPoints[i].X == resultingPoints[i + 1].X) && (resultingPoints[i].Y == resultingPoints[i + 1].Y))
                    {
                        resultingPoints.Remove(resultingPoints[i]);
                        continue;
                    }
                    i++;
                }
            }
            // A docked arrow turns to match the entry side, with fixed pixel offsets from the end
            // point: Left 270, Right 90, Up 0 and Down 180 degrees.
            if (didFixEndPoint)
            {
                switch (stopDirection)
                {
                    case LineStartDirections.Left:
                        arrowHead.LayoutTransform = new RotateTransform(270.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X + 1.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y - arrowHead.Height / 2.0 + 7.0);
                        break;
                    case LineStartDirections.Right:
                        arrowHead.LayoutTransform = new RotateTransform(90.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X - 9.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y - arrowHead.Height / 2.0 + 8.0);
                        break;
                    case LineStartDirections.Up:
                        arrowHead.LayoutTransform = new RotateTransform(0.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X - arrowHead.Width / 2.0 + 1.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y + 9.0);
                        break;
                    case LineStartDirections.Down:
                        arrowHead.LayoutTransform = new RotateTransform(180.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X - arrowHead.Width / 2.0 + 0.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y - 1.0);
                        break;
                }
            }
            else
            {
                // A loose arrow follows the last segment. Moving left uses the Right-side
                // placement, moving right uses Left, moving up uses Down, and moving down uses Up.
                // This needs at least two points.
                Point lastPoint = resultingPoints[resultingPoints.Count - 1];
                Point secondToLastPoint = resultingPoints[resultingPoints.Count - 2];
                if (lastPoint.Y == secondToLastPoint.Y)
                {
                    if (lastPoint.X < secondToLastPoint.X)
                    {
                        arrowHead.LayoutTransform = new RotateTransform(90.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X - 9.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y - arrowHead.Height / 2.0 + 8.0);
                    }
                    else
                    {
                        arrowHead.LayoutTransform = new RotateTransform(270.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X + 1.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y - arrowHead.Height / 2.0 + 7.0);
                    }
                }
                else
                {
                    if (lastPoint.Y < secondToLastPoint.Y)
                    {
                        arrowHead.LayoutTransform = new RotateTransform(180.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X - arrowHead.Width / 2.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y - 1.0);
                    }
                    else
                    {
                        arrowHead.LayoutTransform = new RotateTransform(0.0);
                        Canvas.SetLeft(arrowHead, fixedActualEndPoint.X - arrowHead.Width / 2.0 + 1.0);
                        Canvas.SetTop(arrowHead, fixedActualEndPoint.Y + 9.0);
                    }
                }
            }
            // With matching sides and five points, one bend lies on a straight run and is removed.
            // Example for Up: (100,108), (100,90), (300,90), (300,190), (300,200). The X values at
            // indexes 1 and 2 differ, so index 3 goes and the line runs straight from (300,90) to
            // (300,200).
            if (stopDirection == startDirection && resultingPoints.Count == 5)
            {
                switch (startDirection)
                {
                    case LineStartDirections.Down:
                    case LineStartDirections.Up:
                        // If points 1 and 2 share an X, points 0, 1 and 2 lie on one vertical
                        // line, so point 1 is removed.
                        if (resultingPoints[1].X == resultingPoints[2].X)
                        {
                            resultingPoints.RemoveAt(1);
                        }
                        else
                        {
                            resultingPoints.RemoveAt(3);
                        }
                        break;
                    case LineStartDirections.Left:
                    case LineStartDirections.Right:
                        // This is the same check for horizontal sides: when points 1 and 2 share a
                        // Y, point 1 is redundant.
                        if (resultingPoints[1].Y == resultingPoints[2].Y)
                        {
                            resultingPoints.RemoveAt(1);
                        }
                        else
                        {
                            resultingPoints.RemoveAt(3);
                        }
                        break;
                }
            }
        }
    }
}
