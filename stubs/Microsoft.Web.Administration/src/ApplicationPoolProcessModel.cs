// Stand-in for the identity an IIS application pool's worker process runs as.
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get
            {
                var type = (string)Element.Attribute("identityType");
                return type == null ? ProcessModelIdentityType.ApplicationPoolIdentity : (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), type);
            }
            set { Element.SetAttributeValue("identityType", value); }
        }

        public TimeSpan IdleTimeout
        {
            get { return GetTimeSpan("idleTimeout", TimeSpan.FromMinutes(20)); }
            set { Element.SetAttributeValue("idleTimeout", value); }
        }

        public IdleTimeoutAction IdleTimeoutAction
        {
            get
            {
                var action = (string)Element.Attribute("idleTimeoutAction");
                return action == null ? IdleTimeoutAction.Terminate : (IdleTimeoutAction)Enum.Parse(typeof(IdleTimeoutAction), action);
            }
            set { Element.SetAttributeValue("idleTimeoutAction", value); }
        }

        public bool LoadUserProfile
        {
            get { return GetBoolean("loadUserProfile", true); }
            set { Element.SetAttributeValue("loadUserProfile", value); }
        }

        public string UserName
        {
            get { return (string)Element.Attribute("userName") ?? string.Empty; }
            set { Element.SetAttributeValue("userName", value); }
        }

        /// <summary>
        /// This stub keeps the password as a plain attribute, whereas IIS's configuration system
        /// stores the process model's password encrypted and returns it decrypted.
        /// </summary>
        public string Password
        {
            get { return (string)Element.Attribute("password") ?? string.Empty; }
            set { Element.SetAttributeValue("password", value); }
        }
    }
}
