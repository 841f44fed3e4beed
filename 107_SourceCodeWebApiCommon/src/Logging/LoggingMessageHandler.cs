using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Web.Api.Common.Logging
{
	/// <summary>
	/// Outermost handler that emits start/stop trace events for each request, including the
	/// response payload size in UTF-8 bytes.
	/// </summary>
	public class LoggingMessageHandler : DelegatingHandler
	{
		#region Fields
		private readonly Guid _environmentID;

		#endregion

		public LoggingMessageHandler(Guid environmentID)
		{
			_environmentID = environmentID;
		}

		/// <remarks>
		/// We could "improve" (log more) the performance of this handler by leveraging <seealso cref="System.Web.Http.Tracing.ITraceWriter"/>
		///		but haven't settled on a solution at this time.
		/// </remarks>
		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			Requires.NotNull(request, nameof(request));

			IODataLogger logger;
			ODataLoggingScope scope;
			// If anything below the handler throws, this is the what would log it because we're before the IHttpControllerSelector
			logger = new ODataLogger(_environmentID);
			// The start event is raised before the rest of the pipeline runs, so failures further
			// down still happen inside a started scope.
			scope = logger.ExecuteRequestStart(request.RequestUri?.ToString(), request.Method?.ToString());

			// The Content must be read/written async or else the WebAPI stack will not execute the next http handler... So don't use 'content.something' synchronously
			var task = base.SendAsync(request, cancellationToken);
			using (new WebMetrics($"{nameof(LoggingMessageHandler)}.{nameof(SendAsync)}.InterceptResponseForPayloadSizeLogging"))
			{
				// Awaits the response and reads its whole body as a string just to measure it;
				// the timing block records how long that takes.
				HttpResponseMessage result = null;
				string response = null;
				try
				{
					result = task == null ? null : await task.ConfigureAwait(false);
					response = result?.Content == null ? null : await result.Content.ReadAsStringAsync().ConfigureAwait(false);
				}
				finally
				{
					// A null body, or a failure further down, is counted as the byte length of
					// "<NULL>", which is 6.
					logger.ExecuteRequestStop(scope, System.Text.Encoding.UTF8.GetByteCount(response ?? "<NULL>"));
				}
				return result;
			}
		}
	}
}
