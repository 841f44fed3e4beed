/*
 * Models an event item shown inside an activity, holding its name, icon, bounds and actions, and a
 * list type that collects such events. Draw writes the name to the right of the icon and then
 * draws the icon. The first time an animatable icon is drawn it is registered with ImageAnimator.
 * Each frame change then invalidates the icon's area on the owning process, which triggers a
 * repaint that advances the frame. Hit testing uses the bounds grown by one pixel, and Dispose
 * unregisters the animation before releasing the icon and actions.
 */
using System;
using System.Collections;
using System.Drawing;
namespace ViewProcessInstance
{
    class Event : IEvent
    {
        /// <summary>
        /// Bounds used both for drawing and for hit testing; nothing in this class assigns it
        /// except Dispose, which empties it.
        /// </summary>
        internal Rectangle m_Rect;
        internal Activity m_Activity = null;
        internal bool m_bSelected = false;
        internal string m_Description = string.Empty;
        internal int m_ExpectedDuration = 0;
        internal Bitmap m_Icon = null;
        internal int m_ID = 0;
        internal int m_InstanceID = 0;
        internal string m_MetaData = string.Empty;
        internal string m_Name = string.Empty;
        internal int m_Priority = 0;
        internal int m_Type = 0;
        internal Actions m_Actions = new Actions();

        /// <summary>
        /// True once the icon has been registered with ImageAnimator, so DrawImage registers it
        /// only once and Dispose knows to unregister it.
        /// </summary>
        private bool _animatedImage;
        /// <summary>
        /// Area where the icon was last drawn; it stays empty until the first DrawImage, which
        /// keeps OnImageFrameChanged from invalidating anything earlier.
        /// </summary>
        private Rectangle animatedRect = Rectangle.Empty;

        internal Event()
        {
        }

        public int InstanceID { get { return m_InstanceID; } }
        public string Description { get { return m_Description; } }
        public int ExpectedDuration { get { return m_ExpectedDuration; } }
        public int ID { get { return m_ID; } }
        public IActions Actions { get { return m_Actions; } }
        public void Dispose()
        {
            lock (this)
            {
                // Animation is stopped before the bitmap is disposed so the frame-changed handler
                // is detached first.
                if (_animatedImage)
                    ImageAnimator.StopAnimate(m_Icon, OnImageFrameChanged);

                m_Activity = null;
                m_Description = null;
                if (m_Icon != null)
                    m_Icon.Dispose();
                m_Icon = null;
                m_Name = null;
                m_MetaData = null;
                m_Rect = Rectangle.Empty;

                foreach (Action a in m_Actions)
                {
                    a.Dispose();
                }
                m_Actions.Clear();
                m_Actions = null;
            }
        }
        public string Name { get { return m_Name; } }
        public int Type { get { return m_Type; } }
        public string MetaData { get { return m_MetaData; } }

        internal void Draw(Graphics g)
        {
            // The text box starts 40 px right of the left edge, leaving room for the icon drawn at
            // Left + 6, and 1 px down; bounds (10,20)-(200,36) give text box (50,21)-(200,36).
            Rectangle text = Rectangle.FromLTRB(m_Rect.Left + 40, m_Rect.Top + 1, m_Rect.Right, m_Rect.Bottom);
            StringFormat format = new StringFormat();
            // Without wrapping, a long name stays on one line and is cut with an ellipsis.
            format.FormatFlags |= StringFormatFlags.NoWrap;
            format.Trimming = StringTrimming.EllipsisCharacter;
            g.DrawString(m_Name, new Font("Arial", 8), new SolidBrush(SystemColors.WindowText), text, format);
            DrawImage(g);
        }

        internal bool Hit(int x, int y)
        {
            // Growing the box by one pixel on every side widens the target; bounds X=10, Width=100
            // accept x from 9 through 110.
            return Rectangle.Inflate(m_Rect, 1, 1).Contains(x, y);
        }

        private void OnImageFrameChanged(Object sender, EventArgs e)
        {
            // Repaints only when the icon has been drawn and the event is attached to an activity
            // that has a process.
            if (!animatedRect.IsEmpty && m_Activity != null && m_Activity.m_Process != null)
                m_Activity.m_Process.Invalidate(animatedRect);
        }

        private void DrawImage(Graphics g)
        {
            animatedRect = new Rectangle(m_Rect.Left + 6, m_Rect.Top, 
                m_Icon.Width, m_Icon.Height);

            // Registers an animatable icon on first draw; later draws fetch the current frame, and
            // a still image is simply drawn.
            if (!_animatedImage && ImageAnimator.CanAnimate(m_Icon))
            {
                ImageAnimator.Animate(m_Icon, OnImageFrameChanged);
                _animatedImage = true;
            }
            else
                if (_animatedImage)
                {
                    ImageAnimator.UpdateFrames(m_Icon);
                }
            
            g.DrawImage(m_Icon, animatedRect.Left, animatedRect.Top);
        }

        #region IHitTest Members

        public IItem HitTest(int x, int y)
        {
            if (Hit(x, y))
                return this;

            return null;
        }

        #endregion
    }

    public class Events : IEvents
    {
        private ArrayList m_Items = new ArrayList();
        internal Events()
        {
        }
        internal void Add(Event ev)
        {
            m_Items.Add(ev);
        }
        /// <summary>
        /// Creates an event with only its name set and appends it to the list.
        /// </summary>
        internal Event Add(int type, int index, string name)
        {
            Event e = new Event();
            e.m_Name = name;
            Add(e);
            return e;
        }
        public IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }
        public int Count { get { return m_Items.Count; } }
        internal void Clear()
        {
            m_Items.Clear();
        }
    }
}
