/*
 * Signals a SmartObject configuration problem with a message, and can be restored from serialized
 * data.
 */
using System;
using System.Runtime.Serialization;

namespace SmartObjectService.Web.Exceptions
{
	[Serializable]
	public class SmartObjectConfigurationException : Exception
	{
		public SmartObjectConfigurationException(string message) : base(message)
		{
		}

		protected SmartObjectConfigurationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
