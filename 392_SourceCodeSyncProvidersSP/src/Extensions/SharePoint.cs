using SourceCode.Sync.Providers.SP.Entities;
using SourceCode.Sync.Providers.SP.Net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using Microsoft.SharePoint.Client;

namespace SourceCode.Sync.Providers.SP.Extensions
{
    /// <summary>
    /// Static class containing extension methods for the SP entities.
    /// </summary>
    internal static class SharePoint
    {
        /// <summary>
        /// Converts the user to an SpUser entity.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="ignoreGroups">if set to <c>true</c> [ignore groups].</param>
        /// <returns>SpUser.</returns>
        /// <exception cref="ArgumentNullException">user</exception>
        /// <exception cref="ArgumentOutOfRangeException">Id</exception>
        /// <exception cref="ArgumentNullException">
        /// Title
        /// or
        /// LoginName
        /// </exception>
        [ExcludeFromCodeCoverage]
        internal static SpUser ToSpUser(this User user, bool ignoreGroups = false)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Ids of zero or below are rejected, as are an empty Title and LoginName, so every
            // converted user carries these values.
            if (user.Id <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(user.Id));
            }

            if (string.IsNullOrEmpty(user.Title))
            {
                throw new ArgumentNullException(nameof(user.Title));
            }

            if (string.IsNullOrEmpty(user.LoginName))
            {
                throw new ArgumentNullException(nameof(user.LoginName));
            }

            var groups = new List<SpGroup>();
            // Groups are converted with ignoreUsers set to true, and users inside a group use
            // ignoreGroups set to true. This stops the user-to-group-to-user recursion after one
            // level.
            if (!ignoreGroups && user.Groups != null && user.Groups.Any())
            {
                foreach (var group in user.Groups)
                {
                    groups.Add(group.ToSpGroup(true));
                }
            }

            var directoryIdentityType = Equals(user.PrincipalType, Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
                ? (DirectoryIdentityType.User)
                : DirectoryIdentityType.Group;

            return new SpUser(user.Id, user.LoginName, user.Title, user.Email, directoryIdentityType, groups);
        }

        /// <summary>
        /// Converts the group to an SpGroup.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>SpGroup.</returns>
        /// <param name="ignoreUsers">if set to <c>true</c> [ignore users].</param>
        /// <returns>SpGroup.</returns>
        /// <exception cref="ArgumentNullException">
        /// group
        /// or
        /// Title
        /// or
        /// LoginName
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">Id</exception>
        [ExcludeFromCodeCoverage]
        internal static SpGroup ToSpGroup(this Group group, bool ignoreUsers = false)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            if (group.Id <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(group.Id));
            }

            if (string.IsNullOrEmpty(group.Title))
            {
                throw new ArgumentNullException(nameof(group.Title));
            }

            if (string.IsNullOrEmpty(group.LoginName))
            {
                throw new ArgumentNullException(nameof(group.LoginName));
            }

            // An empty list, never null, is passed when users are ignored or absent.
            var spUser = new List<SpUser>();

            if (!ignoreUsers && group.Users != null && group.Users.Any())
            {
                foreach (var user in group.Users)
                {
                    spUser.Add(user.ToSpUser(true));
                }
            }

            return new SpGroup(group.Id, group.LoginName, group.Title, spUser);
        }

        /// <summary>
        /// Executes the query, while retrying this in the event that its being throttled.
        /// </summary>
        /// <param name="context">Sharepoint Context.</param>
        /// <param name="retryCount">How many retry attempts we do before we fail.</param>
        /// <param name="delay">
        /// Our delay in milliseconds for the first attempt, this is multipled by 2^retry attempt, this is
        /// also overriden by the sleepduration a client gives us.
        /// </param>
        /// <exception cref="System.ArgumentException"></exception>
        [ExcludeFromCodeCoverage]
        public static void ExecuteQueryWithIncrementalRetry(
            this ISpClientContext context, QueryDetails queryDetails, int retryCount, int delay)
        {
            // retryAttempts counts only throttled failures. Any other exception is rethrown at
            // once and uses no attempt.
            var retryAttempts = 0;
            var backoffInterval = delay;
            if (retryCount <= 0)
            {
                throw new ArgumentException("Provide a retry count greater than zero.");
            }

            if (delay <= 0)
            {
                throw new ArgumentException("Provide a delay greater than zero.");
            }

            var requestHasBeenThrottled = false;

            // Do while retry attempt is less than retry count
            while (retryAttempts < retryCount)
            {
                try
                {
                    if (requestHasBeenThrottled)
                    {
                        // We need to recreate the query if it has been throttled.
                        if (queryDetails?.ChangeQuery != null)
                        {
                            queryDetails.SiteChanges = context.Site.GetChanges(queryDetails.ChangeQuery);
                            context.Load(queryDetails.SiteChanges);
                        }
                    }

                    context.ExecuteQuery();

                    break;
                }
                catch (WebException webEx)
                {
                    HttpWebResponse response = webEx.Response as HttpWebResponse;
                    if (response != null &&
                        (response.StatusCode == (HttpStatusCode)429
                         || response.StatusCode == HttpStatusCode.ServiceUnavailable))
                    {
                        int sleepDuration;
                        // A numeric Retry-After header replaces the current backoff. The doubling
                        // below then starts from that value, for example Retry-After 3 gives 3000
                        // ms, then 6000 ms for the next wait.
                        if (response.Headers["Retry-After"] != null &&
                            int.TryParse(response.Headers["Retry-After"], out sleepDuration))
                        {
                            // Retry-After is given in seconds.
                            backoffInterval = sleepDuration * 1000;
                        }

                        // There is a wait even before the last attempt is counted, so with
                        // retryCount 3 and delay 500 the waits are 500, 1000 and 2000 ms before
                        // the method gives up.
                        Thread.Sleep(backoffInterval);
                        requestHasBeenThrottled = true;
                        retryAttempts++;

                        // Incrementally add delay
                        backoffInterval = backoffInterval * 2;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            // The loop only exits with retryAttempts equal to retryCount when every attempt was
            // throttled. A success breaks out earlier.
            if (retryAttempts == retryCount)
            {
                throw new MaximumRetryAttemptedException(
                    string.Format(CultureInfo.CurrentCulture, "Maximum retry attempts {0}, has be attempted.", retryCount));
            }
        }
    }
}
