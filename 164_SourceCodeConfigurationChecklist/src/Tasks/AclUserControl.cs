/*
 * Checks whether a user account is registered on the HTTP URL ACL for a server and port, and adds
 * it on repair. OnLoad builds the URL, user and manual add command once from the element's
 * attributes. OnValidate and OnRepair then read those fields, and MyResult reads them back through
 * Parent to render the outcome. Repair ends by calling Validate, so the result shown reflects the
 * ACL after the change.
 */
using System;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Hosting.Client;

namespace SourceCode.Configuration.Checklist.Tasks
{
    class AclUserControl : Task
    {
        protected Resolvers.Resolver _user;
        protected string _url;
        /// <summary>
        /// Text from Acl.GetManualAddCommand for the same URL and user. It is shown in both the
        /// pass and the warning message.
        /// </summary>
        protected string _command;

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start AclUserControl Validate.");
            new MyResult(this, Acl.UserOnUrlAcl(_url, (string)_user));
            SC_Trace.WriteUnindent("End AclUserControl Validate.");
        }

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start AclUserControl Repair.");
            // Adds the user only when the lookup says it is absent, so repeating the repair does
            // not try to add the same entry again.
            if (Acl.UserOnUrlAcl(_url, (string)_user) == false)
            {
                Acl.AddUserToUrlAcl(_url, (string)_user);
            }
            this.Validate();
            SC_Trace.WriteUnindent("End AclUserControl Repair.");
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
            string server = this.GetInputValue(element, "@server");
            SC_Trace.Write(string.Format("ACL Task Server: {0}", server));
            string port = this.GetInputValue(element, "@port");
            SC_Trace.Write(string.Format("ACL Task Port: {0}", port));
            string serviceRoot = this.GetInputValue(element, "@serviceRoot");
            SC_Trace.Write(string.Format("ACL Task ServiceRoot: {0}", serviceRoot));
            string scheme = this.GetInputValue(element, "@scheme");
            SC_Trace.Write(string.Format("ACL Task Scheme: {0}", scheme));

            _url = string.Format("http://{0}:{1}/", server, port);
            _url = _url.EndsWith("/") ? _url : _url + "/";
            // The attribute text is turned into a Resolver through Resolver's explicit conversion
            // from string. It is cast back to string wherever Acl needs it.
            _user = (Resolvers.Resolver)this.GetInputValue(element, "@user");
            SC_Trace.Write(string.Format("ACL Task User: {0}", _user));
            _command = Acl.GetManualAddCommand(_url, (string)_user);
        }

        public string GetInputValue(XmlElement element, string name)
        {
            // The name is an XPath expression such as "@server" evaluated against the element. A
            // missing attribute returns an empty string instead of null.
            XmlAttribute attrib = element.SelectSingleNode(name) as XmlAttribute;
            if (attrib == null)
                return string.Empty;
            return new Resolvers.Resolver(attrib).ToString();
        }

        class MyResult : Result
        {
            /// <summary>
            /// The base always receives true, and the real outcome is applied afterwards. A failed
            /// check therefore shows as a warning rather than a failure, and both outcomes start as
            /// repairable until GenerateView clears CanRepair on a pass.
            /// </summary>
            public MyResult(Task parent, bool success)
                : base(parent, true)
            {
                this.IsInformation = false;
                this.IsSuccess = success;
                this.IsWarning = !success;
                this.CanRepair = true;
                this.CanRepairAll = true;
                Initialize();
            }
            public override void GenerateView(SourceCode.Configuration.Checklist.View.IDataView view)
            {
                base.GenerateView(view);
                AclUserControl task = (AclUserControl)Parent;
                if (this.IsWarning)
                {
                    view.CreateText(Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                    view.CreateText(String.Format(TaskResources.AclUserControlAddSMOServices_Failure, task._user, task._command));
                }
                else
                {
                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText(String.Format(TaskResources.AclUserControlAddSMOServices_Success, task._user, task._command));
                    this.CanRepair = false;
                }
            }
        }
    }
}
