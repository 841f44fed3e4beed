/*
 * Turns a directory user into the host's user object. Convert loads the manager when it is missing
 * and parses the principal name. It then sets one Properties entry for each cached user property,
 * resolved by GetValue from the user or the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Graph;
using SourceCode.Azure.ActiveDirectory.GraphClient.Extensions;
using SourceCode.Azure.ActiveDirectory.Models;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Azure.ActiveDirectory
{
    /// <summary>
    /// A directory user as the security label's user: UserID label:principal name, UserName the
    /// principal name, and one property for each key of the user property list.
    /// </summary>
    public class AADUser : IUser
    {
        /// <summary>
        /// Used only to load the manager for users that arrive without one.
        /// </summary>
        private readonly GraphServiceClient _graphConnection;

        public AADUser(GraphServiceClient graphConnection)
        {
            _graphConnection = graphConnection;
            Properties = new Dictionary<string, object>();
        }

        public string UserID { get; set; }

        public string UserName { get; set; }

        public IDictionary<string, object> Properties { get; set; }

        /// <summary>
        /// Takes the user's values; the manager is read from the directory unless the user
        /// already holds it.
        /// </summary>
        public void Convert(User user)
        {
            // Only users with no manager trigger the AddManager call with the directory
            // connection.
            if (user.Manager == null)
                user.AddManager(_graphConnection);
            // Runs before the name is read below, so UserName, UserID and the principal-name
            // property all see the parsed value.
            user.ParseUserPrincipalName();

            UserName = user.UserPrincipalName;
            UserID = new FQName(AADObjectFactory.SecurityLabel, user.UserPrincipalName).FQN;
            // The as cast leaves manager null when the directory object is not a User, and the
            // Manager property is then null.
            User manager = user.Manager as User;
            foreach (AADProperty property in AADObjectFactory.GetCachedAADProperties(AADObjectType.User))
            {
                // Every cached key is set, overwriting any earlier value; a model name GetValue
                // does not know still gets its key, with a null value.
                Properties[property.PropertyKey] = GetValue(property.ModelPropertyName, user, manager);
            }
        }

        /// <summary>
        /// Maps a model property name to a user or manager field; matching is case-sensitive, and
        /// any unlisted name yields null.
        /// </summary>
        private static object GetValue(string modelPropertyName, User user, User manager)
        {
            switch (modelPropertyName)
            {
                case "UserPrincipalName": return user.UserPrincipalName;
                case "ObjectId": return user.Id;
                case "Mail": return user.Mail;
                case "Manager": return manager == null ? null : manager.UserPrincipalName;
                case "FacsimileTelephoneNumber": return user.FaxNumber;
                case "GivenName": return user.GivenName;
                case "Surname": return user.Surname;
                case "DisplayName": return user.DisplayName;
                case "City": return user.City;
                case "Country": return user.Country;
                case "Department": return user.Department;
                case "JobTitle": return user.JobTitle;
                case "PostalCode": return user.PostalCode;
                case "State": return user.State;
                case "StreetAddress": return user.StreetAddress;
                // Only the first business phone is kept; a null or empty list gives null.
                case "TelephoneNumber": return user.BusinessPhones == null ? null : user.BusinessPhones.FirstOrDefault();
                default: return null;
            }
        }
    }
}
