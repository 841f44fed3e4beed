using System.Drawing;
using System.Windows.Forms;

namespace ViewProcessInstance
{
    /// <summary>
    /// An activity box of the status map: its bounds on the map and the view that draws it.
    /// </summary>
    class Activity
    {
        internal Control m_Process = null;
        internal Rectangle m_Rect;

        internal Activity(Rectangle rect)
        {
            m_Rect = rect;
        }

        internal int Left { get { return m_Rect.Left; } }
        internal int Top { get { return m_Rect.Top; } }
        internal int Right { get { return m_Rect.Right; } }
        internal int Bottom { get { return m_Rect.Bottom; } }
        internal int Width { get { return m_Rect.Width; } }
        internal int Height { get { return m_Rect.Height; } }
    }
}
