using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities.Design
{
	/// <summary>
	/// Loads the SmartObject definitions the analyzer resolves against from the server, over the
	/// analyzer's connection. A SmartObject the server does not know comes back as null, which the
	/// resolver reports as not found.
	/// </summary>
	internal sealed class SmartObjectClientProvider : ISmartObjectProvider
	{
		private readonly BaseAPIConnection _connection;
		private SmartObjectClientServer _client;

		public SmartObjectClientProvider(BaseAPIConnection connection)
		{
			_connection = connection;
		}

		private SmartObjectClientServer Client
		{
			get { return _client ?? (_client = new SmartObjectClientServer { Connection = _connection }); }
		}

		public SmartObject GetSmartObject(string name)
		{
			try
			{
				return Client.GetSmartObject(name);
			}
			catch (SmartObjectNotFoundException)
			{
				return null;
			}
		}

		public SmartObject GetSmartObject(Guid guid)
		{
			try
			{
				return Client.GetSmartObject(guid);
			}
			catch (SmartObjectNotFoundException)
			{
				return null;
			}
		}
	}
}
