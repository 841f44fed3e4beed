using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	/// <summary>
	/// ServiceMessages - Provides a cache for messages
	/// </summary>
	public sealed class ServiceMessages : MarshalByRefObject, IEnumerable<ServiceMessage>
	{
		private List<ServiceMessage> _messages;

		/// <summary>
		/// Constructor
		/// </summary>
		public ServiceMessages()
		{
			this._messages = new List<ServiceMessage>();
		}

		#region Public Methods

		/// <summary>
		/// Add a message string to the cache
		/// </summary>
		/// <param name="message">Message string to add</param>
		public void Add(string message)
		{
			this.Add(message, MessageSeverity.Information);
		}

		/// <summary>
		/// Add a message string to the cache
		/// </summary>
		/// <param name="message">Message string to add</param>
		/// <param name="serverity">Serverity of the message</param>s
		public void Add(string message, MessageSeverity serverity)
		{
			this.Add(new ServiceMessage(message, serverity));
		}

		/// <summary>
		/// Add a message string to the cache
		/// </summary>
		/// <param name="message">Message string to add</param>
		/// <param name="serverity">Serverity of the message</param>s
		/// <param name="stackTrace">StackTrace to add to the message, as a wrapped exception.</param>s
		public void Add(string message, MessageSeverity serverity, string stackTrace)
		{
			this.Add(new ServiceMessage(message, serverity, stackTrace));
		}

		/// <summary>
		/// Add a message to the cache
		/// </summary>
		/// <param name="message">Message to add</param>
		public void Add(ServiceMessage message)
		{
			// Add recreates the list if it is null, but the other members use it directly.
			if (this._messages == null)
				this._messages = new List<ServiceMessage>();

			this._messages.Add(message);
		}

		public void Merge(ServiceMessages source)
		{
			// A null source throws NullReferenceException here, unlike InputProperties.Merge,
			// which simply returns.
			this._messages.Merge(source._messages, null);
		}

		/// <summary>
		/// Remove a message from the cache
		/// </summary>
		/// <param name="message">The message to remove</param>
		public void Remove(ServiceMessage message)
		{
			this._messages.Remove(message);
		}

		/// <summary>
		/// Clear the cache
		/// </summary>
		public void Clear()
		{
			this._messages.Clear();
		}

		#endregion

		#region Properties

		/// <summary>
		/// The number of messages in the cache
		/// </summary>
		public int Count
		{
			get { return this._messages.Count; }
		}

		#endregion

		#region IEnumerable<ServiceMessage> Members

		public IEnumerator<ServiceMessage> GetEnumerator()
		{
			return this._messages.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
