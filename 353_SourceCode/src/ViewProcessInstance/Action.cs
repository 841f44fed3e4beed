using System;

namespace ViewProcessInstance
{
    /// <summary>
    /// An action offered on an event of the status map.
    /// </summary>
    public class Action : IDisposable
    {
        internal string m_Name = string.Empty;

        public string Name { get { return m_Name; } }

        public void Dispose()
        {
            m_Name = null;
        }
    }
}
