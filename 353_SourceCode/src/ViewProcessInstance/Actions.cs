using System.Collections;

namespace ViewProcessInstance
{
    /// <summary>
    /// The actions offered on an event of the status map.
    /// </summary>
    public class Actions : IActions
    {
        private ArrayList m_Items = new ArrayList();

        internal void Add(Action action)
        {
            m_Items.Add(action);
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
