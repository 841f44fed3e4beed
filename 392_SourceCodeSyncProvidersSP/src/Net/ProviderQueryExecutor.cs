/*
 * Runs one change query for a SharePoint site for a provider run. It opens a reliable CSOM context
 * and a REST client with an app-only token. It builds the ChangeLogEntry list and the change token
 * to store for the next run. It also replaces the static ChangedIdentityIndex with the users and
 * groups behind those entries. That index is state shared outside this class and is overwritten on
 * every call. Start, failure and stop are reported to the provider's logger when one is set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Providers.SP.Entities;

namespace SourceCode.Sync.Providers.SP.Net
{
    /// <summary>
    /// Finds what changed in the site since the run's change token. Without a token, or with one
    /// older than the change log keeps, every site user and group counts as changed and the new
    /// token marks the site's present; otherwise the site's change log is read from that token on.
    /// The changed users and groups themselves come from the site's REST service.
    /// </summary>
    internal sealed class ProviderQueryExecutor
    {
        internal Guid EnvironmentId { get; }

        internal ProviderQueryExecutor(Guid environmentId)
        {
            EnvironmentId = environmentId;
        }

        internal async Task<ChangeLogResult> ExecuteQueryAsync(IProviderContext providerContext, bool skipDeleted, CancellationToken cancellationToken)
        {
            // Stays null when anything throws, so the stop log in finally then receives null.
            ChangeLogResult result = null;
            try
            {
                SpoIdentityProvider.Logger?.ExecuteQueryStart(EnvironmentId, providerContext);
                var config = providerContext.ServiceConfig;
                // The two entries name the OAuth resource and audience the app-only token is
                // requested for.
                var accessToken = providerContext.AccessTokenService.GetAppOnlyAccessToken(new Dictionary<string, object>
                {
                    { "oauthresourceid", config.OAuthResourceId },
                    { "oauthresourceaudience", config.OAuthResourceAudience },
                });

                var entries = new List<ChangeLogEntry>();
                var skippedDeletedObjects = false;
                ChangeToken lastChangeToken;
                // The return value of TryParse is not used; only startToken decides between the
                // full read and the incremental read below.
                ChangeTokenParser.TryParse(providerContext.LastChangeTokenString, out ChangeTokenParser startToken);

                // Both clients are disposed when the block ends. The cancellation token, timeout
                // and retry count go to the reliable context.
                using (IReliableSpContext spContext = new ReliableSpContext(config.SiteUrl, accessToken, cancellationToken, config.ServiceTimeoutMilliseconds, config.RetryCount))
                using (ISpHttpClient httpClient = SpHttpClient.CreateNew(providerContext, EnvironmentId))
                {
                    if (startToken == null || startToken.IsExpired(config.ChangeLogRetentionPeriod))
                    {
                        // The site is loaded only so its Id can be put into the new token.
                        Site site = spContext.SpClientContext.Site;
                        spContext.SpClientContext.Load(site, QueryBuilder.GetMinimalSiteRetrievals());
                        spContext.ExecuteQuery(new QueryDetails());
                        // The token is stamped with the current UTC time before users and groups
                        // are read, so changes made during the read fall after it and are picked
                        // up by the next incremental run.
                        lastChangeToken = new ChangeTokenParser(1, ChangeScope.SiteCollection, site.Id, DateTime.UtcNow.Ticks).GetChangeToken();

                        // Each assignment replaces the shared index wholesale; nothing from a
                        // previous run is kept.
                        ChangedIdentityIndex.ChangedUsers = new ConcurrentDictionary<int, SpUser>(await httpClient.GetSiteUsers().ConfigureAwait(false));
                        ChangedIdentityIndex.ChangedGroups = new ConcurrentDictionary<int, SpGroup>(await httpClient.GetSiteGroups().ConfigureAwait(false));
                        entries.AddRange(ChangedIdentityIndex.ChangedUsers.Keys.Select(id => new ChangeLogEntry(id, IdentityType.User, ChangeLogEvent.Changed)));
                        // Groups are marked AllChanged rather than Changed on this path, so their
                        // whole membership is treated as changed.
                        entries.AddRange(ChangedIdentityIndex.ChangedGroups.Keys.Select(id => new ChangeLogEntry(id, IdentityType.Group, ChangeLogEvent.AllChanged)));
                    }
                    else
                    {
                        // The incremental read starts from the stored token and advances it as
                        // changes are read.
                        lastChangeToken = startToken.GetChangeToken();
                        var queryDetails = new QueryDetails { ChangeQuery = QueryBuilder.GetChangeLogQuery(spContext, lastChangeToken) };
                        queryDetails.SiteChanges = spContext.SpClientContext.Site.GetChanges(queryDetails.ChangeQuery);
                        spContext.SpClientContext.Load(queryDetails.SiteChanges);
                        spContext.ExecuteQuery(queryDetails);

                        foreach (Change change in queryDetails.SiteChanges)
                        {
                            // The token moves to the latest change that carries one. If the log
                            // returns no changes, the stored token is kept and the next run reads
                            // from the same point.
                            lastChangeToken = change.ChangeToken ?? lastChangeToken;
                            // DeleteObject maps to Deleted; MemberAdd and MemberDelete map to
                            // MemberChanged; every other change type maps to Changed.
                            var changeLogEvent = change.ChangeType == ChangeType.DeleteObject ? ChangeLogEvent.Deleted
                                : change.ChangeType == ChangeType.MemberAdd || change.ChangeType == ChangeType.MemberDelete ? ChangeLogEvent.MemberChanged
                                : ChangeLogEvent.Changed;
                            // A skipped delete has already advanced the token above, so it is not
                            // read again; the flag tells the caller that deletes were left out.
                            if (skipDeleted && changeLogEvent == ChangeLogEvent.Deleted)
                            {
                                skippedDeletedObjects = true;
                                continue;
                            }

                            // Changes other than user or group changes, and ids of 0 or below, add
                            // no entry, though they still moved the token.
                            switch (change)
                            {
                                case ChangeUser user when user.UserId > 0:
                                    entries.Add(new ChangeLogEntry(user.UserId, IdentityType.User, changeLogEvent));
                                    break;
                                case ChangeGroup group when group.GroupId > 0:
                                    entries.Add(new ChangeLogEntry(group.GroupId, IdentityType.Group, changeLogEvent));
                                    break;
                            }
                        }

                        // The sets remove repeated ids, so a user changed three times is looked up
                        // once; the entries list itself keeps the repeats.
                        var changedUserIds = new HashSet<int>(entries.Where(e => e.IdentityType == IdentityType.User).Select(e => e.PrincipalId));
                        var changedGroupIds = new HashSet<int>(entries.Where(e => e.IdentityType == IdentityType.Group).Select(e => e.PrincipalId));
                        // A REST call is made only when at least one id of that kind changed;
                        // otherwise an empty dictionary stands in.
                        var users = changedUserIds.Count > 0 ? await httpClient.GetSiteUsers().ConfigureAwait(false) : new Dictionary<int, SpUser>();
                        var groups = changedGroupIds.Count > 0 ? await httpClient.GetSiteGroups().ConfigureAwait(false) : new Dictionary<int, SpGroup>();
                        // Only fetched principals whose ids are in the changed set enter the
                        // index, so an id that is no longer on the site has an entry but no index
                        // item.
                        ChangedIdentityIndex.ChangedUsers = new ConcurrentDictionary<int, SpUser>(users.Where(u => changedUserIds.Contains(u.Key)));
                        ChangedIdentityIndex.ChangedGroups = new ConcurrentDictionary<int, SpGroup>(groups.Where(g => changedGroupIds.Contains(g.Key)));
                    }
                }

                // The group and user id sequences are taken from entries and may hold the same id
                // more than once.
                result = new ChangeLogResult(entries, lastChangeToken,
                    entries.Where(e => e.IdentityType == IdentityType.Group).Select(e => e.PrincipalId),
                    entries.Where(e => e.IdentityType == IdentityType.User).Select(e => e.PrincipalId),
                    skippedDeletedObjects);
                return result;
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown unchanged.
                SpoIdentityProvider.Logger?.ExecuteQueryFailed(EnvironmentId, ex);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so every start log is paired with a stop log.
                SpoIdentityProvider.Logger?.ExecuteQueryStop(EnvironmentId, result);
            }
        }
    }
}
