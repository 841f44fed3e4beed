/*
 * Enables or disables the Exchange mailbox of an existing directory user. The chosen action uses
 * UserIdentity, and enabling also uses MailboxDatabaseIdentity. Each method reads "Exchange
 * Version" from ServiceConfiguration and hands the work to the Exchange 2007 or Exchange 2010
 * shell helper. Exchange 2013 and 2016 share the Exchange 2010 path. An unrecognised version
 * throws before any helper is created. Neither method returns properties; the instance is returned
 * only to match the IMailbox signatures.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;



using SourceCode.SmartObjects.Services.ExchangeManagementService;
using SourceCode.SmartObjects.Services.ExchangeAdminService;
using SourceCode.SmartObjects.Services.ExchangeService;
using SourceCode.SmartObjects.Services.ExchangeService.Properties;
using SourceCode.SmartObjects.Services.ExchangeAdminService.Interfaces;

namespace SourceCode.SmartObjects.Services.ExchangeService
{
    [ServiceObject("ExchangeManagement", "Exchange Management", "Management Object")]
    public class Management : IMailbox
    {

        /// <summary>
        /// Must be set before either method is called, since both read "Exchange Version" from it
        /// first.
        /// </summary>
        public ServiceConfiguration ServiceConfiguration { get; set; }

        [Property("MailboxDatabaseIdentity", SoType.Text, "Mailbox Database Identity", "Mailbox Database Identity of the Management object")]
        public string MailboxDatabaseIdentity { get; set; }

        [Property("UserIdentity", SoType.Text, "User Identity", "User Identity of the Management object")]
        public string UserIdentity { get; set; }

        /// <summary>
        /// UserIdentity and MailboxDatabaseIdentity are both required, and the empty third array
        /// means nothing is returned to the caller.
        /// </summary>
        [Method("EnableMailbox", MethodType.Update, "Enable Mailbox", "Enable Mailbox for existing AD User", new String[] { "UserIdentity", "MailboxDatabaseIdentity" }, new String[] { "UserIdentity", "MailboxDatabaseIdentity" }, new String[] { })]
        public IMailbox EnableMailbox()
        {
            // Matching lowercases the value and tests substrings in order. "Exchange2007_SP1"
            // takes this branch, while "Exchange2010" falls through to the next test.
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                // The 2007 helper is disposed by the using block once EnableMailbox returns or
                // throws.
                using (var h = new ExchangeAdminService.Exchange2007.ShellHelper(ServiceConfiguration))
                {
                    h.EnableMailbox(UserIdentity, MailboxDatabaseIdentity);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // The Exchange 2010 helper is created and used in a single expression for Exchange
                // 2010, 2013 and 2016.
                new ExchangeAdminService.Exchange2010.ShellHelper(ServiceConfiguration).EnableMailbox(UserIdentity, MailboxDatabaseIdentity);
            }
            else
            {
                // Thrown for any version naming none of the four supported releases.
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }
            return this;
        }

        /// <summary>
        /// Only UserIdentity is needed, because no mailbox database is involved in disabling.
        /// </summary>
        [Method("DisableMailbox", MethodType.Update, "Disable Mailbox", "Disable Mailbox for existing AD User", new String[] { "UserIdentity" }, new String[] { "UserIdentity" }, new String[] { })]
        public IMailbox DisableMailbox()
        {
            if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2007"))
            {
                using (var h = new ExchangeAdminService.Exchange2007.ShellHelper(ServiceConfiguration))
                {
                    h.DisableMailbox(UserIdentity);
                }
            }
            else if (ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2010") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2013") || ServiceConfiguration["Exchange Version"].ToString().ToLowerInvariant().Contains("exchange2016"))
            {
                // Same Exchange 2010 path as in EnableMailbox, passing only the user identity.
                new ExchangeAdminService.Exchange2010.ShellHelper(ServiceConfiguration).DisableMailbox(UserIdentity);
            }
            else
            {
                throw new Exception(string.Format(Resources.errorVersionNotSupported));
            }
            return this;
        }
    }
}
