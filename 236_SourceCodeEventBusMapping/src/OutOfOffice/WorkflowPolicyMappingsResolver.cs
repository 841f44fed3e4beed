/*
 * Builds the out-of-office notification for a workflow item by reading item details from a
 * ResolverManager and filling a resource template with them. Every lookup wraps a property name in
 * one Resolver XML template and passes it to ResolverManager.GetValue. CreateNotificationContext
 * assembles the body and subject and takes the sender from configuration.
 * Resolver.ResolveUsersAndRoles uses GetProcessFullName and GetActivityName to pick forwarding
 * users.
 */
using System;
using System.Text;
using System.Xml;
using static SourceCode.EventBus.Utils.Config;
using SourceCode.Framework.Data;
using SourceCode.MessageBus.Configuration;

namespace SourceCode.EventBus.Mapping.OutOfOffice
{
    public class WorkflowPolicyMappingsResolver : IPolicyMappingsResolver
    {
        /// <summary>
        /// The {0} slot receives one of the property-name constants below, and the resulting XML is
        /// the runtime data passed to ResolverManager.GetValue.
        /// </summary>
        private const string ResolverRuntimeData = "<Resolver id=\"2EF2EECE-C347-480a-BAC4-81ADF8872B26\" tc=\"18\" canRead=\"True\">{0}</Resolver>";

        private const string ActivityNamePropertyName = "ActivityInstanceName";
        private const string ProcessFullNamePropertyName = "WorkFlowItemContextProcessFullName";
        private const string SerialNumberPropertyName = "WorklistItemSerialNumber";

        private const string WorkflowUrlPropertyName = "WorkFlowItemContextData";

        private const string ConfiguredActionsPropertyName = "WorklistConfiguredActions";
        private const string StandardActionsPropertyName = "WorklistStandardActionsHtml";

        private ResolverManager _resMan;

        public WorkflowPolicyMappingsResolver(ResolverManager resMan)
        {
            if (resMan == null)
                throw new ArgumentNullException("resMan");
            _resMan = resMan;
        }

        public NotificationContext CreateNotificationContext(string sharedUser, string recipients)
        {
            return new NotificationContext(GetBody(sharedUser), GetSubject(), recipients, EventBusConfiguration.SendMailFrom);
        }

        public string GetProcessFullName()
        {
            return Convert.ToString(_resMan.GetValue(string.Format(ResolverRuntimeData, ProcessFullNamePropertyName)));
        }

        public string GetActivityName()
        {
            return Convert.ToString(_resMan.GetValue(string.Format(ResolverRuntimeData, ActivityNamePropertyName)));
        }

        private string GetSerialNumber()
        {
            return Convert.ToString(_resMan.GetValue(string.Format(ResolverRuntimeData, SerialNumberPropertyName)));
        }

        private string GetWorkflowUrl()
        {
            string url = Convert.ToString(_resMan.GetValue(string.Format(ResolverRuntimeData, WorkflowUrlPropertyName)));

            if (string.IsNullOrEmpty(url))
                return url;

            // An empty URL is returned unchanged. Otherwise the appended placeholder is filled
            // later by GetBody: "page?sn=5" becomes "page?sn=5&SharedUser={SharedUserUrlToken}",
            // and then the token is replaced with the escaped shared user.
            return (url + "&SharedUser={SharedUserUrlToken}");
        }

        private string GetConfiguredActions()
        {
            object actions = _resMan.GetValue(string.Format(ResolverRuntimeData, ConfiguredActionsPropertyName));
            if (actions is string)
            {
                return actions as string;
            }
            else
            {
                // Anything that is neither a string nor a string array, including null, becomes an
                // empty list, which renders as "<ul />".
                return FormatActions(actions as string[] ?? new string[0]);
            }
        }

        private string GetStandardActions()
        {
            // A value that is not a string comes back as null, and StringBuilder.Replace then
            // removes the placeholder.
            return _resMan.GetValue(string.Format(ResolverRuntimeData, StandardActionsPropertyName)) as string;
        }

        /// <summary>
        /// Writes a ul element with one li per action, and XmlWriter escapes the text. For example,
        /// {"Approve", "Reject"} gives
        /// "&lt;ul&gt;&lt;li&gt;Approve&lt;/li&gt;&lt;li&gt;Reject&lt;/li&gt;&lt;/ul&gt;". Omitting
        /// the XML declaration lets the output sit inside the body.
        /// </summary>
        private string FormatActions(string[] actions)
        {
            var settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            StringBuilder sb = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(sb, settings))
            {
                xml.WriteStartElement("ul");
                foreach (var action in actions)
                {
                    xml.WriteStartElement("li");
                    xml.WriteValue(action);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
            }
            return sb.ToString();
        }

        private string GetSubject()
        {
            return Resources.Subject;
        }

        private string GetBody(string sharedUser)
        {
            StringBuilder body = new StringBuilder(Resources.OutOfOfficeNotificationTemplate);
            // The URL must be inserted before the next replacement, because it brings its own
            // {SharedUserUrlToken} placeholder. A user "dom\jo" ends up in the link as "dom%5Cjo".
            body.Replace("{WorkflowUrl}", GetWorkflowUrl());
            body.Replace("{SharedUserUrlToken}", Uri.EscapeDataString(sharedUser));

            // With listeners enabled, the body gets the smart-actions text, its footer and both
            // action lists. Otherwise the smart-actions slot is emptied, the default footer is
            // used, and the action placeholders stay as they are.
            if (MessageBusConfigurationSectionGroup.Instance.System.EnableListeners)
            {
                body.Replace("{SmartActions}", Resources.SmartActionsText);
                body.Replace("{Footer}", Resources.SmartActionsFooter);
                body.Replace("{ConfiguredActions}", GetConfiguredActions());
                body.Replace("{StandardActions}", GetStandardActions());
            }
            else
            {
                body.Replace("{SmartActions}", string.Empty);
                body.Replace("{Footer}", Resources.DefaultFooter);
            }
            body.Replace("{SerialNumber}", GetSerialNumber());
            // The shared user goes in unescaped between quotes, as SU="dom\jo", unlike the escaped
            // URL form above.
            body.Replace("{SharedUserToken}", @"SU=" + "\"" + sharedUser + "\"");
            return body.ToString();
        }
    }
}
