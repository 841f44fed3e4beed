/*
 * Runs a delta query for directory user and group objects, pages through the JSON responses, and
 * writes the resulting identity, property and link instructions to the sync controller.
 * ExecuteDifferentialQueryAsync drives the flow. It builds the first query with BuildVersionClause
 * and BuildStartingDiffQuery, gets a token from AcquireAppOnlyToken, and pages through results
 * using the context's HTTP client. Pages build up in the client's InstructionSetBuilder until a
 * delta link arrives or the configured page cap is hit; the instructions are then written in
 * identity, property, link order and flushed. ParseDeltaLink extracts the deltaLink value that is
 * stored as the resume watermark.
 */
using Newtonsoft.Json;
using SourceCode.Sync.Extensions;
using SourceCode.Sync.Providers.AAD.Clay;
using SourceCode.Sync.Providers.AAD.Config;
using SourceCode.Sync.Providers.AAD.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SourceCode.Sync.Providers.AAD
{
    /// <summary>
    /// Wraps one execution context and one sync context; the per-run flag is reset at the start of
    /// every ExecuteDifferentialQueryAsync call.
    /// </summary>
    internal sealed class AadSyncClient
    {
        private readonly Interfaces.ISyncContext _syncContext;
        private readonly IAadClientLogger _logger;
        /// <summary>
        /// OR-ed across all instruction passes of a run, so once any pass reports skipped deleted
        /// objects it stays true until the next run.
        /// </summary>
        private bool _skippedDeletedObjects;

        internal AadExecutionContext ProviderContext { get; }

        /// <summary>
        /// The context and both of its configs are required and a null sync context throws, but a
        /// null logger falls back to AadClientLogger.Default.
        /// </summary>
        public AadSyncClient(AadExecutionContext providerContext, Interfaces.ISyncContext syncContext, IAadClientLogger syncProviderLogger)
        {
            if (providerContext == null)
                throw new ArgumentNullException(nameof(providerContext));
            if (providerContext.ClientConfig == null)
                throw new ArgumentNullException(nameof(providerContext.ClientConfig));
            if (providerContext.ServiceConfig == null)
                throw new ArgumentNullException(nameof(providerContext.ServiceConfig));

            ProviderContext = providerContext;

            _syncContext = syncContext ?? throw new ArgumentNullException(nameof(syncContext));
            _logger = syncProviderLogger ?? AadClientLogger.Default;
        }

        /// <summary>
        /// Returns counts of what was written: IdentityCount adds one per identity instruction,
        /// PropertyCount adds each instruction's property count, and LinkCount adds one per link
        /// batch. On cancellation the counts so far are still returned.
        /// </summary>
        public async Task<Identity.IdentityProviderSyncResult> ExecuteDifferentialQueryAsync()
        {
            var syncResult = new Identity.IdentityProviderSyncResult()
            {
                IdentityCount = 0,
                LinkCount = 0,
                PropertyCount = 0
            };
            _skippedDeletedObjects = false;
            // Starts at -1 so the first pre-increment yields page 0; the finally block logs
            // pageIndex + 1 as the page count, e.g. three fetched pages leave pageIndex at 2 and
            // log 3.
            var pageIndex = -1;

            var cancelToken = ProviderContext.CancellationToken;
            var repo = _syncContext.Controller;
            var versionClause = BuildVersionClause();
            var queryUri = BuildStartingDiffQuery(ProviderContext, versionClause, "directoryObjects", "$filter=isof('Microsoft.DirectoryServices.User') or isof('Microsoft.DirectoryServices.Group')");
            var skipDeleted = false;
            // The configured value must be a boxed bool, since it is cast directly.
            if (_syncContext.Configuration.TryGetValue("SkipDeleted", out object skip))
                skipDeleted = (bool)skip;

            var moreJsonPagesToBeRetrieved = false;
            int jsonPageCnt = 0;
            // Number of JSON pages fetched before instructions are built and flushed. A configured
            // value is read through ToString and int.TryParse, so "50" gives 50, while an
            // unparsable, zero or negative value keeps the default 1024.
            var jsonMaxPageSize = 1024;
            if (_syncContext.Configuration.TryGetValue("aad.jsonMaxPageSize", out object percValObj))
            {
                var percValStr = percValObj != null ? percValObj.ToString() : null;
                if (int.TryParse(percValStr, out int percValInt) && percValInt > 0)
                {
                    jsonMaxPageSize = percValInt;
                }
            }

            Interfaces.ISyncProviderProgress syncProviderProgress = null;
            if (_syncContext.Dependencies.TryGet<Interfaces.ISyncProviderProgress>(out Interfaces.ISyncProviderProgress progress))
                syncProviderProgress = progress;

            // Shared progress reporter: logs the callback, pushes counts to the optional progress
            // dependency and awaits OnUpdateStatusAsync when one is set.
            Func<AadPageInfo, string, Task> updateSyncProgress = async (AadPageInfo pageInfo, string callbackName) =>
            {
                _logger.InvokeCallbackStart(_syncContext.EnvironmentId, callbackName, pageInfo);
                syncProviderProgress?.UpdateProgress(pageInfo.IdentityCount, pageInfo.PropertyCount, pageInfo.LinkCount, pageInfo.AdditionalInfo);
                if (ProviderContext.OnUpdateStatusAsync != null)
                    await ProviderContext.OnUpdateStatusAsync(pageInfo, cancelToken).ConfigureAwait(false);
                _logger.InvokeCallbackStop(_syncContext.EnvironmentId);
            };

            try
            {
                _logger.ExecuteDifferentialQueryStart(_syncContext.EnvironmentId, queryUri);

                // The token is fetched once and replaced only when a query throws an
                // OAuthException marked ExpiredToken.
                var accessToken = AcquireAppOnlyToken();

                // Disposes the context's HTTP client when this block exits, including on
                // exceptions.
                using (ProviderContext.AadHttpClient)
                {
                    try
                    {
                        // Each pass fetches up to jsonMaxPageSize pages, then builds and writes
                        // their instructions; the pass repeats only while the page cap was the
                        // reason the inner loop stopped.
                        do
                        {
                            moreJsonPagesToBeRetrieved = false;
                            ProviderContext.AadHttpClient.InstructionSetBuilder.Reset();

                            // Ends on cancellation, on a page carrying a delta link, or when the
                            // page cap is reached.
                            while (!cancelToken.IsCancellationRequested)
                            {
                                try
                                {
                                    _logger.ExecuteSyncQueryStart(_syncContext.EnvironmentId, ++pageIndex, queryUri);
                                    await ProviderContext.AadHttpClient.QueryAsync(queryUri, accessToken, cancelToken).ConfigureAwait(false);

                                    var pageInfo = new AadPageInfo(pageIndex, ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink, ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink, syncResult.IdentityCount, syncResult.PropertyCount, syncResult.LinkCount)
                                    {
                                        AdditionalInfo = string.Format(Properties.Resources.NextPageJsonAdditionalInfo, pageIndex)
                                    };
                                    _logger.ExecuteSyncQueryStop(_syncContext.EnvironmentId, pageInfo);

                                    // A delta link marks the final page: the loop stops without
                                    // advancing queryUri or reporting progress for this page.
                                    if (!string.IsNullOrEmpty(ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink))
                                        break;

                                    // NextLink must be absolute or the Uri constructor throws;
                                    // versionClause is appended to it after an '&'.
                                    queryUri = new Uri(ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink + "&" + versionClause, UriKind.Absolute);

                                    // With a cap of 2, page 0 sets the counter to 1 and page 1
                                    // sets it to 2, which ends the pass with
                                    // moreJsonPagesToBeRetrieved true and resets the counter for
                                    // the next pass; progress is not reported for the page that
                                    // hits the cap.
                                    if (++jsonPageCnt == jsonMaxPageSize)
                                    {
                                        moreJsonPagesToBeRetrieved = true;
                                        jsonPageCnt = 0;
                                        break;
                                    }

                                    await updateSyncProgress(pageInfo, "NextPageJson").ConfigureAwait(false);
                                }
                                catch (OAuthException ex)
                                {
                                    // queryUri only advances after a successful query, so
                                    // continuing here retries the same page with a fresh token;
                                    // the index is decremented so the retry reuses it. Any other
                                    // OAuth error propagates.
                                    if (ex.ExpiredToken)
                                    {
                                        accessToken = AcquireAppOnlyToken();
                                        --pageIndex;
                                        continue;
                                    }

                                    throw;
                                }
                            }

                            // If the inner loop stopped because of cancellation, this throws and
                            // the filtered catch below swallows it, leading to the cancel
                            // callback.
                            cancelToken.ThrowIfCancellationRequested();

                            ProviderContext.AadHttpClient.InstructionSetBuilder.BuildSets(skipDeleted);

                            var instructionsCnt = 0;
                            var instructionPageIndex = 0;
                            // Counts every write across the identity, property and link loops of
                            // this pass and reports progress each time the count reaches
                            // repo.PageSize, e.g. with PageSize 100 after the 100th and 200th
                            // writes. Report numbering starts at 1, and a PageSize of 1 or less
                            // reports on every write.
                            Func<Task> updateStatusAsync = async () =>
                            {
                                if (++instructionsCnt >= repo.PageSize)
                                {
                                    var pageInfo = new AadPageInfo(++instructionPageIndex, ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink, ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink, syncResult.IdentityCount, syncResult.PropertyCount, syncResult.LinkCount)
                                    {
                                        AdditionalInfo = string.Format(Properties.Resources.NextPageInstructionAdditionalInfo, instructionPageIndex)
                                    };
                                    await updateSyncProgress(pageInfo, "NextPageInstruction").ConfigureAwait(false);
                                    instructionsCnt = 0;
                                }
                            };

                            _skippedDeletedObjects = _skippedDeletedObjects || ProviderContext.AadHttpClient.InstructionSetBuilder.SkippedDeletedObjects;

                            // Identities are written before properties and links, with a
                            // cancellation check between each group.
                            foreach (var instruction in ProviderContext.AadHttpClient.InstructionSetBuilder.IdentityInstructions)
                            {
                                _logger.WriteInstruction(_syncContext.EnvironmentId, instruction);
                                await repo.WriteAsync(instruction, cancelToken).ConfigureAwait(false);
                                syncResult.IdentityCount += 1;
                                await updateStatusAsync().ConfigureAwait(false);
                            }

                            cancelToken.ThrowIfCancellationRequested();

                            foreach (var instruction in ProviderContext.AadHttpClient.InstructionSetBuilder.PropertyInstructions)
                            {
                                _logger.WriteInstruction(_syncContext.EnvironmentId, instruction);
                                // The property count is added before the write, so it includes an
                                // instruction whose write then throws.
                                syncResult.PropertyCount += instruction.Properties.Count;
                                await repo.WriteAsync(instruction, cancelToken).ConfigureAwait(false);
                                await updateStatusAsync().ConfigureAwait(false);
                            }

                            cancelToken.ThrowIfCancellationRequested();

                            foreach (var instruction in ProviderContext.AadHttpClient.InstructionSetBuilder.LinkInstructions)
                            {
                                // Each batch of linked keys becomes its own LinkInstruction that
                                // copies the key, type, operation, IdentityLinkType and Enabled of
                                // the original; LinkCount counts batches, not keys.
                                foreach (var linkKey in instruction.LinkedKeys.Batch(_syncContext.Controller.BatchSize))
                                {
                                    var link = new Identity.LinkInstruction(instruction.Key, instruction.LinkType, instruction.SyncOperation, linkKey.ToArray())
                                    {
                                        IdentityLinkType = instruction.IdentityLinkType,
                                        Enabled = instruction.Enabled
                                    };

                                    _logger.WriteInstruction(_syncContext.EnvironmentId, link);
                                    await repo.WriteAsync(link, cancelToken).ConfigureAwait(false);
                                    syncResult.LinkCount += 1;
                                    await updateStatusAsync().ConfigureAwait(false);
                                }
                            }

                            cancelToken.ThrowIfCancellationRequested();

                            // Flushed after every pass, so each batch of pages is committed before
                            // the next batch is fetched.
                            await repo.FlushAsync(cancelToken).ConfigureAwait(false);

                            // We have done all the instruction page, check for more json pages:
                            if (moreJsonPagesToBeRetrieved && !string.IsNullOrEmpty(ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink))
                            {
                                // Store the current page NextLink as state so that it can
                                // be used to resume.
                                var watermark = ParseDeltaLink(ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink);
                                // ParseDeltaLink returns an empty string when NextLink has no
                                // deltaLink parameter, so the stored state can be empty. The state
                                // is only set here; FlushSyncStateAsync runs only on the
                                // completion path.
                                repo.SetState(watermark);

                                // The callback gets NextLink in the delta link position, with page
                                // index and all counts set to zero.
                                if (ProviderContext.OnSetWatermarkAsync != null)
                                {
                                    // Note: Hack to apply delta link to identity provider.
                                    var watermarkPageInfo = new AadPageInfo(0, ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink, null, 0, 0, 0);
                                    await ProviderContext.OnSetWatermarkAsync(watermarkPageInfo, cancelToken).ConfigureAwait(false);
                                }
                            }
                        } while (moreJsonPagesToBeRetrieved);
                    }
                    catch (OperationCanceledException) when (cancelToken.IsCancellationRequested)
                    { /* ignore */ }
                    catch (Exception)
                    {
                        // Any other failure propagates unless cancellation was requested, in which
                        // case it is swallowed and the cancel path below runs.
                        if (!cancelToken.IsCancellationRequested)
                            throw;
                    }

                    if (cancelToken.IsCancellationRequested)
                    {
                        if (ProviderContext.OnCancelAsync != null)
                        {
                            var cancelPageInfo = new AadPageInfo(pageIndex, ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink, ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink, syncResult.IdentityCount, syncResult.PropertyCount, syncResult.LinkCount);
                            _logger.InvokeCallbackStart(_syncContext.EnvironmentId, "Cancel", cancelPageInfo);
                            // The cancel callback gets CancellationToken.None so it does not
                            // receive the already-cancelled run token.
                            await ProviderContext.OnCancelAsync(cancelPageInfo, CancellationToken.None).ConfigureAwait(false);
                            _logger.InvokeCallbackStop(_syncContext.EnvironmentId);
                        }
                    }
                    else
                    {
                        // The outer loop without cancellation ends only after a page supplied a
                        // delta link; its deltaLink parameter becomes the final watermark and the
                        // sync state is flushed.
                        if (!string.IsNullOrEmpty(ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink))
                        {
                            var watermark = ParseDeltaLink(ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink);
                            _syncContext.Controller.SetState(watermark);
                            await _syncContext.Controller.FlushSyncStateAsync(cancelToken).ConfigureAwait(false);
                        }

                        if (ProviderContext.OnCompleteAsync != null)
                        {
                            var completePageInfo = new AadPageInfo(pageIndex, ProviderContext.AadHttpClient.InstructionSetBuilder.DeltaLink, ProviderContext.AadHttpClient.InstructionSetBuilder.NextLink, syncResult.IdentityCount, syncResult.PropertyCount, syncResult.LinkCount);
                            _logger.InvokeCallbackStart(_syncContext.EnvironmentId, "Complete", completePageInfo);
                            await ProviderContext.OnCompleteAsync(completePageInfo, cancelToken).ConfigureAwait(false);
                            _logger.InvokeCallbackStop(_syncContext.EnvironmentId);
                        }
                    }
                }

                return syncResult;
            }
            finally
            {
                // Runs on success, cancellation and failure, so the page count is always logged.
                _logger.ExecuteDifferentialQueryStop(_syncContext.EnvironmentId, pageIndex + 1);
            }
        }

        /// <summary>
        /// Uses ServiceConfig.ApiVersion, falling back to AadConstants.Graph.ApiVersion.Key when it
        /// is null or blank; a version V gives "api-version=V".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private string BuildVersionClause()
        {
            var version = ProviderContext?.ServiceConfig?.ApiVersion;
            if (string.IsNullOrWhiteSpace(version))
                version = AadConstants.Graph.ApiVersion.Key;

            return $"api-version={version}";
        }

        /// <summary>
        /// A stored SyncQueryUri takes precedence: it is returned with "&amp;" and the version
        /// clause appended. Otherwise the result is
        /// "resource?versionClause&amp;query&amp;deltaLink=" followed by any $select clause, e.g.
        /// "directoryObjects?api-version=V&amp;$filter=...&amp;deltaLink=". Both results are
        /// relative URIs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Uri BuildStartingDiffQuery(AadExecutionContext providerContext, string versionClause, string resource, string query)
        {
            if (providerContext == null)
                throw new ArgumentNullException(nameof(providerContext));
            if (providerContext.ServiceConfig == null)
                throw new ArgumentNullException(nameof(providerContext.ServiceConfig));
            if (string.IsNullOrWhiteSpace(versionClause))
                throw new ArgumentNullException(nameof(versionClause));
            if (string.IsNullOrWhiteSpace(resource))
                throw new ArgumentNullException(nameof(resource));

            if (providerContext.SyncQueryUri != null)
                return new Uri(providerContext.SyncQueryUri + "&" + versionClause, UriKind.Relative);

            var queryBuilder = StringBuilderCache
              .Acquire(resource.Length + 1 + versionClause.Length + 1)
              .Append(resource)
              .Append('?')
              .Append(versionClause)
              .Append('&');

            if (!string.IsNullOrWhiteSpace(query))
                queryBuilder.Append(query).Append('&');

            // deltaLink is left with an empty value, and AppendRequestProperties may append
            // "&$select=..." after it.
            queryBuilder.Append("deltaLink").Append('=');
            AppendRequestProperties(queryBuilder, providerContext.RequestConfig);

            return new Uri(StringBuilderCache.BuildAndRelease(queryBuilder), UriKind.Relative);
        }

        /// <summary>
        /// Appends nothing when the config is null or both property lists are null or empty.
        /// Otherwise UserProperties {displayName} and GroupProperties {mail} produce
        /// "&amp;$select=User/displayName,Group/mail", with the trailing comma removed.
        /// </summary>
        private static void AppendRequestProperties(StringBuilder queryBuilder, AadRequestConfig requestConfig)
        {
            if (queryBuilder == null)
                throw new ArgumentNullException(nameof(queryBuilder));
            if (requestConfig == null)
                return;

            // A null list makes the lifted comparison null > 0, which is false.
            var addUserProperties = requestConfig.UserProperties?.Count > 0;
            var addGroupProperties = requestConfig.GroupProperties?.Count > 0;
            if (!addUserProperties && !addGroupProperties)
                return;

            queryBuilder.Append("&$select=");

            if (addUserProperties)
            {
                foreach (var userProp in requestConfig.UserProperties)
                    queryBuilder.Append("User/" + userProp + ",");
            }

            if (addGroupProperties)
            {
                foreach (var groupProp in requestConfig.GroupProperties)
                    queryBuilder.Append("Group/" + groupProp + ",");
            }

            // We need to remove the last character if it is a comma
            if (queryBuilder[queryBuilder.Length - 1] == ',')
                queryBuilder.Remove(queryBuilder.Length - 1, 1);
        }

        /// <summary>
        /// Resolves IAccessTokenService from the sync dependencies on every call and passes the
        /// configured resource id and audience as parameters.
        /// </summary>
        private string AcquireAppOnlyToken()
        {
            var clientConfig = ProviderContext.ClientConfig;
            _logger.GetOAuthTokenStart(_syncContext.EnvironmentId, clientConfig.AuthEndpoint, clientConfig.ValidateAuthority.ToString());
            var tokenService = _syncContext.Dependencies.Get<Interfaces.IAccessTokenService>();
            var accessTokenParameters = new Dictionary<string, object>
            {
                { "oauthresourceid", clientConfig.OAuthResourceId },
                { "oauthresourceaudience", clientConfig.OAuthResourceAudience }
            };
            var accessToken = tokenService.GetAppOnlyAccessToken(accessTokenParameters);
            _logger.GetOAuthTokenStop(_syncContext.EnvironmentId);
            return accessToken;
        }

        internal static string ParseDeltaLink(string link)
        {
            var dLink = string.Empty;
            if (!string.IsNullOrWhiteSpace(link))
            {
                var uri = new Uri(link, UriKind.Absolute);
                var qs = System.Web.HttpUtility.ParseQueryString(uri.Query);
                var dLinkKeyValue = qs["deltaLink"];
                if (!string.IsNullOrWhiteSpace(dLinkKeyValue))
                    dLink = dLinkKeyValue;
            }

            return dLink;
        }
    }
}
