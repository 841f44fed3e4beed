/*
 * Draws and lays out a right-angle connector that leaves its start activity vertically, from the
 * top or bottom edge, and enters the finish activity horizontally, at the left or right edge. Init
 * replaces the middle point with the bend (start X, finish Y) and records where each end sits
 * along its activity. It then calls Adjust. Adjust recomputes the endpoints according to which end
 * is being dragged. Draw renders the two segments, an arrowhead at the finish, a small block at
 * the start, the label, and then the base drawing.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ViewProcessInstance
{
    class H1Line : Line
    {
        internal H1Line()
        {
        }

        internal override void Adjust(DragType drag)
        {
            if (drag == DragType.DragFinish)
            {
                // While the finish end is dragged, the start edge follows it vertically; with Top
                // 100 and Height 40 the middle is 120, so a finish Y of 130 puts the start on the
                // bottom edge.
                int middle = m_StartActivity.Top + (m_StartActivity.Height / 2);

                if (m_Finish.Y > middle)
                {
                    m_Start.Y = m_StartActivity.Bottom;
                }
                else
                {
                    m_Start.Y = m_StartActivity.Top;
                }
            }
            else if (drag == DragType.DragStart)
            {
                // While the start end is dragged, the finish edge is the right one when the start
                // X lies right of the finish activity's horizontal middle.
                int middle = m_FinishActivity.Left + (m_FinishActivity.Width / 2);

                if (m_Start.X > middle)
                {
                    m_Finish.X = m_FinishActivity.Right;
                }
                else
                {
                    m_Finish.X = m_FinishActivity.Left;
                }
            }
            else
            {
                // Offsets are capped at the activity size so the endpoints cannot run past the far
                // edge when an activity shrinks.
                if (m_StartOffset > m_StartActivity.Width)
                {
                    m_StartOffset = m_StartActivity.Width;
                }
                if (m_FinishOffset > m_FinishActivity.Height)
                {
                    m_FinishOffset = m_FinishActivity.Height;
                }
                m_Start.X = m_StartActivity.Left + m_StartOffset;
                m_Finish.Y = m_FinishActivity.Top + m_FinishOffset;

                int middle = m_StartActivity.Top + (m_StartActivity.Height / 2);

                if (m_Finish.Y > middle)
                {
                    m_Start.Y = m_StartActivity.Bottom;
                }
                else
                {
                    m_Start.Y = m_StartActivity.Top;
                }

                middle = m_FinishActivity.Left + (m_FinishActivity.Width / 2);

                if (m_Start.X > middle)
                {
                    m_Finish.X = m_FinishActivity.Right;
                }
                else
                {
                    m_Finish.X = m_FinishActivity.Left;
                }
            }
            // The label is repositioned only after both endpoints are final.
            m_Label.Adjust(drag);
        }

        internal override void Draw(Graphics g)
        {
            SolidBrush brush = new SolidBrush(BorderColor);

            DrawLine(g);

            // The arrowhead points in the direction of the horizontal run.
            if (m_Start.X < m_Finish.X)
            {
                DrawRightArrow(g, brush, new Point(m_Finish.X, m_Finish.Y + 1));
            }
            else
            {
                DrawLeftArrow(g, brush, new Point(m_Finish.X + 1, m_Finish.Y + 1));
            }

            if (m_Start.Y < m_Finish.Y)
            {
                // The 7x6 block is centred on the start X and sits just outside the start edge, on
                // the side the line leaves from.
                g.FillRectangle(brush, m_Start.X - 3, m_Start.Y + 1, 7, 6);
            }
            else
            {
                g.FillRectangle(brush, m_Start.X - 3, m_Start.Y - 6, 7, 6);
            }

            m_Label.Draw(g);

            base.Draw(g);
        }

        private void DrawLine(Graphics g)
        {
            // The first point moves 1 px away from the start edge toward the finish, and the bend
            // point keeps the two segments perpendicular.
            Point[] points = { new Point(m_Start.X, m_Start.Y + (m_Start.Y < m_Finish.Y ? 1 : -1)),
							 new Point(m_Start.X, m_Finish.Y),
							 m_Finish
						   };
            DrawLines(points, g);
        }

        internal override void Init(string name, Activity src, Activity dest, Point spoint, Point mpoint, Point fpoint)
        {
            // The middle point passed in is replaced by the bend point before the base class
            // stores the points.
            mpoint = new Point(spoint.X, fpoint.Y);
            base.Init(name, src, dest, spoint, mpoint, fpoint);

            // Offsets are measured from the source's left edge and the destination's top edge, and
            // Adjust uses them to rebuild the ends.
            m_StartOffset = m_Start.X - m_StartActivity.Left;
            m_FinishOffset = m_Finish.Y - m_FinishActivity.Top;

            Adjust(DragType.DragNothing);
        }
    }
}
