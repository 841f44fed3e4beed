/*
 * Fills in users' Manager by asking Graph synchronously for each user's manager. A not-found
 * response sets the manager to null, and any other service error is rethrown. The collection
 * overload calls the single-user version for each user in turn, so one failure stops the loop and
 * leaves later users untouched. A separate helper rewrites a user's principal name through the
 * shared parsing routine.
 */
#region using

using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Graph;
using SourceCode.Async;

#endregion

namespace SourceCode.Azure.ActiveDirectory.GraphClient.Extensions
{
    public static class UserExtensions
    {
        #region Methods

        public static void AddManager(this User value, GraphServiceClient graphConnection)
        {
            // A null user is skipped before the connection is checked, so a null user with a null
            // connection returns without throwing.
            if( value == null )
            {
                return;
            }

            if( graphConnection == null )
            {
                throw new ArgumentNullException(nameof(graphConnection));
            }

            try
            {
                DirectoryObject manager = AsyncHelper.RunSync(async () => await graphConnection.Users[value.Id].Manager.Request().GetAsync());
                value.Manager = manager;
            }
            catch (ServiceException ex)
            {
                if( ex.StatusCode == HttpStatusCode.NotFound )
                {
                    value.Manager = null;
                }
                else
                {
                    throw;
                }
            }
            catch (AggregateException ex) when (ex.InnerException is ServiceException)
            {
                // When the service error arrives wrapped in an AggregateException, it is unwrapped
                // so that a 404 is handled the same way and other errors are rethrown without the
                // wrapper.
                var thisEx = (ServiceException)ex.InnerException;
                if( thisEx.StatusCode == HttpStatusCode.NotFound )
                {
                    value.Manager = null;
                }
                else
                {
                    throw thisEx;
                }
            }
        }

        public static void AddManager(this IEnumerable<User> values, GraphServiceClient graphConnection)
        {
            if( values == null )
            {
                return;
            }

            foreach (User user in values)
            {
                user.AddManager(graphConnection);
            }
        }

        public static void ParseUserPrincipalName(this User user)
        {
            user.UserPrincipalName = Common.ParseUpn(user.UserPrincipalName);
        }

        #endregion
    }
}
