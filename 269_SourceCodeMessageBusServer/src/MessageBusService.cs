/*
 * Hosts the message bus as a server service. Init gets a logger and creates the runtime,
 * initializing it before starting asynchronous part composition over the assembly holding
 * ListenerContext. Composition completion is handled in EndComposeParts. Init also registers a
 * token factory for the host. Send turns an IMessage's views into body readers and its attachments
 * into mail attachments, then hands them to the runtime as the primary destination.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Net.Mail;
using System.Reflection;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Server.Extensibility;

namespace SourceCode.MessageBus.Server
{
	[ServiceInterfaceType(typeof(IMessageBusService))]
	public class MessageBusService : IHostableService, IMessageBusService
	{
		private MessageBusRuntime _runtime;
		private Logger _logger;
		private IServiceMarshalling _framework;
		private ITokenFactory _tokenFactory;

		public event ServiceEvent serviceEvent;

		public IMessageDestination PrimaryDestination => _runtime;

		public void SetSessionManager(ISessionManager SessionManager)
		{ }

		public void Init(IServiceMarshalling ServiceMarshalling, IServerMarshaling ServerMarshaling)
		{
			// Uses the host's Logger when one is hosted, otherwise a new Logger.
			_logger = (Logger)ServiceMarshalling.GetHostedService(typeof(Logger).FullName) ?? new Logger();
			try
			{
				_logger.LogMessage(typeof(MessageBusService).FullName, 61001);
				_framework = ServiceMarshalling;
				var containerCatalog = new AssemblyCatalog(typeof(ListenerContext).Assembly);

				_runtime = new MessageBusRuntime();
				// Init runs before composition begins, so the runtime's monitor and config flags
				// exist before imports are satisfied.
				_runtime.Init(ServiceMarshalling, ServerMarshaling);
				_runtime.BeginComposeParts("sourceCode.smartActions.primaryCatalog", EndComposeParts, null, containerCatalog);

				_tokenFactory = new TokenFactory(ServiceMarshalling);
				// The factory is added only when no ITokenFactory is hosted yet, so an existing
				// one is kept.
				if (!ServiceMarshalling.IsServiceHosted(typeof(ITokenFactory).FullName))
					ServiceMarshalling.AddHostedService(typeof(ITokenFactory), _tokenFactory);
			}
			catch (Exception exc)
			{
				_logger.LogExceptionMsg(typeof(MessageBusService).FullName, 61003, new string[] { exc.ToString() }, exc);
			}
		}

		public void Send(IMessage message)
		{
			if (message == null)
				throw new ArgumentNullException(nameof(message));

			var reader = new List<MessageBodyReader>();
			if (message.Views != null)
			{
				foreach (IViewInformation view in message.Views)
				{
					// Each view is read completely into a string and tagged with its content type.
					using (var streamReader = new System.IO.StreamReader(view.Open()))
						reader.Add(new MessageBodyReader(view.ContentType.ToString(), streamReader.ReadToEnd()));
				}
			}

			var attachements = new List<Attachment>();
			try
			{
				if (message.Attachments != null)
				{
					foreach (IAttachmentInformation attachment in message.Attachments)
					{
						attachements.Add(new Attachment(attachment.Open(), attachment.Name, attachment.ContentType.ToString()));
					}
				}

				PrimaryDestination.Send(message.Title, message.GetExtendedInformation<MessageExtendedInformation>(), attachements, reader.ToArray());
			}
			finally
			{
				// Disposing each attachment also releases the stream opened for it, even when
				// sending throws.
				foreach (Attachment attachment in attachements)
					attachment.Dispose();
			}
		}

		/// <summary>
		/// Completes the composition started in Init, logging either success or the exception.
		/// </summary>
		private void EndComposeParts(IAsyncResult result)
		{
			try
			{
				CompositionExtensions.EndComposeParts(result);
				_logger.LogMessage(typeof(MessageBusService).FullName, 61002);
			}
			catch (Exception exc)
			{
				_logger.LogExceptionMsg(typeof(MessageBusService).FullName, 61003, new string[] { exc.ToString() }, exc);
			}
		}

		public void Unload()
		{
		}
	}
}
