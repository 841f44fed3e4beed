/*
 * Runs the message bus on the host server. Messages come in through origins, go through listeners
 * in priority order, and replies or new messages go out through destinations. A server monitor
 * drives the lifecycle. Allocation starts the origins, deallocation stops them, and the running
 * state together with composed imports triggers one-time event bus setup. Shared flags read from
 * app and host configuration decide whether listeners run and whether EWS origins and destinations
 * are used alongside MS Graph. A config-change hook can switch those origins on or off later.
 * Outgoing addresses are resolved through EventBusInterop, after the sender name is made sure to
 * exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Configuration;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using SourceCode.ComponentModel.Composition.Extension;
using SourceCode.Configuration;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.MessageBus.Configuration;
using SourceCode.Security.OAuth.Common;
using SourceCode.Server.Extensibility;

namespace SourceCode.MessageBus.Server
{
	internal class IMessageListenerMetadataComparer : IComparer<IMessageListenerMetadata>
	{
		public static readonly IMessageListenerMetadataComparer Instance = new IMessageListenerMetadataComparer();

		/// <summary>
		/// Null sorts before any listener, and lower Priority values sort first. Two distinct
		/// listeners with equal Priority are ordered by their identity hash codes.
		/// </summary>
		public int Compare(IMessageListenerMetadata x, IMessageListenerMetadata y)
		{
			if (x == null && y == null)
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;
			int result = x.Priority.CompareTo(y.Priority);
			if (result == 0 && !ReferenceEquals(x, y))
				result = RuntimeHelpers.GetHashCode(x).CompareTo(RuntimeHelpers.GetHashCode(y));
			// Distinct listeners whose priority and identity hash both tie still get 1 and never
			// 0. Because of this, SortedList.Add never treats them as a duplicate key and does not
			// throw.
			return (result == 0 && !ReferenceEquals(x, y)) ? 1 : result;
		}
	}

	[ServiceExport(typeof(MessageBusRuntime))]
	[Export("Primary", typeof(IMessageDestination))]
	public class MessageBusRuntime : IPartImportsSatisfiedNotification, IMessageDestination
	{
		/// <summary>
		/// Log message id used when maintenance mode skips initialization.
		/// </summary>
		private const int ServiceNotStarted = 1061;
		/// <summary>
		/// Kept sorted by listener priority, so messages go to listeners from the lowest Priority
		/// value up. The comparer keeps two distinct listeners with equal Priority as separate keys.
		/// </summary>
		SortedList<IMessageListenerMetadata, IMessageListener> _listeners = new SortedList<IMessageListenerMetadata, IMessageListener>(IMessageListenerMetadataComparer.Instance);
		/// <summary>
		/// Maps each authentication provider label to the names of the user properties its identity
		/// query returned. The value is null when that query failed. The map is handed to
		/// EventBusInterop.Initialize.
		/// </summary>
		Dictionary<string, string[]> _allProperties = new Dictionary<string, string[]>();
		[ImportMany(typeof(IMessageOrigin))]
		IEnumerable<Lazy<IMessageOrigin, IMessageOriginMetadata>> _origins;
		[ImportMany(typeof(IMessageDestination))]
		IEnumerable<IMessageDestination> _destinations;
		[ImportMany(typeof(IMessageListener))]
		IEnumerable<Lazy<IMessageListener, IMessageListenerMetadata>> _listenerParts;
		[Import(typeof(MessageParameterFormatter))]
		MessageParameterFormatter _formatter;
		[Import(typeof(CompositionContainer))]
		CompositionContainer _container;
		[Import(typeof(ILoggingService))]
		ILoggingService _logging;
		[Import(typeof(IServerMarshaling))]
		IServerMarshaling _svrM;
		[Import(typeof(IServiceMarshalling))]
		IServiceMarshalling _svcM;
		IIdentityService _idSvc;
		MessageConfigurationElement _errorElement;
		MessageConfigurationElement _noAction;
		string _smartActionFQN = string.Empty;
		ServerMonitor _monitor;
		bool _importsIsSatisfied;
		bool _serverIsRunning;
		bool _serverIsAllocated;
		bool _originsStarted;
		/// <summary>
		/// Used as 0 or 1 with Interlocked, so event bus setup runs at most once.
		/// </summary>
		int _isInitialized;
		bool _listenersEnabled;

		bool _msGraphListenersEnabled;
		bool _allowEWSWithMSGraph;
		bool _ewsEnabled = true;
		List<ConnectionInformation> _connections = new List<ConnectionInformation>();

		public MessageBusRuntime()
		{ }

		/// <summary>
		/// With the maintenance variable set to "1", it returns before the monitor is created, so
		/// no lifecycle events are ever handled.
		/// </summary>
		public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
		{
			// Host server maintenance mode: defer all initialization until the service is restarted.
			if (Environment.GetEnvironmentVariable("K2_HOSTSERVER_MAINTENANCE") == "1")
			{
				_logging.Log<MessageBusRuntime>(ServiceNotStarted, "MessageBus");
				return;
			}

			_monitor = new ServerMonitor(serviceMarshalling);
			_monitor.ThisServerRunning += _monitor_ThisServerRunning;
			_monitor.ThisServerDeallocated += _monitor_ThisServerDeallocated;

			_ewsEnabled = true;
			_msGraphListenersEnabled = false;

			_listenersEnabled = MessageBusConfigurationSectionGroup.Instance.System.EnableListeners;
			_smartActionFQN = MessageBusConfigurationSectionGroup.Instance.System.Self;
			// The _svcM import may still be null here, so UpdateFromConfig falls back to the
			// marshalling passed in.
			UpdateFromConfig(serviceMarshalling);

			ConfigEventing.ConfigChanged += OnConfigChanged;
			// Subscribed last, after the listener and MS Graph flags above have been set, because
			// the allocation handler reads them.
			_monitor.ThisServerAllocated += _monitor_ThisServerAllocated;
		}

		void InitEventBusInterop()
		{
			// Both callers, OnImportsSatisfied and the running handler, reach this point. The
			// check needs imports composed and the server running, and CompareExchange lets only
			// the first caller proceed. After a failure the flag stays 1, so setup is not retried.
			if (_importsIsSatisfied && _serverIsRunning && Interlocked.CompareExchange(ref _isInitialized, 1, 0) == 0)
			{
				try
				{
					_idSvc = (IIdentityService)_svcM.GetHostedService(typeof(IIdentityService));
					var security = _svcM.GetSecurityManagerContext();

					foreach (string label in security.ListAllAuthenticationProviderLabels())
					{
						try
						{
							_allProperties[label] = ((IDictionary<string, object>)_idSvc.QueryUserProperties(label)).Keys.ToArray();
						}
						catch (Exception exc)
						{
							// A provider whose property query throws is still recorded, with null,
							// so one failing provider does not stop the others.
							_allProperties[label] = null;
							_logging.Log<MessageBusRuntime>(64005, label, exc.Message);
						}
					}

					EventBusInterop.Initialize(this, _container, _allProperties, _idSvc, security, _logging);
				}
				catch (Exception exc)
				{
					_logging.Log<MessageBusRuntime>(61017, exc, exc.ToString());
				}
			}
		}

		void _monitor_ThisServerRunning(object sender, EventArgs e)
		{
			// With no listeners composed, the monitor is not started and the event bus is never
			// initialized.
			if (_listeners.Any())
			{
				_monitor.Start();
				_serverIsRunning = true;
				InitEventBusInterop();
			}
		}

		void _monitor_ThisServerAllocated(object sender, EventArgs e)
		{
			_logging.Log<MessageBusRuntime>(61014);
			_serverIsAllocated = true;
			if (_listenersEnabled)
			{
				// A missing or unparseable setting leaves the flag false, so EWS is then turned
				// off whenever MS Graph listeners are on.
				bool.TryParse(ConfigurationManager.AppSettings["AllowEWSWithMSGraph"], out _allowEWSWithMSGraph);
				if (_msGraphListenersEnabled && !_allowEWSWithMSGraph)
				{
					_ewsEnabled = false;
				}
				else
				{
					_ewsEnabled = true;
				}

				_connections = new List<ConnectionInformation>(ConfigurationManager.ConnectionStrings.Count);
				foreach (ConnectionStringSettings settings in ConfigurationManager.ConnectionStrings)
				{
					// Connection string names have the form type:name and are split only at the
					// first colon. For example, "A:B:C" gives "A" and "B:C", and the part after
					// the colon is passed first. Names without a colon are skipped.
					string[] keys = settings.Name.Split(new[] { ':' }, 2);
					if (keys.Length == 2)
					{
						_connections.Add(new ConnectionInformation(keys[1], keys[0], settings.ConnectionString));
					}
				}
				foreach (Lazy<IMessageOrigin, IMessageOriginMetadata> item in _origins)
				{
					bool startOrigin = true;
					if (item.Value.GetType().Name.Contains("ExchangeWebServicesOrigin") && !_ewsEnabled)
					{
						startOrigin = false;
					}

					if (startOrigin)
					{
						item.Value.MessageReceived += Origin_MessageReceived;
						// Each origin gets only the connections whose type equals its metadata
						// ConnectionType. An origin with null ConnectionType gets none.
						item.Value.Start(_connections.Where(x => x.ConnectionType == item.Metadata.ConnectionType && item.Metadata.ConnectionType != null));
					}
				}
				_originsStarted = true;
			}
		}

		void _monitor_ThisServerDeallocated(object sender, EventArgs e)
		{
			_logging.Log<MessageBusRuntime>(61016);
			_serverIsAllocated = false;
			// Every origin is unsubscribed and stopped here, including EWS origins that were never
			// started.
			foreach (Lazy<IMessageOrigin, IMessageOriginMetadata> item in _origins)
			{
				item.Value.MessageReceived -= Origin_MessageReceived;
				item.Value.Stop();
			}
			_originsStarted = false;
		}

		void Origin_MessageReceived(object sender, MessageReceivedEventArgs e)
		{
			if (e.Message != null)
			{
				// The static event is subscribed only while this message is handled, so extended
				// information created meanwhile gets its addresses resolved. It is removed again
				// in finally.
				MessageExtendedInformation.MessageExtendedInformationCreated += MessageExtendedInformation_MessageExtendedInformationCreated;
				MessageExtendedInformation eInfo = e.Message.GetExtendedInformation<MessageExtendedInformation>();
				AlternativeCollection[] candidates = EventBusInterop.ResolveCandidates(eInfo.FromAddress);
				var listenerContext = new ListenerContext(e, candidates);
				if (candidates.Length > 1)
					_logging.Log<MessageBusRuntime>(61015, string.Join(", ", candidates.Select(x => x["Fqn"]).ToArray()));
				try
				{
					_logging.Log<MessageBusRuntime>(61008, e.Message.Title);
					// Listeners run in ascending Priority order.
					foreach (KeyValuePair<IMessageListenerMetadata, IMessageListener> kv in _listeners)
					{
						try
						{
							var action = kv.Value.MessageReceived(listenerContext);
							if (action == ContinuationAction.Break)
							{
								_logging.Log<MessageBusRuntime>(61009, e.Message.Title);
								// On Break, handling stops without Commit being called here and
								// without any unhandled-message reply.
								return;
							}
						}
						catch (Exception exc)
						{
							_logging.Log<MessageBusRuntime>(61006, exc, e.Message.Title, exc.ToString());
							// On the first listener exception, an error reply is optionally sent
							// to the inverted addresses. The message is committed and no further
							// listeners run.
							if (_errorElement.IsEnabled)
							{
								listenerContext.Exception = exc;
								var eExtended = eInfo.Invert(null);
								MessageBodyReader errorReader = _formatter.Format(listenerContext, _errorElement);
								((IMessageDestination)this).ReplyTo(e.Message, errorReader, eExtended);
							}
							e.Commit();
							return;
						}
					}

					_logging.Log<MessageBusRuntime>(61010, e.Message.Title);
					// Every listener returned something other than Break, so the message is
					// committed and the configured unhandled reply is optionally sent.
					e.Commit();
					if (_noAction.IsEnabled)
					{
						var eExtended = e.Message.GetExtendedInformation<MessageExtendedInformation>().Invert(null);
						MessageBodyReader noActionReader = _formatter.Format(listenerContext, _noAction);
						((IMessageDestination)this).ReplyTo(e.Message, noActionReader, eExtended);
					}
				}
				finally
				{
					MessageExtendedInformation.MessageExtendedInformationCreated -= MessageExtendedInformation_MessageExtendedInformationCreated;
				}
			}
		}

		internal void MessageExtendedInformation_MessageExtendedInformationCreated(object sender, MessageExtendedInformationEventArgs e)
		{
			// The sender must resolve successfully, while recipients are resolved without that
			// requirement.
			Resolve(e.MessageExtendedInformation.FromAddress, true);
			foreach (var alt in e.MessageExtendedInformation.ToAddress)
			{
				Resolve(alt, false);
			}
		}

		void IPartImportsSatisfiedNotification.OnImportsSatisfied()
		{
			foreach (Lazy<IMessageListener, IMessageListenerMetadata> listenerPart in _listenerParts)
			{
				// This cannot throw for equal priorities, because the comparer never returns 0 for
				// distinct metadata objects.
				_listeners.Add(listenerPart.Metadata, listenerPart.Value);
			}
			_noAction = MessageBusConfigurationSectionGroup.Instance.Messages.Unhandled;
			_errorElement = MessageBusConfigurationSectionGroup.Instance.Messages.Error;
			_importsIsSatisfied = true;
			InitEventBusInterop();
		}

		void OnConfigChanged(List<string> variableTokens)
		{
			if (variableTokens.Contains("[ExchangeMSGraphEnableListener]", StringComparer.OrdinalIgnoreCase) || variableTokens.Contains("[ExchangeMSGraphSmartActionFQN]", StringComparer.OrdinalIgnoreCase))
			{
				// Either watched token reloads both the listener flags and the smart action FQN.
				UpdateFromConfig();
			}
			if (variableTokens.Contains("[ExchangeMSGraphEnableListener]", StringComparer.OrdinalIgnoreCase))
			{
				// Origins are switched only while this server is allocated. Otherwise the next
				// allocation applies the new flags.
				if (_serverIsAllocated)
				{
					CheckEWSOrigin();
					CheckMSGraphStarted();
				}
			}
		}

		void UpdateFromConfig(IServiceMarshalling serviceMarshalling = null)
		{
			if (_svcM != null)
			{
				serviceMarshalling = _svcM;
			}
			// The host value is parsed into both flags. A value that is not a boolean sets both to
			// false, because TryParse outputs false on failure.
			string configValue = serviceMarshalling.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphEnableListener]");
			if (!String.IsNullOrEmpty(configValue))
			{
				bool.TryParse(configValue, out _msGraphListenersEnabled);
				bool.TryParse(configValue, out _listenersEnabled);
			}
			else
			{
				_msGraphListenersEnabled = false;
				_listenersEnabled = MessageBusConfigurationSectionGroup.Instance.System.EnableListeners;
			}

			string swfaValue = serviceMarshalling.GetSecurityManagerContext().GetHostServerConfigurationValue("[ExchangeMSGraphSmartActionFQN]");
			if (!String.IsNullOrEmpty(swfaValue))
			{
				_smartActionFQN = swfaValue;
			}
			else
			{
				_smartActionFQN = MessageBusConfigurationSectionGroup.Instance.System.Self;
			}
		}

		void CheckEWSOrigin()
		{
			// When EWS may coexist with MS Graph, EWS origins are left exactly as they are.
			if (_allowEWSWithMSGraph)
			{
				return;
			}

			// Here _allowEWSWithMSGraph is always false, so EWS ends up enabled exactly when MS
			// Graph listeners are off.
			if (_msGraphListenersEnabled && !_allowEWSWithMSGraph)
			{
				_ewsEnabled = false;
			}
			else
			{
				_ewsEnabled = true;
			}

			foreach (Lazy<IMessageOrigin, IMessageOriginMetadata> item in _origins)
			{
				// Origins are matched by type name, and only those whose name contains
				// ExchangeWebServicesOrigin are started or stopped.
				if (item.Value.GetType().Name.Contains("ExchangeWebServicesOrigin"))
				{
					bool startOrigin = true;
					if (!_ewsEnabled)
					{
						startOrigin = false;
					}

					if (startOrigin && _serverIsAllocated)
					{
						item.Value.MessageReceived += Origin_MessageReceived;
						item.Value.Start(_connections.Where(x => x.ConnectionType == item.Metadata.ConnectionType && item.Metadata.ConnectionType != null));
					}
					else
					{
						item.Value.MessageReceived -= Origin_MessageReceived;
						item.Value.Stop();
					}
				}
			}
		}
		void CheckMSGraphStarted()
		{
			if (_listenersEnabled)
			{
				// This starts MsGraph origins only when no origins have been started since the
				// last allocation or deallocation. It then marks origins as started.
				if (_serverIsAllocated && !_originsStarted)
				{
					_originsStarted = true;
					foreach (Lazy<IMessageOrigin, IMessageOriginMetadata> item in _origins)
					{
						if (item.Value.GetType().Name.Contains("MsGraphOrigin"))
						{
							item.Value.MessageReceived += Origin_MessageReceived;
							item.Value.Start(_connections.Where(x => x.ConnectionType == item.Metadata.ConnectionType && item.Metadata.ConnectionType != null));
						}
					}
				}
			}
		}

		void EnsureSelf()
		{
			// When no FQN is configured, the calling thread blocks, polling once a second until a
			// default server session exists. That session's primary credential FQN is then used.
			if (String.IsNullOrEmpty(this._smartActionFQN))
			{
				_logging.Log<MessageBusRuntime>(61013);
				while (String.IsNullOrEmpty(_svcM.GetSecurityManagerContext().GetDefaultServerSession()))
				{
					Thread.Sleep(1000);
				}
				_smartActionFQN = _svcM.GetSecurityManagerContext().GetSessionPrimaryCredentials(_svcM.GetSecurityManagerContext().GetDefaultServerSession()).FullyQualifiedName.FQN;
			}
		}

		internal void Resolve(AlternativeCollection alt, bool successRequired)
		{
			// The sender FQN is filled before every resolution.
			EnsureSelf();
			EventBusInterop.Resolve(alt, successRequired);
		}

		bool IMessageDestination.ReplyTo(IMessage message, MessageBodyReader reply, MessageExtendedInformation extended)
		{
			try
			{
				bool result = false;

				// For non-system messages with listeners enabled, any given sender is replaced by
				// this server's own FQN.
				if (_listenersEnabled && (extended.Options & MessageOption.SystemMessage) != MessageOption.SystemMessage)
				{
					EnsureSelf();
					extended.FromAddress.Clear();
					extended.FromAddress.Add("Fqn", this._smartActionFQN);
				}

				Resolve(extended.FromAddress, false);
				foreach (var alt in extended.ToAddress)
					Resolve(alt, false);

				MessageExtendedInformation eExtended;
				if (_listenersEnabled)
				{
					eExtended = new MessageExtendedInformation();
					// Recipients matching the server's own FQN (case-insensitive) are dropped, so
					// replies are not addressed back to this server.
					eExtended.Initialize(message, extended.FromAddress, extended.ToAddress.Where(x => !x.AlternativeValueExists("Fqn", this._smartActionFQN, StringComparison.OrdinalIgnoreCase)).ToArray());
				}
				else
				{
					eExtended = extended;
				}

				foreach (IMessageDestination destination in _destinations)
				{
					bool destinationAllowed = true;

					// EWS destinations are skipped while EWS is disabled. The reply counts as sent
					// if at least one destination accepts it.
					if (destination.GetType().Name.Contains("EwsMessageDestination") && !_ewsEnabled)
					{
						destinationAllowed = false;
					}

					if (destinationAllowed && destination.ReplyTo(message, reply, eExtended))
					{
						result = true;
					}
				}

				if (!result)
					throw new Exception(string.Format(Properties.Resources.NoDestinations, message.Title));

				return true;
			}
			catch (Exception exc)
			{
				_logging.Log<MessageBusRuntime>(61007, exc, message.Title, exc.ToString());
			}

			return false;
		}

		/// <summary>
		/// Follows the same sender replacement, resolution, self-filtering and EWS skipping as
		/// ReplyTo, but calls Send on each destination. It returns false when none accepts or any
		/// step throws.
		/// </summary>
		bool IMessageDestination.Send(string title, MessageExtendedInformation extended, IEnumerable<System.Net.Mail.Attachment> attachments, params MessageBodyReader[] messageBodies)
		{
			try
			{
				bool result = false;

				if (_listenersEnabled && (extended.Options & MessageOption.SystemMessage) != MessageOption.SystemMessage)
				{
					EnsureSelf();
					extended.FromAddress.Clear();
					extended.FromAddress.Add("Fqn", this._smartActionFQN);
				}

				Resolve(extended.FromAddress, false);
				foreach (var alt in extended.ToAddress)
					Resolve(alt, false);

				MessageExtendedInformation eExtended;
				if (_listenersEnabled)
				{
					eExtended = new MessageExtendedInformation();
					eExtended.Initialize(extended.Message, extended.FromAddress, extended.ToAddress.Where(x => !x.AlternativeValueExists("Fqn", this._smartActionFQN, StringComparison.OrdinalIgnoreCase)).ToArray());
				}
				else
				{
					eExtended = extended;
				}

				foreach (IMessageDestination destination in _destinations)
				{
					bool destinationAllowed = true;

					if (destination.GetType().Name.Contains("EwsMessageDestination") && !_ewsEnabled)
					{
						destinationAllowed = false;
					}

					if (destinationAllowed && destination.Send(title, eExtended, attachments, messageBodies))
					{
						result = true;
					}
				}

				if (!result)
					throw new Exception(string.Format(Properties.Resources.NoDestinations, title));

				return true;
			}
			catch (Exception exc)
			{
				_logging.Log<MessageBusRuntime>(61007, exc, title, exc.ToString());
			}

			return false;
		}
	}
}
