using System.Collections.Generic;
using SourceCode.Workflow.Runtime;
using System;
using System.Collections;
using System.Text;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// List of allowed actions for a destination
    /// </summary>
    public class AllowedActions : IEnumerable
    {
        /// <summary>
        /// Contains and Remove use ordinal, case-sensitive string equality, whatever the parameter
        /// docs say.
        /// </summary>
        internal List<string> m_Items;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public AllowedActions()
        {
            m_Items = new List<string>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Enumerator
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
			return m_Items.GetEnumerator();
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Returns the number of actions
		/// </summary>
		public int Count => m_Items.Count;

		#endregion Properties

		#region Public Methods

		/// <summary>
		/// Converts the allowed actions to a human readable string format
		/// </summary>
		/// <returns></returns>
		public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string action in m_Items)
                sb.Append(action).Append(",");
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1); //remove the trailing ","
                return sb.ToString();
            }
            // Returns null rather than an empty string when there are no actions.
            return null;
        }

        /// <summary>
        /// Add an action to the list.
        /// </summary>
        /// <param name="actionName">Case insensitive name of the action.</param>
        public void Add(string actionName)
        {
            // Duplicates are skipped, so each name is stored at most once.
            if (!m_Items.Contains(actionName))
                m_Items.Add(actionName);
        }

        /// <summary>
        /// Removes an action.
        /// </summary>
        /// <param name="actionName">Case insensitive name of the action.</param>
        public void Remove(string actionName)
        {
            m_Items.Remove(actionName);
        }

        /// <summary>
        /// Determines whether the specified action exists.
        /// </summary>
        /// <param name="actionName">Case insensitive name of the action.</param>
        public bool Contains(string actionName)
        {
            return m_Items.Contains(actionName);
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// Saves to an archive object
        /// </summary>
        internal void Save(ArchiveX ar)
        {
            // Written as a count followed by that many strings; Load reads the same layout.
            ar.AddInt32(m_Items.Count);
            if (m_Items.Count > 0)
            {
                foreach (string action in m_Items)
                    ar.AddString(action);
            }
        }

        /// <summary>
        /// Loads this object from an archive object
        /// </summary>
        internal void Load(ArchiveX ar)
        {
            int cnt = ar.GetInt32();
            for (int i = cnt; i > 0; --i)
            {
                string name = ar.GetString();
                // Names repeated in the message are dropped, the same way Add drops them.
                if (!m_Items.Contains(name))
                    m_Items.Add(name);
            }
        }

		#endregion Internal Methods
	}
}
