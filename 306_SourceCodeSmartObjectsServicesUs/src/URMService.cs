/*
 * Defines a SmartObject service that publishes Label, User, Group and Role service objects, checks
 * its own configuration, and keeps host-supplied identity and security handles in static fields.
 * GetConfigSection declares the two configuration keys with defaults and turns on impersonation;
 * DescribeSchema validates those values, recording errors or warnings on the service package, then
 * registers the four object types. Execute exposes the first service object through a
 * thread-static field while the base execution runs. Init fetches the host handles once and counts
 * each call, Unload clears them only while that count is zero, and getSizeConfigValue reads the
 * size entry of a filter string.
 */
#pragma warning disable 1591

using System;
using System.Security.Principal;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.UserRoleManagerService
{
    /// <summary>
    /// Provides the ability to filter group, user or role with specific configuration (metadata) and put them into soap list or singleton type.
    /// </summary>
    public class URMService : ServiceAssemblyBase, IHostableType
    {
        #region "Properties and Variables"

        /// <summary>
        /// Each thread sees its own copy, so concurrent Execute calls on different threads do not
        /// overwrite each other's current object.
        /// </summary>
        [ThreadStatic]
        internal static ServiceObject CurrentServiceObject;
        /// <summary>
        /// Static and shared by every instance; set by the first Init that finds it null and
        /// cleared by Unload.
        /// </summary>
        internal static IIdentityService IdentityService;
        internal static ISecurityManager SecurityManager;
        internal object syncobject = new object();
        internal static URMService _ownerinstance;
        /// <summary>
        /// Incremented by each Init that completes without throwing; Unload reads it to decide
        /// whether to drop the shared handles.
        /// </summary>
        internal static long _servicecount = 0;

        #endregion "Properties and Variables"

        public URMService()
        {
        }

        /// <summary>
        /// Describes the schema.
        /// </summary>
        /// <returns></returns>
        public override string DescribeSchema()
        {
            // Validation runs first, but a failure only marks the package unsuccessful and adds a
            // message; the schema is still built and returned.
            CheckServiceConfig();
            this.Service.Name = "URMService";
            this.Service.MetaData.DisplayName = "URM Service";
            this.Service.MetaData.Description = "URM Service from User and Group resolution against labels";

            this.Service.ServiceObjects.Add(new ServiceObject(typeof(Label)));
            this.Service.ServiceObjects.Add(new ServiceObject(typeof(User)));
            this.Service.ServiceObjects.Add(new ServiceObject(typeof(Group)));
            this.Service.ServiceObjects.Add(new ServiceObject(typeof(Role)));

            return base.DescribeSchema();
        }

        #region "--] CheckServiceConfig []--"

        /// <summary>
        /// Checks the service config.
        /// </summary>
        private void CheckServiceConfig()
        {
            if (string.IsNullOrEmpty(Service.ServiceConfiguration["HostServerConnectionString"].ToString()))
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage("HostServerConnectionString must be supplied.", MessageSeverity.Error));
            }
            try
            {
                // The builder is created only so that a malformed string throws here; the instance
                // is discarded and the exception text goes into the package message.
                new SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder(Service.ServiceConfiguration["HostServerConnectionString"].ToString());
            }
            catch (Exception ex)
            {
                ServicePackage.IsSuccessful = false;
                ServicePackage.ServiceMessages.Add(new ServiceMessage(string.Format("HostServerConnectionString is not in the correct format [{0}]", ex.Message)));
            }
            string filterConfig = Service.ServiceConfiguration["FindUsersDefaultFilter"].ToString();
            if (!string.IsNullOrEmpty(filterConfig))
            {
                // Any ';'-separated entry whose key is "size" is checked for a negative value,
                // whatever its position in the filter.
                if (Array.Exists(filterConfig.Split(';'), e => e.Split('=')[0].Trim() == "size" && e.Contains("-")))
                {
                    ServicePackage.ServiceMessages.Add(new ServiceMessage(Resources.warnInvalidDefFilterValue, MessageSeverity.Warning));
                    // For example "groupname=x;size=-5" matches, so the whole filter is replaced
                    // with this default and the given group name is lost.
                    Service.ServiceConfiguration["FindUsersDefaultFilter"] = "groupname=null;size=0;";
                }
            }
        }

        #endregion "--] CheckServiceConfig []--"
        #region "--] Extend []--"

        /// <summary>
        /// Extends this instance.
        /// </summary>
        public override void Extend()
        {
            throw new Exception("Method or operation not implemented!");
        }

        #endregion "--] Extend []--"

        public override string GetConfigSection()
        {
            // Defaults to an integrated login against a local host on port 5555; the key is marked
            // as required.
            this.Service.ServiceConfiguration.Add("HostServerConnectionString", true
                , @"Integrated=True;IsPrimaryLogin=True;Authenticate=True;Host=localhost;Port=5555", true);
            this.Service.ServiceConfiguration.Add("FindUsersDefaultFilter", true, "groupname=null;size=100");
            // Impersonation makes calls run under the caller's identity rather than the service
            // account.
            this.Service.ServiceConfiguration.ServiceAuthentication.Impersonate = true;
            return base.GetConfigSection();
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        public override void Execute()
        {
            // Set before base.Execute so code running inside it can read the requested object
            // through this static; the finally block clears it whether execution succeeds or
            // throws.
            CurrentServiceObject = Service.ServiceObjects[0];

            try
            {
                this.DisableDataTableFiltering = true;
                base.Execute();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                CurrentServiceObject = null;
            }
        }

        /// <summary>
        /// Executes the specified XML param.
        /// </summary>
        /// <param name="xmlParam">The XML param.</param>
        public override void Execute(string xmlParam)
        {
            base.Execute(xmlParam);
        }

        /// <summary>
        /// To the object.
        /// </summary>
        /// <param name="serviceobj">The serviceobj.</param>
        /// <returns></returns>
        protected override object ToObject(ServiceObject serviceobj)
        {
            return base.ToObject(serviceobj);
        }
        /// <param name="svcConfig">Service's configuration string</param>
        /// <returns>an int value if it can parse it, 0 otherwise</returns>
        internal static int getSizeConfigValue(string svcConfig)
        {
            // This is a substring test over the whole string, so any entry containing "size"
            // passes it; a string without it returns 0.
            if (svcConfig.Contains("size"))
            {
                // Positional rule: the size must be the second entry.
                // For "groupname=null;size=100" this gives ["size", "100"] and returns 100.
                string[] keyValue = svcConfig.Split(';')[1].Split('=');
                if (!string.IsNullOrEmpty(keyValue[1]))
                {
                    // A negative value such as "size=-3" returns 0 instead of being parsed.
                    if (keyValue[1].Contains("-"))
                    {
                        return 0;
                    }
                    // int.Parse throws on a non-numeric or out-of-range value such as "size=abc",
                    // so the exception reaches the caller.
                    return int.Parse(keyValue[1]);
                }
            }
            return 0;
        }

        #region "--] IHostableType Members []--"

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            // Arguments are checked before taking the lock, so a null argument neither fetches
            // handles nor changes the count.
            if (serviceMarshalling == null)
                throw new ArgumentNullException("serviceMarshalling");
            if (serverMarshaling == null)
                throw new ArgumentNullException("serverMarshaling");

            lock (syncobject)
            {
                // Only the first call fetches handles from the host; later calls just increment
                // the counter.
                if (IdentityService == null)
                {
                    // get the handle to the interface that we need
                    IdentityService = serviceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;
                    SecurityManager = serverMarshaling.GetSecurityManagerContext();

                    // Either missing handle throws before the counter is incremented, so a failed
                    // Init is not counted.
                    if (IdentityService == null)
                        throw (new Exception("URMService.Init, IdentityService handle invalid"));
                    if (SecurityManager == null)
                        throw (new Exception("URMService.Init, SecurityManager handle invalid"));

                    ++_servicecount;
                }
                else
                    ++_servicecount;
            }
        }

        public void Unload()
        {
            lock (syncobject)
            {
                // The shared handles are released only when the count is zero; otherwise this call
                // changes nothing.
                if (_servicecount == 0)
                {
                    IdentityService = null;
                    SecurityManager = null;
                }
            }
        }

        #endregion "--] IHostableType Members []--"

    }
}

#pragma warning restore 1591
