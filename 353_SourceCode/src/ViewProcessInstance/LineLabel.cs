/*
 * Keeps a text placed at the midpoint of its Line and draws it centred there; Adjust must run
 * after the line's ends move, since Draw uses only the stored location.
 */
using System.Drawing;

namespace ViewProcessInstance
{
    /// <summary>
    /// The name of a line, drawn centred between the line's start and finish points.
    /// </summary>
    class LineLabel
    {
        private readonly Line m_Line;
        internal string m_Text;
        internal Point m_Location;

        internal LineLabel(Line line, string text)
        {
            m_Line = line;
            m_Text = text;
        }

        internal void Adjust(DragType drag)
        {
            // Integer division rounds towards zero: ends (10,20) and (31,40) give (20,30). The
            // drag kind is not used.
            m_Location = new Point((m_Line.m_Start.X + m_Line.m_Finish.X) / 2, (m_Line.m_Start.Y + m_Line.m_Finish.Y) / 2);
        }

        internal void Draw(Graphics g)
        {
            if (string.IsNullOrEmpty(m_Text))
                return;
            using (Font font = new Font("Arial", 8))
            using (SolidBrush brush = new SolidBrush(SystemColors.WindowText))
            {
                SizeF size = g.MeasureString(m_Text, font);
                g.DrawString(m_Text, font, brush, m_Location.X - size.Width / 2, m_Location.Y - size.Height / 2);
            }
        }
    }
}
