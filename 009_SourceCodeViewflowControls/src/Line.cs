/*
 * Describes one connector between two activities in the diagram: the activities at each end (by
 * number, name and type), the end positions both as separate doubles and as Points, custom
 * routing, label position and rotation, status and dates, and the LineInstances for each time it
 * was taken. It holds data only, with no logic.
 */
using System.Collections.Generic;
using System.Windows;

namespace SourceCode.Viewflow.Controls
{
    public class Line
    {
        public string Name
        {
            get;
            set;
        }

        public string DisplayName
        {
            get;
            set;
        }

        public int ID
        {
            get;
            set;
        }

        public int Status
        {
            get;
            set;
        }

        public System.DateTime StartDate
        {
            get;
            set;
        }

        public System.DateTime EndDate
        {
            get;
            set;
        }

        /// <summary>
        /// StartActivity and EndActivity are ints that refer to activities by number, while the
        /// matching Name and Type properties carry the display details.
        /// </summary>
        public int StartActivity
        {
            get;
            set;
        }

        public int EndActivity
        {
            get;
            set;
        }

        public string StartActivityName
        {
            get;
            set;
        }

        public string EndActivityName
        {
            get;
            set;
        }

        public string StartActivityType
        {
            get;
            set;
        }

        public string StartDirectionMax
        {
            get;
            set;
        }

        public string EndDirectionMax
        {
            get;
            set;
        }

        public string EndActivityType
        {
            get;
            set;
        }

        public double StartX
        {
            get;
            set;
        }

        public double StartY
        {
            get;
            set;
        }

        public double EndX
        {
            get;
            set;
        }

        public double EndY
        {
            get;
            set;
        }

        /// <summary>
        /// Represents the custom routing of the line to be applied to.
        /// </summary>
        public string Coordinates
        {
            get;
            set;
        }

        public double LableX
        {
            get;
            set;
        }

        public double LableY
        {
            get;
            set;
        }

        public string LabelPoints
        {
            get;
            set;
        }

        public bool LabelMoved
        {
            get;
            set;
        }

        /// <summary>
        /// Label rotation is a whole number.
        /// </summary>
        public int LabelRotation
        {
            get;
            set;
        }

        /// <summary>
        /// The Point properties hold positions separately from StartX/StartY and EndX/EndY; nothing
        /// here keeps the two in step.
        /// </summary>
        public Point StartActivityPoint
        {
            get;
            set;
        }

        public Point EndActivityPoint
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor does not create this list, so it stays null until assigned.
        /// </summary>
        public List<LineInstance> lineInstances
        {
            get;
            set;
        }

        /// <summary>
        /// Every property keeps its default: null references, zero numbers, false flags,
        /// DateTime.MinValue and Point (0,0).
        /// </summary>
        public Line() { }
    }
}
