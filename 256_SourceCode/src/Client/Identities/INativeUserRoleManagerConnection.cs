/*
 * Disposable connection used to find users: it exposes the locally known users, searches with a
 * dictionary that maps property names to values, and formats usernames. Because it extends
 * IDisposable, callers own its lifetime and should wrap it in a using block.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Client.Identities
{
    public interface INativeUserRoleManagerConnection : IDisposable
    {
        /// <summary>
        /// Locally known items.
        /// </summary>
        /// <remarks>
        /// Only returns users who have pushed in your local CALRELIO Store label.
        /// </remarks>
        IEnumerable<IUser> LocalItems { get; }

        /// <summary>
        /// Finds the users.
        /// </summary>
        /// <param name="searchProperties">The search properties.</param>
        IEnumerable<IUser> FindUsers(IDictionary<string, object> searchProperties);

        /// <summary>
        /// Formats the username in the same format given by CALRELIO
        /// </summary>
        /// <param name="username">The username.</param>
        string FormatUsername(string username);
    }
}
