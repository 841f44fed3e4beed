/*
 * Exposes a mailbox as a SmartObject with two text properties and two methods that enable or
 * disable the mailbox of an existing directory user. Each method reads the Exchange Version and Is
 * Exchange Online settings from ServiceConfiguration and picks one of three helpers: Exchange2007,
 * Exchange Online or Exchange2010. The keys it reads are the same strings as the AdminService
 * configuration constants. Versions are matched by a case-insensitive substring test, 2007 first
 * and then 2010, 2013 or 2016, and any other value throws the unsupported-version error. Both
 * methods return the same instance.
 */
#region Imports

using System;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using ExchangeHelper = SourceCode.SmartObjects.Services.ExchangeAdminService.Exchange2007.ShellHelper;

#endregion

namespace SourceCode.SmartObjects.Services.ExchangeAdminService.ServiceObjects
{
    /// <summary>
    /// Defines an object model for Exchange AdminService mailboxes.
    /// </summary>
    [ServiceObject("ExchangeMailbox", "Exchange Mailbox", "Mailbox Object")]
    public class Mailbox : Interfaces.IMailbox
    {
        #region IMailbox Interface Specifics

        /// <summary>
        /// Interface Specific Configuration.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the name of the mailbox database
        /// </summary>
        [Property("MailboxDatabaseIdentity", SoType.Text, "Mailbox Database Identity", "Mailbox Database Identity of the Management object")]
        
        public string MailboxDatabaseIdentity { get; set; }

        /// <summary>
        /// Gets or sets the UserIdentity object.
        /// </summary>
        [Property("UserIdentity", SoType.Text, "User Identity", "User Identity of the Management object")]
        public string UserIdentity { get; set; }

        /// <summary>
        /// Creates a new mailbox based on parameters.
        /// </summary>
        [Method("EnableMailbox", MethodType.Create, "Enable Mailbox", "Enable Mailbox for existing AD User", new string[] { 
            "UserIdentity", "MailboxDatabaseIdentity" },
        new string[] { 
            "UserIdentity", "MailboxDatabaseIdentity" }, new string[] { })]
        public Interfaces.IMailbox EnableMailbox()
        {
            // act based on the Exchange version configured
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // update the object
                using (var helper = new ExchangeAdminService.Exchange2007.ShellHelper(ServiceConfiguration))
                {
                    // The default version value Exchange2007_SP1 takes this branch, and the helper
                    // is disposed when the using block ends, whether the call returns or throws.
                    helper.EnableMailbox(this.UserIdentity, this.MailboxDatabaseIdentity);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010")
                || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013")
                || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // update the object
                if (ServiceConfiguration["Is Exchange Online"].ToString().ToUpper() == "TRUE" && (
                    ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") ||
                    ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016")))
                {
                    // Reached only when Is Exchange Online reads TRUE in any letter case and the
                    // version names 2013 or 2016. This helper takes no database and only turns
                    // client protocols on, so MailboxDatabaseIdentity is ignored.
                    new ExchangeAdminService.EXO.ShellHelper(ServiceConfiguration).EnableMailbox(this.UserIdentity);
                }
                else
                {
                    // Covers every 2010 value, online or not, and 2013 or 2016 when not online;
                    // for example, Exchange2010_SP2 with Is Exchange Online set to True still
                    // comes here.
                    new ExchangeAdminService.Exchange2010.ShellHelper(ServiceConfiguration).EnableMailbox(this.UserIdentity, this.MailboxDatabaseIdentity);
                }
            }
            else
            {
                // A version naming none of 2007, 2010, 2013 or 2016, such as Exchange2019, ends
                // here before any shell work starts.
                throw new Exception(Properties.Resources.errorVersionNotSupported);
            }


            // Returns this instance, so the SmartObject result carries the input properties
            // unchanged.
            return this;
        }

        /// <summary>
        /// Disables mailbox services for target user.
        /// </summary>
        [Method("DisableMailbox", MethodType.Create, "Disable Mailbox", "Disable Mailbox for existing AD User", new string[] { 
            "UserIdentity" },
        new string[] { 
            "UserIdentity" }, new string[] { })]
        public Interfaces.IMailbox DisableMailbox()
        {
            // act based on the Exchange version configured
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // update the object
                using (var helper = new ExchangeAdminService.Exchange2007.ShellHelper(ServiceConfiguration))
                {
                    // Disabling needs only UserIdentity on every path, and MailboxDatabaseIdentity
                    // is never read.
                    helper.DisableMailbox(this.UserIdentity);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010")
                || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013")
                || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // update the object
                if (ServiceConfiguration["Is Exchange Online"].ToString().ToUpper() == "TRUE" && (
                    ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") ||
                    ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016")))
                {
                    // As in EnableMailbox, the online helper sets every client protocol switch,
                    // here to false.
                    new ExchangeAdminService.EXO.ShellHelper(ServiceConfiguration).DisableMailbox(this.UserIdentity);
                }
                else
                {
                    new ExchangeAdminService.Exchange2010.ShellHelper(ServiceConfiguration).DisableMailbox(this.UserIdentity);
                }
            }
            else
            {
                // Same version rules as EnableMailbox, so an unsupported value fails before any
                // helper is created.
                throw new Exception(Properties.Resources.errorVersionNotSupported);
            }

            return this;
        }
        #endregion
    }
}
