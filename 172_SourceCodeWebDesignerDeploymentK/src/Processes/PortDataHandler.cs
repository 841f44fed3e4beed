/*
 * Assigns connection port ids to workflow lines from where their start and finish activities sit
 * in the layout. GetLinesPerActivity groups lines by start activity, and each group goes to the
 * four Set*PortData iterators. Each iterator keeps the lines whose angle from GetRadians falls in
 * its quarter of the circle, sorts them, and builds a model Line per kept line. The matching
 * Set*PortDataInternal method writes fromPortId on that side and toPortId on a facing side, with
 * both ends numbered by one running counter through IncrementPort.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using SourceCode.Workflow.Authoring;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.Workflow.Design;
using Line = SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Line;

namespace SourceCode.WebDesigner.Deployment.K2Process.Processes
{
    public class PortDataHandler : HandlerBase
    {
        /// <summary>
        /// Each member's name, not its number, becomes the prefix of a port id such as
        /// "rightPorts_0", so renaming a member changes every generated id.
        /// </summary>
        public enum portStates
        {
            topPorts_ = 0,
            bottomPorts_ = 1,
            leftPorts_ = 2,
            rightPorts_ = 3
        }

        public PortDataHandler(ComponentController controller)
            : base(controller)
        {
        }

        public PortDataHandler(
            ComponentController controller,
            Workflow.Design.ShapesView shapesView,
            Workflow.Design.ProcessView processView)
            : base(controller, shapesView, processView)
        {
        }

        /// <summary>
        /// Returns the layout location of the activity with this id. When ProcessView is null every
        /// activity reads as (0,0), so every angle is 0 and every line counts as a left candidate.
        /// </summary>
        private Point GetActLocationData(Guid id)
        {
            if (ProcessView != null)
            {
                return ProcessView.ActivityLayoutData((Workflow.Authoring.Activity) ProcessView.Process.FindChild(id, true))
                    .Location;
            }

            return new Point();
        }

        /// <summary>
        /// Adds one to the counter, caps it at 2 and appends it to the member name, giving slots 0
        /// to 2 per side. A counter of -1 gives "topPorts_0", 1 gives "topPorts_2", and 5 still
        /// gives "topPorts_2".
        /// </summary>
        private string IncrementPort(int counter, portStates portState)
        {
            counter++;

            if (counter > 2)
            {
                counter = 2;
            }

            return portState + counter.ToString();
        }

        /// <summary>
        /// Despite the name, returns degrees in [0, 360) for the vector from the finish activity to
        /// the start activity. Both differences are divided by 10 with integer division first, so
        /// gaps under 10 units count as 0. Start (100,100) and finish (300,105) give dy 0 and dx
        /// -20, hence 180 degrees, a right candidate.
        /// </summary>
        public double GetRadians(Guid StartLineAct, Guid FinishLineAct)
        {
            var dy = (GetActLocationData(StartLineAct).Y - GetActLocationData(FinishLineAct).Y) / 10;
            var dx = (GetActLocationData(StartLineAct).X - GetActLocationData(FinishLineAct).X) / 10;
            double angle = System.Math.Atan2(dy, dx) / System.Math.PI * 180;
            // Atan2 yields -180 to 180, so negatives are shifted up by a full turn. Coincident
            // activities give Atan2(0,0), which is 0.
            if (angle < 0)
            {
                angle += 360;
            }

            return angle;
        }

        /// <summary>
        /// Computes the same angle as GetRadians and returns it in a new one-entry dictionary keyed
        /// by the given line string.
        /// </summary>
        public Dictionary<string, double> GetRadiansTest(Guid StartLineAct, Guid FinishLineAct, string line)
        {
            var lines = new Dictionary<string, double>();

            var dy = (GetActLocationData(StartLineAct).Y - GetActLocationData(FinishLineAct).Y) / 10;
            var dx = (GetActLocationData(StartLineAct).X - GetActLocationData(FinishLineAct).X) / 10;
            double angle = System.Math.Atan2(dy, dx) / System.Math.PI * 180;
            if (angle < 0)
            {
                angle += 360;
            }

            lines.Add(line, angle);

            return lines;
        }

        /// <summary>
        /// The four candidate tests split the circle into (45,135], (135,225], (225,315] and the
        /// wrapping rest, so every angle matches exactly one side. Near 180 degrees the finish lies
        /// toward larger X.
        /// </summary>
        public bool IsRightCandidate(DefaultLine line)
        {
            return GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) > 135
                && GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) <= 225;
        }

        public bool IsBottomCandidate(DefaultLine line)
        {
            // Near 270 degrees the start has the smaller Y, so the finish lies toward larger Y.
            return GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) > 225
                && GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) <= 315;
        }

        public bool IsTopCandidate(DefaultLine line)
        {
            // Near 90 degrees the finish has the smaller Y.
            return GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) > 45
                && GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) <= 135;
        }

        public bool IsLeftCandidate(DefaultLine line)
        {
            // Uses || because this range wraps through 0, so the angle 0 of coincident activities
            // lands here.
            return GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) > 315
                || GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid) <= 45;
        }

        private int CompareActivityXPosition(Guid activity1, Guid activity2)
        {//-1 activity1 starts first 0 they are the same 1 activity2 starts first
            var act1X = GetActLocationData(activity1).X;
            var act2X = GetActLocationData(activity2).X;
            // The iterators below compare this result against exactly -1, 0 and 1.
            return act1X.CompareTo(act2X);
        }

        private int CompareActivityYPosition(Guid activity1, Guid activity2)
        {
            var act1Y = GetActLocationData(activity1).Y;
            var act2Y = GetActLocationData(activity2).Y;
            return act1Y.CompareTo(act2Y);
        }

        public IEnumerable<IGrouping<Guid, DefaultLine>> GetLinesPerActivity(LineCollection lineCollection)
        {
            // The typed range variable casts each element to DefaultLine, so an item of another
            // type throws InvalidCastException when the groups are enumerated. The query is
            // deferred and re-runs on each enumeration.
            var lines = from DefaultLine line in lineCollection
                        group line by line.StartActivity.Guid;

            return lines;
        }

        /// <summary>
        /// Lazily yields a model Line for each line whose finish is not left of its start and whose
        /// angle is in the right range. Lines are ordered by finish Y, so smaller-Y targets get
        /// lower slots. Nothing runs until the result is enumerated.
        /// </summary>
        public IEnumerable<Line> SetRightPortData(ComponentController controller, IGrouping<Guid, DefaultLine> lines)
        {
            var portCounter = -1;
            // ToList fixes the sorted sequence before the loop starts.
            foreach (DefaultLine line in lines.Where(line => CompareActivityXPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == 1 || CompareActivityXPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == 0).Where(line => IsRightCandidate(line)).OrderBy(x => GetActLocationData(x.FinishActivity.Guid).Y).ToList())
            {
                var modelLine = this.CreateModelObject<Line>(line, ShapesView, ProcessView);

                // Only lines missing a from or to port id are assigned, and only they advance the
                // counter. Lines that already have both ids pass through unchanged and use no
                // slot.
                if (string.IsNullOrWhiteSpace(modelLine.ui.fromPortId) || string.IsNullOrWhiteSpace(modelLine.ui.toPortId))
                {
                    SetRightPortDataInternal(modelLine, line, portCounter);
                    portCounter++;
                }
                yield return modelLine;
            }
        }

        /// <summary>
        /// Keeps lines whose finish has a larger Y than the start, or the same X, that also fall in
        /// the bottom range. They are ordered by finish X from largest to smallest. Unlike the
        /// right side, existing port ids are always overwritten.
        /// </summary>
        public IEnumerable<Line> SetBottomPortData(ComponentController controller, IGrouping<Guid, DefaultLine> lines)
        {
            var portCounter = -1;
            foreach (DefaultLine line in lines.Where(line => CompareActivityYPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == 1 || CompareActivityXPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == 0).Where(line => IsBottomCandidate(line)).OrderByDescending(x => GetActLocationData(x.FinishActivity.Guid).X))
            {
                var modelLine = this.CreateModelObject<Line>(line, ShapesView, ProcessView);

                SetBottomPortDataInternal(modelLine, line, portCounter);
                portCounter++;

                yield return modelLine;
            }
        }

        /// <summary>
        /// Keeps lines whose finish X is at most the start's and that fall in the left range,
        /// ordered by finish Y ascending. Port ids are always overwritten.
        /// </summary>
        public IEnumerable<Line> SetLeftPortData(ComponentController controller, IGrouping<Guid, DefaultLine> lines)
        {
            var portCounter = -1;
            foreach (DefaultLine line in
                lines.Where(line => CompareActivityXPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == -1
                || CompareActivityXPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == 0).Where(line => IsLeftCandidate(line)).OrderBy(x => GetActLocationData(x.FinishActivity.Guid).Y))
            {
                var modelLine = this.CreateModelObject<Line>(line, ShapesView, ProcessView);

                SetLeftPortDataInternal(modelLine, line, portCounter);
                portCounter++;

                yield return modelLine;
            }
        }

        /// <summary>
        /// Keeps lines whose finish has a smaller Y than the start, or the same X, that fall in the
        /// top range, ordered by finish X ascending. Port ids are always overwritten.
        /// </summary>
        public IEnumerable<Line> SetTopPortData(ComponentController controller, IGrouping<Guid, DefaultLine> lines)
        {
            var portCounter = -1;

            foreach (DefaultLine line in lines.Where(line => CompareActivityYPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == -1
                 || CompareActivityXPosition(line.FinishActivity.Guid, line.StartActivity.Guid) == 0).Where(line => IsTopCandidate(line)).OrderBy(x => GetActLocationData(x.FinishActivity.Guid).X))
            {
                var modelLine = this.CreateModelObject<Line>(line, ShapesView, ProcessView);
                SetTopPortDataInternal(modelLine, line, portCounter);
                portCounter++;

                yield return modelLine;
            }
        }

        /// <summary>
        /// The same counter numbers both ends, so the nth line on a side goes from slot n to slot
        /// n. Example: counter -1, start (100,100), finish (300,50) gives dy 5, dx -20 and about
        /// 166 degrees, so the line runs from rightPorts_0 to bottomPorts_0, since the finish Y is
        /// smaller.
        /// </summary>
        private void SetRightPortDataInternal(Line modelLine, DefaultLine line, int portCounter)
        {
            modelLine.ui.fromPortId = IncrementPort(portCounter, portStates.rightPorts_);

            if (GetActLocationData(line.FinishActivity.Guid).Y < GetActLocationData(line.StartActivity.Guid).Y)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.bottomPorts_);
            }
            else
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.topPorts_);
            }

            var angle = GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid);
            // Within 5 degrees of horizontal, the target's left port replaces the choice made
            // above.
            if (angle >= 175 && angle <= 185)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.leftPorts_);
            }
        }

        /// <summary>
        /// Targets with a larger X than the start take the left port, all others the right port.
        /// </summary>
        private void SetBottomPortDataInternal(Line modelLine, DefaultLine line, int portCounter)
        {
            modelLine.ui.fromPortId = IncrementPort(portCounter, portStates.bottomPorts_);

            if (GetActLocationData(line.FinishActivity.Guid).X > GetActLocationData(line.StartActivity.Guid).X)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.leftPorts_);
            }
            else
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.rightPorts_);
            }

            var angle = GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid);
            // Within 5 degrees of 270, the target's top port replaces the earlier choice.
            if (angle >= 265 && angle <= 275)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.topPorts_);
            }
        }

        /// <summary>
        /// Targets with a smaller Y than the start take the bottom port, all others the top port.
        /// </summary>
        private void SetLeftPortDataInternal(Line modelLine, DefaultLine line, int portCounter)
        {
            modelLine.ui.fromPortId = IncrementPort(portCounter, portStates.leftPorts_);
            if (GetActLocationData(line.FinishActivity.Guid).Y < GetActLocationData(line.StartActivity.Guid).Y)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.bottomPorts_);
            }
            else
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.topPorts_);
            }

            var angle = GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid);
            // Within 5 degrees of 0 on either side of the wrap, the target's right port replaces
            // the earlier choice.
            if (angle <= 5 || angle >= 355)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.rightPorts_);
            }
        }

        /// <summary>
        /// Targets with a larger X than the start take the left port, all others the right port.
        /// </summary>
        private void SetTopPortDataInternal(Line modelLine, DefaultLine line, int portCounter)
        {
            modelLine.ui.fromPortId = IncrementPort(portCounter, portStates.topPorts_);
            if (GetActLocationData(line.FinishActivity.Guid).X > GetActLocationData(line.StartActivity.Guid).X)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.leftPorts_);
            }
            else
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.rightPorts_);
            }

            var angle = GetRadians(line.StartActivity.Guid, line.FinishActivity.Guid);
            // Within 5 degrees of 90, the target's bottom port replaces the earlier choice.
            if (angle >= 85 && angle <= 95)
            {
                modelLine.ui.toPortId = IncrementPort(portCounter, portStates.bottomPorts_);
            }
        }
    }
}
