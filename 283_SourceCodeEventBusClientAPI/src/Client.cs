/*
 * Thin client for the event bus server: each public method sends its arguments to a server method
 * of the same name through RemoteSessionCall on the inherited BaseAPI session and casts the reply.
 * No state is held beyond the constant server class name, so calls can be made in any order once
 * the base session is usable.
 */
namespace SourceCode.EventBus.ClientAPI
{
	public class Client : SourceCode.Hosting.Client.BaseAPI.BaseAPI
	{
		/// <summary>
		/// Server-side class name that every call in this class targets.
		/// </summary>
		const string EVENTBUSSERVER = "SourceCode.EventBus.Server.ClientServerImplimentation";

		public string GetProviderSettings()
		{
			// A string cast passes a null reply through as null.
			return (string)RemoteSessionCall(EVENTBUSSERVER, "GetProviderSettings", null);
		}

		public string GetCustomEventsPerFilter(string filter)
		{
			return (string)RemoteSessionCall(EVENTBUSSERVER, "GetCustomEventsPerFilter", new object[] { filter });
		}

		public string GetCustomEventsPerFilterAllUsers(string filter)
		{
			return (string)RemoteSessionCall(EVENTBUSSERVER, "GetCustomEventsPerFilterAllUsers", new object[] { filter });
		}

		public string GetCustomEventsWithIDs(string ids, string filter)
		{
			return (string)RemoteSessionCall(EVENTBUSSERVER, "GetCustomEventsWithIDs", new object[] { ids, filter });
		}

		public string GetCustomEventsInErrorQueue()
		{
			return (string)RemoteSessionCall(EVENTBUSSERVER, "GetCustomEventsInErrorQueue", null);
		}

		/// <summary>
		/// Unboxing with (bool) throws NullReferenceException if the server replies with null, and
		/// InvalidCastException if it replies with any other type; the same holds for the other
		/// bool methods here.
		/// </summary>
		public bool IsMessageBusListenersEnabled()
		{
			return (bool)RemoteSessionCall(EVENTBUSSERVER, "IsMessageBusListenersEnabled", new object[0]);
		}

		public bool RetryQueueErrorItem(string messageID)
		{
			return (bool)RemoteSessionCall(EVENTBUSSERVER, "RetryQueueErrorItem", new object[] { messageID });
		}

		public void RetryLogCustomEventInstance(int logCustomEventInstanceID)
		{
			// Any reply is discarded; failures surface only as exceptions from RemoteSessionCall.
			RemoteSessionCall(EVENTBUSSERVER, "RetryLogCustomEventInstance", new object[] { logCustomEventInstanceID });
		}

		public bool ChangeCustomEventVersion(int logCustomEventID)
		{
			return (bool)RemoteSessionCall(EVENTBUSSERVER, "ChangeCustomEventVersion", new object[] { logCustomEventID });
		}

		/// <summary>
		/// The argument array must keep this order (context, provider, event name, data), because
		/// it is matched by position to the server method's parameters.
		/// </summary>
		public void QueueMessage(object contextData, string providerID, string eventName, string data)
		{
			RemoteSessionCall(EVENTBUSSERVER, "QueueMessage", new object[] { contextData, providerID, eventName, data });
		}
	}
}
