/*
 * Checks that a configured account holds a set of registry rights on a registry path, and can
 * grant them. OnLoad reads the path, the semicolon-separated rights, the account and the propagate
 * flag from the config element. OnValidate checks that the path exists, reads the account's
 * current rights there, and passes when every configured right bit is present.
 * MyResult.GenerateView renders text from the task's fields and offers a Repair button only when
 * no failure message was recorded. OnRepair grants the rights and then re-validates, so the shown
 * result always comes from a fresh check.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common.Classes;

using SourceCode.Install.Common;

namespace SourceCode.Configuration.Checklist.Tasks
{
    /// <summary>
    /// Checks a registry path.
    /// </summary>
    public class RegistryPermissions : Task
    {
        private Resolver _path;

        /// <summary>
        /// A null value is the signal GenerateView uses to pick the repairable branch. Validate
        /// clears it at its start and Repair clears it before granting, so a message from an
        /// earlier run never carries over.
        /// </summary>
        private string _permissionFail = null;

        /// <summary>
        /// Records whether the last validation found the path; GenerateView uses it to decide
        /// whether to add the missing-rights line under a failure message.
        /// </summary>
        private bool _pathExists = false;

        private RegistryRights _rights;

        private string _accountName;

        private string[] _textRights;

        /// <summary>
        /// Stays false unless a propagate attribute is present; it is passed straight to
        /// setRegistryPermissions.
        /// </summary>
        private bool _propagate;

        /// <summary>
        /// Gets or sets the path to inspect.
        /// </summary>
        public Resolver Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// Gets or sets the registry rights to inspect.
        /// </summary>
        public RegistryRights Rights
        {
            get { return _rights; }
            set { _rights = value; }
        }

        /// <summary>
        /// Gets or sets the account name to inspect.
        /// </summary>
        public String AccountName
        {
            get { return _accountName; }
            set { _accountName = value; }
        }

        /// <summary>
        /// Runs the actual test for validation.
        /// </summary>
        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start RegistryPermissions Validate");

            try
            {
                _permissionFail = null;

                _textRights = ComponentEnumerator.EnumComponents(typeof(RegistryRights), (int)Rights);

                bool happy = false;

                // NTAccount throws on a null or empty account name; that exception lands in the
                // catch below and produces the FailGet message.
                IdentityReference id = new NTAccount(_accountName);

                SC_Trace.Write("Check if registry path '{0}' exists.", _path);
    
                if (Permissions.registryPathExists((String)_path))
                {
                    SC_Trace.Write("Registry path '{0}' exists.", _path);

                    _pathExists = true;

                    RegistryRights currentRights = Permissions.getRegistryPermissions(id, (String)_path);

                    // Passes only when every configured bit is present, and extra rights do not
                    // matter. Example: configured ReadKey (0x20019) against current FullControl
                    // (0xF003F) gives 0xF003F & 0x20019 = 0x20019, which equals ReadKey, so the
                    // check passes. If no rights attribute was loaded, Rights is 0 and the test
                    // always passes.
                    happy = (_rights & currentRights) == _rights;
                }
                else
                {
                    _pathExists = false;

                    // A missing or unreadable path sets a message, so GenerateView shows it
                    // without a Repair button.
                    _permissionFail = String.Format(TaskResources.RegistryPermissions_Fail4, _path);

                    happy = false;

                    SC_Trace.Write("Registry path '{0}' does not exist or the user does not have rights to access the registry path.", _path);
                }

                new MyResult(this, happy);

            }
            catch (Exception ex)
            {
                // Any exception here, such as a bad account name or a failed permission read,
                // becomes a failed result carrying the FailGet message.
                _permissionFail = String.Format(TaskResources.RegistryPermissions_FailGet, _path);

                new MyResult(this, false);

                SC_Trace.Write("Error validating registry path '{0}'.", _path);

                SC_Trace.Write("Exception Message: '{0}'.", ex.Message);
            }

            SC_Trace.WriteUnindent("End RegistryPermissions Validate");
        }

        class MyResult : Result
        {
            private string[] _textRights;

            public MyResult(Task parent, bool success) : base(parent, success)
            {
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                RegistryPermissions parent = (RegistryPermissions)Parent;

                // The configured rights are reduced to their minimal component names and
                // localized, then reused in both the pass text and the fail text.
                string formattedTextRights = Localization.FormatList(ComponentEnumerator.EnumComponentsMinimal(typeof(RegistryRights), (int)parent._rights),
                                                                    RegistryRightsResources.ResourceManager);

                if (IsSuccess)
                {
                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText(String.Format(TaskResources.RegistryPermissions_Success, parent._accountName, formattedTextRights, parent.Path));
                }
                else
                {
                    if (IsWarning)
                    {
                        view.CreateText(Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                    }
                    else
                    {
                        view.CreateText(Properties.Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
                    }

                    // A null message here means the path existed but lacked rights. This is the
                    // only case where Repair is offered, and CanRepair is set while the view is
                    // being built.
                    if (parent._permissionFail == null)
                    {

                        view.CreateText(String.Format(TaskResources.RegistryPermissions_Fail1, parent._accountName, formattedTextRights));
                        view.CreateText((String)parent._path);
                        view.CreateText(Environment.NewLine);
                        view.CreateText(TaskResources.Important).IsBold = true;
                        view.CreateText(TaskResources.RegistryPermissions_Fail3);
                        view.CreateText(Environment.NewLine);
                        view.CreateButtonList().Add(Resources.Repair, parent.Repair);
                        CanRepair = true;
                        CanRepairAll = true;
                    }
                    else
                    {
                        view.CreateText(parent._permissionFail);

                        // The rights line is only added when the path was found, so a missing path
                        // is reported by its message alone.
                        if (parent._pathExists)
                        {
                            view.CreateText(String.Format(TaskResources.RegistryPermissions_Fail2, formattedTextRights, parent._accountName));
                        }

                        CanRepair = false;
                        CanRepairAll = false;

                        view.CreateText(TaskResources.Important).IsBold = true;
                        view.CreateText(TaskResources.RegistryPermissions_Fail3);
                        view.CreateText(Environment.NewLine);
                    }
                }
            }

        }

        /// <summary>
        /// Grants the configured rights on the registry path and re-validates.
        /// </summary>
        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start RegistryPermissions Repair");

            try
            {
                SC_Trace.Write("Check if registry path '{0}' exists.", _path);

                // If the path is missing, nothing is granted, but Validate still runs below and
                // records the missing-path failure.
                if (Permissions.registryPathExists((String)_path))
                {
                    SC_Trace.Write("Registry path '{0}' exists.", _path);

                    SC_Trace.Write("Set registry permissions '{2}' for account '{0}' on path '{1}'. Propogate = '{3}'", _accountName, _path, _rights, _propagate);

                    _permissionFail = null;

                    // The key's ACL is fetched and handed to setRegistryPermissions together with
                    // the configured rights and the propagate flag.
                    Permissions.setRegistryPermissions(_accountName, AccountControl.GetRegistryKeyACL((String)_path), _rights, _propagate);
                }

                // Re-validating checks what the registry now holds instead of assuming that the
                // grant worked.
                Validate();
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Error setting permissions for registry path '{0}'.", _path);

                SC_Trace.Write("Exception Message: '{0}'.", ex.Message);

                // If the grant throws, the result fails with the FailSet message; since the
                // message is non-null, no Repair button is shown.
                _permissionFail = String.Format(TaskResources.RegistryPermissions_FailSet, _path);

                new MyResult(this, false);
            }

            SC_Trace.WriteUnindent("End RegistryPermissions Repair");
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);

            XmlNode path = element.SelectSingleNode("@path");
            XmlNode rights = element.SelectSingleNode("@rights");
            XmlNode propagateNode = element.SelectSingleNode("@propagate");

            // Get the account from the resolver.
            _accountName = new Resolver((XmlAttribute)element.SelectSingleNode("@account")).ToString();

            // The path attribute is optional; when it is absent, _path keeps whatever value it
            // already had.
            if (path != null)
            {
                _path = new Resolver((XmlAttribute)path);
            }

            if (rights != null)
            {
                // Example: "ReadKey;WriteKey;" splits into "ReadKey", "WriteKey" and an empty
                // token. The empty token is skipped below, and the other two are OR-ed into
                // ReadKey | WriteKey.
                _textRights = rights.Value.Split(';');

                // Reset to zero so that OR-ing starts from no rights rather than from an earlier
                // value.
                Rights = 0;

                // Parse each string into its corresponding RegistryRights value and store the value.
                foreach (string right in _textRights)
                {
                    if ((right != null) && (right.Length > 0))
                    {
                        // Parsing ignores case, so "readkey" is accepted; an unknown name throws
                        // ArgumentException out of OnLoad.
                        Rights |= (RegistryRights)Enum.Parse(typeof(RegistryRights), right, true);
                    }
                }
            }

            if (propagateNode != null)
            {
                // The resolved text must be "true" or "false" in any letter case; anything else
                // throws FormatException.
                _propagate = bool.Parse(new Resolver((XmlAttribute)propagateNode).ToString());
            }
        }
    }
}
