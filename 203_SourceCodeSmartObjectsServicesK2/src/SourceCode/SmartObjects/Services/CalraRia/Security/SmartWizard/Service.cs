#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.WebDesigner.Management;

#endregion

namespace SourceCode.SmartObjects.Services.K2Management.Security.SmartWizard
{
    using SourceCode.SmartObjects.Services.Endpoints.Common;

    /// <summary>
    ///     Represents the Security Management Service using
    ///     the SourceCode.WebDesigner.Management library
    ///     to perform all the operations.
    /// </summary>
    public class ManagementService : K2ManagementServer<WebDesignerManagementServer>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ManagementService" /> class.
        /// </summary>
        /// <param name="brokerBase">Instance of the broker base class.</param>
        public ManagementService(BrokerBase brokerBase)
            : base(brokerBase)
        {
        }
        /// <summary>
        ///     Deletes an event restricted user.
        /// </summary>
        /// <param name="Users">User to be deleted.</param>
        /// <returns>A bool, true if successful otherwise false.</returns>
        public bool DeleteEventRestrictedUser(ProcessWizardUser[] Users)
        {
            // A null array is rejected before any deletion is attempted.
            if (Users == null)
            {
                throw new ArgumentNullException(nameof(Users));
            }

            foreach (ProcessWizardUser user in Users)
            {
                // Each user is deleted in a separate server call on its own connection. If a call
                // throws, deletions already made stay in place.
                this.ExecuteFrameworkMethod("DeleteEventRestrictionUser", user.Id, user.FQN);
            }

            // True is returned whenever no call threw; the server results are not checked.
            return true;
        }
        /// <summary>
        ///     Gets all restricted wizard users.
        /// </summary>
        /// <returns>An array of ProcessWizardUser.</returns>
        public ProcessWizardUser[] GetAllRestrictedWizardsUsers() => ProcessWizardUser.GetEnumerable((this.ExecuteFrameworkMethod("GetAllRestrictedWizardUsers") as WebDesigner.Framework.Forms.ProcessWizardUser[]).EmptyIfNull()).ToArray();
        /// <summary>
        ///     Gets all wizards.
        /// </summary>
        /// <returns>An array of ProcessWizardExtended.</returns>
        public ProcessWizardExtended[] GetAllWizards() => ProcessWizardExtended.GetEnumerable((this.ExecuteFrameworkMethod("GetAllWizards") as WebDesigner.Framework.Forms.ProcessWizardExtended[]).EmptyIfNull()).ToArray();
        /// <summary>
        ///     Gets all restricted wizards.
        /// </summary>
        /// <returns>An array of ProcessWizardExtended.</returns>
        public ProcessWizardExtended[] GetRestrictedWizards() => ProcessWizardExtended.GetEnumerable((this.ExecuteFrameworkMethod("GetRestrictedWizards") as WebDesigner.Framework.Forms.ProcessWizardExtended[]).EmptyIfNull()).ToArray();
        /// <summary>
        ///     Gets restricted wizard users.
        /// </summary>
        /// <param name="Id">Id of the restricted wizard user to return.</param>
        /// <returns>An array of ProcessWizardUser.</returns>
        public ProcessWizardUser[] GetRestrictedWizardUsers(int Id) => ProcessWizardUser.GetEnumerable((this.ExecuteFrameworkMethod("GetRestrictedWizardUsers", Id) as WebDesigner.Framework.Forms.ProcessWizardUser[]).EmptyIfNull()).ToArray();
        /// <summary>
        ///     Gets all unrestricted wizards.
        /// </summary>
        /// <returns>An array of ProcessWizardExtended.</returns>
        public ProcessWizardExtended[] GetUnRestrictedWizards() => ProcessWizardExtended.GetEnumerable((this.ExecuteFrameworkMethod("GetUnRestrictedWizards") as WebDesigner.Framework.Forms.ProcessWizardExtended[]).EmptyIfNull()).ToArray();
        /// <summary>
        ///     Saves the passed in wizard restrictions.
        /// </summary>
        /// <param name="Id">Id of the wizard to update.</param>
        /// <param name="Users">Array of restricted wizard users to update.</param>
        /// <returns>Bool, true if successful otherwise false.</returns>
        public bool SaveWizardRestrictions(int Id, ProcessWizardUser[] Users)
        {
            // Users already restricted for this wizard are kept and the passed-in users are added
            // to them, so this method never removes a restriction.
            List<ProcessWizardUser> users = this.GetRestrictedWizardUsers(Id).ToList();

            foreach (ProcessWizardUser user in Users)
            {
                // Duplicates are skipped according to ProcessWizardUser equality, so a user is
                // added twice if equal instances do not compare equal.
                if (!users.Contains(user))
                {
                    users.Add(user);
                }
            }

            // The merged list is converted back to the framework type, and that is the form
            // serialised to JSON.
            WebDesigner.Framework.Forms.ProcessWizardUser[] usrs = ProcessWizardUser.GetEnumerable(users).ToArray();

            // When there are no existing and no new users, nothing is sent and the result is
            // false.
            if (usrs.Length == 0)
            {
                return false;
            }

            string json = K2JsonEndpointFormatter.Instance.SerializeValue(usrs, usrs.GetType());

            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            // The merged users are sent as a single JSON string, and the returned object is
            // converted to bool.
            return Convert.ToBoolean(this.ExecuteFrameworkMethod("SaveWizardRestrictionPermissions", Id, json, true));
        }
        /// <summary>
        ///     Updates the wizard restriction status.
        /// </summary>
        /// <param name="Id">Id of the wizard to be updated.</param>
        /// <param name="Exclude">Flag to exclude or not restrict.</param>
        /// <returns>Bool, true if successful otherwise false.</returns>
        public bool UpdateWizardRestrictionStatus(int Id, bool Exclude) => Convert.ToBoolean(this.ExecuteFrameworkMethod("UpdateWizardRestrictionStatus", Id, Exclude));
        /// <summary>
        ///     Executes the framework method.
        /// </summary>
        /// <param name="methodName">Name of the method to execute.</param>
        /// <param name="objects">Params of method properties to pass.</param>
        /// <returns>And object with the results.</returns>
        private object ExecuteFrameworkMethod(string methodName, params object[] objects)
        {
            // The method name is checked before a server connection is opened.
            if (String.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentNullException(nameof(methodName));
            }

