using System.Drawing;

namespace ViewProcessInstance
{
    /// <summary>
    /// A connector between two activities of the status map. Each shape places its start point on an edge of the start
    /// activity and its finish point on an edge of the finish activity, and keeps them there when either moves.
    /// </summary>
    abstract class Line
    {
        internal string m_Name = string.Empty;
        internal Activity m_StartActivity = null;
        internal Activity m_FinishActivity = null;
        internal Point m_Start;
        internal Point m_Middle;
        internal Point m_Finish;
        internal int m_StartOffset = 0;
        internal int m_FinishOffset = 0;
        internal LineLabel m_Label;
        internal bool m_bSelected = false;

        internal Color BorderColor { get { return SystemColors.WindowText; } }

        internal virtual void Init(string name, Activity src, Activity dest, Point spoint, Point mpoint, Point fpoint)
        {
            m_Name = name;
            m_StartActivity = src;
            m_FinishActivity = dest;
            m_Start = spoint;
            m_Middle = mpoint;
            m_Finish = fpoint;
            m_Label = new LineLabel(this, name);
        }

        /// <summary>
        /// Moves the end points back onto the activities' edges after an activity or an end of the line moved.
        /// </summary>
        internal abstract void Adjust(DragType drag);

        /// <summary>
        /// Draws the grips of a selected line on its start and finish points.
        /// </summary>
        internal virtual void Draw(Graphics g)
        {
            if (!m_bSelected)
                return;
            using (SolidBrush brush = new SolidBrush(SystemColors.Highlight))
            {
                g.FillRectangle(brush, m_Start.X - 2, m_Start.Y - 2, 5, 5);
                g.FillRectangle(brush, m_Finish.X - 2, m_Finish.Y - 2, 5, 5);
            }
        }

        protected void DrawLines(Point[] points, Graphics g)
        {
            using (Pen pen = new Pen(BorderColor))
                g.DrawLines(pen, points);
        }

        /// <summary>An arrow head whose tip is the given point, pointing right.</summary>
        protected void DrawRightArrow(Graphics g, Brush brush, Point tip)
        {
            g.FillPolygon(brush, new Point[] { tip, new Point(tip.X - 6, tip.Y - 4), new Point(tip.X - 6, tip.Y + 4) });
        }

        /// <summary>An arrow head whose tip is the given point, pointing left.</summary>
        protected void DrawLeftArrow(Graphics g, Brush brush, Point tip)
        {
            g.FillPolygon(brush, new Point[] { tip, new Point(tip.X + 6, tip.Y - 4), new Point(tip.X + 6, tip.Y + 4) });
        }
    }
}
