/*
 * Static helpers shared by the wizards: they fetch or create the activity an event attaches to,
 * allow only one client event per activity, obtain designer services from an IServiceProvider,
 * accept server certificates only when SSL validation found no errors, and look up registered
 * items on a process's property wizards. The helpers hold no state, and the instance constructor
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using SourceCode.Framework;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Configuration;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SimpleRules;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Workflow.Common.Client;
using SourceCode.Workflow.Wizards.Controls;
using SourceCode.Workflow.Wizards.Outcome;

namespace SourceCode.Workflow.Wizards
{
    public partial class WizardHelper
    {

        public WizardHelper()
        {

        }



        /// <summary>
        /// A Process parent gets a new default activity added to its Activities, with its wizard
        /// definition built from the "Default Activity Wizard" configuration entry, marked
        /// Executed, and its slots set to 1; an Activity parent is returned unchanged, and any
        /// other object, including null, gives null.
        /// </summary>
        public static Activity GetEventActivity(object parent)
        {
            Activity activity = null;
            if (parent is Process)
            {
                activity = new SourceCode.Workflow.Design.DefaultActivity();
                (parent as Process).Activities.Add(activity);

                activity.WizardDefinition = new DefaultActivityWizardDefinition(ConfigurationManager.Wizards["Default Activity Wizard"]);
                activity.WizardDefinition.Status = WizardStatus.Executed;

                CheckForActivityDefaultDestinationRule(activity);
            }

            if (parent is Activity)
            {
                activity = (Activity)parent;
            }

            return activity;
        }

        /// <summary>
        /// Fix for SmartForms Client Event if not 1
        /// </summary>
        /// <param name="activity">Activity</param>
        public static void CheckForActivityDefaultDestinationRule(Activity activity)
        {
            // Slots is set to 1 whatever the activity held before.
            activity.Slots = 1;
        }

        public static void SetFocus(object sender)
        {
            if (sender != null && sender is UIElement)
            {
                (sender as UIElement).Focus();
            }
        }


        /// <summary>
        /// Returns false as soon as one existing event is a client event, so an activity holds at
        /// most one client event when callers check first; an activity with no events gives true.
        /// </summary>
        public static bool CanClientEventBeAddedToActivity(Activity activity)
        {
                foreach (Event localEvent in activity.Events)
                {
                    if (localEvent.Type == EventTypes.Client)
                    {
                        return false;
                    }
                }
            return true;
        }

        /// <summary>
        /// Throws rather than returning null when the provider or its IDesignerHost is missing; the
        /// caller owns the returned transaction and must Commit or Cancel it.
        /// </summary>
        public static DesignerTransaction GetDesignerTransaction(IServiceProvider serviceProvider, string transactionDescription)
        {
            DesignerTransaction transaction = null;
            if (serviceProvider != null)
            {
                IDesignerHost host = (serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost);
                if (host != null)
                {
                    transaction = host.CreateTransaction(transactionDescription);
                }
                else
                {
                    throw new Exception("IDesignerHost service not found in Service Provider. Unable to create Designer Transaction.");
                }
            }
            else
            {
                throw new Exception("Service Provider is null. Unable to create Designer Transaction.");
            }
            return transaction;
        }

        /// <summary>
        /// Unlike GetDesignerTransaction, this returns null instead of throwing when the provider
        /// is null or offers no help service.
        /// </summary>
        public static SourceCode.Framework.IHelpService GetHelpService(IServiceProvider serviceProvider)
        {
            if (serviceProvider != null)
            {
                return (serviceProvider.GetService(typeof(SourceCode.Framework.IHelpService)) as SourceCode.Framework.IHelpService);
            }
            return null;
        }

        /// <summary>
        /// Matches the RemoteCertificateValidationCallback signature, so it can be set as that
        /// callback; any policy error, such as a name mismatch or an untrusted chain, rejects the
        /// certificate.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The guards let a process without a wizard definition or property wizard list report
        /// false; names are compared with List.Contains, so the match is exact and case-sensitive.
        /// </summary>
        public static bool RegisteredItemExists(Process process, List<string> items)
        {
            if (process != null && process.WizardDefinition != null && process.WizardDefinition.PropertyWizardDefinitions != null)
            {
                foreach (PropertyWizardDefinition definition in process.WizardDefinition.PropertyWizardDefinitions)
                {
                    if (definition.RegisteredItem != null && items.Contains(definition.RegisteredItem.Name))
                        return true;
                }
            }
            return false;
        }
    }
}