            WebDesignerManagementServer server = this.GetBaseAPIServer();

            // Every framework call opens and disposes its own connection, so a method that makes
            // several calls uses several connections.
            using (server.Connection)
            {
                return server.ExecuteFrameworkMethod(methodName, true, objects);
            }
        }
    }
    /// <summary>
    ///     Represents the wizard transform.
    /// </summary>
    public class ProcessWizard
    {
        /// <summary>
        ///     Gets or sets the id of the wizard transform.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        ///     Gets or sets the name of the wizard transform.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        ///     Converts the passed in value into ProcessWizard.
        /// </summary>
        /// <param name="value">ProcessWizard to be converted to ProcessWizard.</param>
        /// <returns>A instance of <see cref="ProcessWizard" />.</returns>
        public static ProcessWizard Convert(WebDesigner.Framework.Forms.ProcessWizard value)
        {
            // Null elements are rejected, so one null item in a sequence stops GetEnumerable with
            // this exception.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new ProcessWizard
            {
                Id = value.Id,
                Name = value.Name
            };
        }
        /// <summary>
        ///     Converts the passed in IEnumerable of ProcessWizard into IEnumerable of ProcessWizard.
        /// </summary>
        /// <param name="values">IEnumerable of ProcessWizard to be converted.</param>
        /// <returns>IEnumerable of ProcessWizard.</returns>
        public static IEnumerable<ProcessWizard> GetEnumerable(IEnumerable<WebDesigner.Framework.Forms.ProcessWizard> values)
        {
            // A null sequence yields no items. Conversion is lazy and runs as the caller
            // enumerates.
            foreach (WebDesigner.Framework.Forms.ProcessWizard wizard in values.EmptyIfNull())
            {
                yield return Convert(wizard);
            }
        }
    }
    /// <summary>
    ///     Represents the extended wizard transform.
    /// </summary>
    public class ProcessWizardExtended : ProcessWizard
    {
        /// <summary>
        ///     Gets or sets the category name of the wizard transform.
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        ///     Gets or sets the excluded flag of the wizard transform.
        /// </summary>
        public bool Excluded { get; set; }
        /// <summary>
        ///     Gets or sets the user count of the wizard transform.
        /// </summary>
        public int UserCount { get; set; }
        /// <summary>
        ///     Converts the passed in value into ProcessWizardExtended.
        /// </summary>
        /// <param name="value">ProcessWizardExtended to be converted to ProcessWizardExtended.</param>
        /// <returns>A instance of <see cref="ProcessWizardExtended" />.</returns>
        public static ProcessWizardExtended Convert(WebDesigner.Framework.Forms.ProcessWizardExtended value)
        {
            // Null elements are rejected here in the same way as in ProcessWizard.Convert.
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return new ProcessWizardExtended
            {
                Id = value.Id,
                Name = value.Name,
                Category = value.Category,
                Excluded = value.Excluded,
                UserCount = value.UserCount
            };
        }
        /// <summary>
        ///     Converts the passed in IEnumerable of ProcessWizardExtended into IEnumerable of ProcessWizardExtended.
        /// </summary>
        /// <param name="values">IEnumerable of ProcessWizardExtended to be converted.</param>
        /// <returns>IEnumerable of ProcessWizardExtended.</returns>
        public static IEnumerable<ProcessWizardExtended> GetEnumerable(IEnumerable<WebDesigner.Framework.Forms.ProcessWizardExtended> values)
        {
            // A null sequence yields nothing. Each element is converted only when it is
            // enumerated.
            foreach (WebDesigner.Framework.Forms.ProcessWizardExtended wizard in values.EmptyIfNull())
            {
                yield return Convert(wizard);
            }
        }
    }
}
