/*
 * Abstract root of all filter nodes; each concrete node must supply its own Dispose.
 */
using System;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Client.Filters
{
	#region Filter
	public abstract class Filter : IDisposable
	{		
		#region IDisposable Members
		public abstract void Dispose();
		#endregion
	}
	#endregion
}
