using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;

namespace SourceCode.ServiceObjectModel.Core.Remoting.Channels.GenuineTcp
{
	/// <summary>
	/// The "gtcp" channel the server and its clients talk over: a TCP channel that answers to
	/// gtcp:// URLs. With a "port" property it listens on that port, else it only sends.
	/// </summary>
	public class GenuineTcpChannel : IChannelSender, IChannelReceiver
	{
		public const string Scheme = "gtcp";

		private readonly TcpChannel _channel;

		public GenuineTcpChannel(IDictionary properties, IClientChannelSinkProvider clientSinkProvider, IServerChannelSinkProvider serverSinkProvider)
		{
			// The caller's dictionary is copied, so forcing the name leaves it unchanged; a null
			// dictionary gives an empty one.
			Hashtable channelProperties = (properties == null) ? new Hashtable() : new Hashtable(properties);
			channelProperties["name"] = Scheme;
			// Clients ask for objects by their gtcp:// URL, which the TCP channel can't parse: the
			// first server sink turns it into the object's URI.
			UriSinkProvider uriSinkProvider = new UriSinkProvider();
			// A binary formatter provider is used when none is given, so UriSinkProvider always
			// has a next provider for CreateSink to call.
			uriSinkProvider.Next = serverSinkProvider ?? new BinaryServerFormatterSinkProvider();
			_channel = new TcpChannel(channelProperties, clientSinkProvider, uriSinkProvider);
		}

		/// <summary>
		/// gtcp://host:port/uri becomes tcp://host:port/uri; other URLs are left as they are.
		/// </summary>
		private static string ToTcpUrl(string url)
		{
			if (url != null && url.StartsWith(Scheme + "://", StringComparison.OrdinalIgnoreCase))
				return "tcp" + url.Substring(Scheme.Length);
			return url;
		}

		public string ChannelName { get { return Scheme; } }

		public int ChannelPriority { get { return _channel.ChannelPriority; } }

		public string Parse(string url, out string objectURI)
		{
			return _channel.Parse(ToTcpUrl(url), out objectURI);
		}

		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			return _channel.CreateMessageSink(ToTcpUrl(url), remoteChannelData, out objectURI);
		}

		public object ChannelData { get { return _channel.ChannelData; } }

		public string[] GetUrlsForUri(string objectURI)
		{
			return _channel.GetUrlsForUri(objectURI);
		}

		public void StartListening(object data)
		{
			_channel.StartListening(data);
		}

		public void StopListening(object data)
		{
			_channel.StopListening(data);
		}

		private class UriSinkProvider : IServerChannelSinkProvider
		{
			public IServerChannelSinkProvider Next { get; set; }

			public void GetChannelData(IChannelDataStore channelData)
			{
			}

			public IServerChannelSink CreateSink(IChannelReceiver channel)
			{
				// Puts UriSink ahead of the chain the next provider builds, so it sees every
				// request first.
				return new UriSink(Next.CreateSink(channel));
			}
		}

		private class UriSink : IServerChannelSink
		{
			private readonly IServerChannelSink _next;

			public UriSink(IServerChannelSink next)
			{
				_next = next;
			}

			public IServerChannelSink NextChannelSink { get { return _next; } }

			public IDictionary Properties { get { return null; } }

			public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, System.IO.Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out System.IO.Stream responseStream)
			{
				string url = requestHeaders[CommonTransportKeys.RequestUri] as string;
				if (url != null && url.StartsWith(Scheme + "://", StringComparison.OrdinalIgnoreCase))
				{
					int path = url.IndexOf('/', Scheme.Length + 3);
					requestHeaders[CommonTransportKeys.RequestUri] = (path < 0) ? string.Empty : url.Substring(path + 1);
				}
				return _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
			}

			public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, System.IO.Stream stream)
			{
			}

			public System.IO.Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
			{
				return null;
			}
		}
	}
}
