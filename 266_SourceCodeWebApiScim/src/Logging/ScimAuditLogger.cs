/*
 * Sends audit records of API requests, responses and errors without blocking the caller. Request,
 * Response and Error each build a LogItem, with a correlation ID, URL, serialized payload and
 * defaults for missing fields, and add it to a bounded static queue. A single background worker,
 * started once by the static constructor, takes items in order and passes each to the client from
 * ConnectionClass, retrying with exponential backoff. Items that cannot be queued within the wait,
 * or that fail every attempt, are dropped without an error reaching the caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Security.UserRoleManager.Client;
using SourceCode.Web.Api.Scim.Interfaces;
using System.Diagnostics.Eventing.Reader;

namespace SourceCode.Web.Api.Scim.Logging
{
    public class ScimAuditLogger : IScimAuditLogger
    {
        // Queue + Worker
        private static readonly int MaxQueueSize = ReadInt("ScimAudit.MaxQueueSize", 5000);
        /// <summary>
        /// These values come from appSettings and fall back to the defaults shown when a key is
        /// missing or not an integer. MaxRetries counts total attempts, not retries after the
        /// first.
        /// </summary>
        private static readonly int MaxRetries = ReadInt("ScimAudit.MaxRetries", 3);
        private static readonly int BaseBackoffMs = ReadInt("ScimAudit.BaseBackoffMs", 200);
        private static readonly int MaxBackoffMs = ReadInt("ScimAudit.MaxBackoffMs", 4000);

        /// <summary>
        /// Minified JSON with nulls skipped and no type metadata or reference ids. This is the
        /// shape stored as audit data.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,                // no $type metadata
            NullValueHandling = NullValueHandling.Ignore,            // skip nulls
            ObjectCreationHandling = ObjectCreationHandling.Replace, // don't reuse existing
            MissingMemberHandling = MissingMemberHandling.Ignore,    // tolerate missing
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            DefaultValueHandling = DefaultValueHandling.Include,     // keep default(T) values
            Formatting = Formatting.None,                            // minified JSON
            PreserveReferencesHandling = PreserveReferencesHandling.None
        };


        /// <summary>
        /// The capacity bound makes TryAdd fail instead of growing the queue when the worker falls
        /// behind.
        /// </summary>
        private static readonly BlockingCollection<LogItem> Queue =
            new BlockingCollection<LogItem>(new ConcurrentQueue<LogItem>(), MaxQueueSize);

        /// <summary>
        /// Starts at 0 and becomes 1 when the worker is started, so the compare-exchange below
        /// succeeds only once per process.
        /// </summary>
        private static int _workerStarted; // 0/1 via Interlocked

        static ScimAuditLogger()
        {
            EnsureWorkerStarted();
        }

        private static void EnsureWorkerStarted()
        {
            if (Interlocked.CompareExchange(ref _workerStarted, 1, 0) == 0)
            {
                // Fire-and-forget consumer on a background thread
                Task.Factory.StartNew(Worker, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        /// <summary>
        /// The single consumer keeps audit records in queue order. GetConsumingEnumerable blocks
        /// while the queue is empty, and each item finishes, including its backoff delays, before
        /// the next is taken.
        /// </summary>
        private static async Task Worker()
        {
            // Single consumer for ordering + simplicity
            foreach (var item in Queue.GetConsumingEnumerable())
            {
                await ProcessItemWithRetry(item).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// With the defaults (3, 200, 4000): if the first call fails, attempt becomes 1 and the
        /// worker waits 200 ms. If the second fails, attempt becomes 2 and it waits 400 ms. If the
        /// third fails, attempt becomes 3, which reaches MaxRetries, and the item is dropped after
        /// three calls in total.
        /// </summary>
        private static async Task ProcessItemWithRetry(LogItem item)
        {
            var attempt = 0;
            while (true)
            {
                try
                {
                    var client = ConnectionClass.GetUserRoleManagerClient();
                    client.AddResourceOperationLog(
                        item.CorrelationId,   // Guid
                        item.ProviderInstanceId,  // string
                        item.Type,  // ResourceOperationLog
                        item.Url,
                        item.Data ?? string.Empty, // string
                        item.User ?? string.Empty, // string
                        item.CapturedAtUtc, // DateTime
                        item.OperationName ?? string.Empty, // string
                        item.DurationTime //int

                    );
                    break;
                }
                catch (System.Exception)
                {
                    attempt++;
                    if (attempt >= MaxRetries)
                    {
                       break;
                    }
                    // Doubling from BaseBackoffMs, capped at MaxBackoffMs. With the defaults,
                    // attempt 5 would give min(4000, 3200) = 3200 ms, and attempt 6 would reach
                    // the cap.
                    var delayMs = Math.Min(MaxBackoffMs, BaseBackoffMs * (int)Math.Pow(2, attempt - 1));
                    await Task.Delay(delayMs).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Request, Response and Error differ only in the ResourceOperationLog type they pass to
        /// Enqueue.
        /// </summary>
        public void Request(string providerInstanceId, System.Net.Http.HttpRequestMessage request, string user, object payload, string operationName, System.DateTime timestamp, int? durationTime)
            => Enqueue(UserRoleManagerServer.ResourceOperationLog.Request, providerInstanceId, request, user, payload, operationName, timestamp, durationTime);

        public void Response(string providerInstanceId, System.Net.Http.HttpRequestMessage request, string user, object payload, string operationName, System.DateTime timestamp, int? durationTime)
            => Enqueue(UserRoleManagerServer.ResourceOperationLog.Response, providerInstanceId, request, user, payload, operationName, timestamp, durationTime);

        public void Error(string providerInstanceId, System.Net.Http.HttpRequestMessage request, string user, object payload, string operationName, System.DateTime timestamp, int? durationTime)
            => Enqueue(UserRoleManagerServer.ResourceOperationLog.Error, providerInstanceId, request, user, payload, operationName, timestamp, durationTime);

        // ---- Core enqueue: queue the item and return quickly ----
        private void Enqueue(UserRoleManagerServer.ResourceOperationLog type,
                             string providerInstanceId,
                             System.Net.Http.HttpRequestMessage request,
                             string user,
                             object payload,
                             string operationName,
                             System.DateTime timestamp,
                             int? durationTime)
        {
            // Use the inbound correlation header; generate if missing
            var correlationId = GetOrCreateCorrelationId(request);

            // A null request or null RequestUri gives an empty URL.
            var url = request?.RequestUri?.ToString() ?? string.Empty;

            // Serialize payload safely; string payloads are already text
            var data = SerializeForAudit(payload);

            // Defaults make every field non-null: "Unknown" for a blank user, 0 for a missing
            // duration, and empty strings elsewhere. The timestamp is stored exactly as the caller
            // passed it.
            var item = new LogItem
            {
                Type = type,
                CorrelationId = correlationId,
                ProviderInstanceId = providerInstanceId ?? string.Empty,
                Url = url,
                Data = string.IsNullOrWhiteSpace(data) ? string.Empty : data,
                User = string.IsNullOrWhiteSpace(user) ? "Unknown" : user,
                OperationName = operationName ?? string.Empty,
                CapturedAtUtc = timestamp,
                DurationTime = durationTime ?? 0
            };

            // Zero-latency path: try to enqueue immediately; if at capacity, wait briefly for space, then drop if still full.
            if (!Queue.TryAdd(item))
            {
                // Small bounded wait to smooth bursts without ever touching the DB
                Queue.TryAdd(item, 250);
            }
        }

        // Safe, compact JSON for audit; never throws
        private static string SerializeForAudit(object payload)
        {
            // Null payloads and blank string payloads both produce an empty string. Non-blank
            // strings are stored as they are, without re-serializing.
            if (payload == null) return string.Empty;

            // Bypass serializer for strings that are already JSON or text
            if (payload is string s)
            {
                if (!string.IsNullOrWhiteSpace(s))
                {
                    return s;
                }
                return string.Empty;
            }

            // When serialization throws, a small JSON-like stub naming the payload type and the
            // error message is returned in place of the payload.
            try
            {
                var json = JsonConvert.SerializeObject(payload, JsonSettings);

                return json;
            }
            catch (System.Exception ex)
            {
                // Never break the caller—fallback to a short type/message stub
                return string.Format("{{ \"_auditSerialization\": \"failed\", \"type\": \"{0}\", \"error\": \"{1}\" }}",
                    payload.GetType().FullName,
                    ex.Message);
            }
        }

        // ---------------- Helpers ----------------

        // Uses the inbound X-Correlation-ID header when it holds a GUID; otherwise sets a new one on the request.
        private static Guid GetOrCreateCorrelationId(HttpRequestMessage req)
        {
            // Only the first header value is parsed. A missing header, or a value that is not a
            // GUID, leads to a new ID.
            if (req != null && req.Headers != null
                && req.Headers.TryGetValues("X-Correlation-ID", out var corrVals))
            {
                if (Guid.TryParse(corrVals?.FirstOrDefault(), out var corrId))
                    return corrId;
            }

            var newId = Guid.NewGuid();

            try
            {
                if (req != null && req.Headers != null)
                {
                    // The old value is removed before adding, so an unparseable header is replaced
                    // and the request carries the ID that was logged.
                    req.Headers.Remove("X-Correlation-ID");
                    req.Headers.Add("X-Correlation-ID", newId.ToString());
                }
            }
            catch { /* setting the header is best effort */ }

            return newId;
        }

        /// <summary>
        /// Returns fallback when the key is absent or its value does not parse as an int.
        /// </summary>
        private static int ReadInt(string key, int fallback)
        {
            int v;
            return int.TryParse(ConfigurationManager.AppSettings[key], out v) ? v : fallback;
        }
    }
}
