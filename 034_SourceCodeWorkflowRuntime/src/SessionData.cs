using System;
using System.Collections.Generic;

namespace SourceCode.Workflow.Runtime
{
	/// <summary>
	/// Named values kept for one connection; a name never set reads as null.
	/// </summary>
	public class SessionData : MarshalByRefObject
	{
		private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

		public object this[string name]
		{
			get
			{
				lock (m_Values)
				{
					object value;
					return m_Values.TryGetValue(name, out value) ? value : null;
				}
			}
			set
			{
				lock (m_Values)
				{
					m_Values[name] = value;
				}
			}
		}
	}
}
