/*
 * Checks that the IIS application pool of a configured pool or site runs under an expected
 * account, by comparing the pool's identity with the account's SID string. The user can repair a
 * mismatch by typing that account's password. OnValidate resolves the pool name, reads its user,
 * and records flags and any error message in fields; MyResult.GenerateView reads those fields to
 * pick what to show. When repair is offered, the view creates the password entry and stores it in
 * _passwordField, which OnRepair later reads. OnRepair sets _invalidPassword for the next view and
 * always ends by validating again, so the order is validate, render, repair, validate.
 */
#region using

using System;
using System.Drawing;
using System.Security.Principal;
using System.Text;
using System.Xml;

using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

#endregion

namespace SourceCode.Configuration.Checklist.Tasks
{
    /// <summary>
    /// The application pool account task validates that the application pool
    /// is the user expected.
    ///  
    /// Repair returns the application pool to the user
    /// </summary>
    public class ApplicationPoolAccount : Model.Task
    {

        #region Private Members

        /// <summary>
        /// The account to search for
        /// </summary>
        protected Resolvers.Resolver _account;
        /// <summary>
        /// The application pool
        /// </summary>
        protected Resolvers.Resolver _pool;
        /// <summary>
        /// The site name
        /// </summary>
        protected Resolvers.Resolver _site;
        /// <summary>
        /// The name of the actual application pool to be used
        /// if one can't be entered
        /// </summary>
        protected string _applicationPool;
        /// <summary>
        /// The current user of the application pool
        /// </summary>
        protected string _poolUser;

        /// <summary>
        /// The application pool exists
        /// </summary>
        protected bool _appExists = true;
        /// <summary>
        /// The app pool was detected
        /// </summary>
        protected bool _appPoolDetected = true;
        /// <summary>
        /// Whether or not the password is valid.
        /// </summary>
        protected bool _invalidPassword;
        /// <summary>
        /// The name of the site
        /// </summary>
        protected string _siteName = String.Empty;

        /// <summary>
        /// The error encountered while validating or repairing
        /// </summary>
        private string _errorMessage = string.Empty;

        /// <summary>
        /// The password field
        /// </summary>
        protected IText _passwordField;

        #endregion

        #region Overrides of Model.Task

        /// <summary>
        /// Quickly determine if the task is a success,
        /// and if not, show information to the user and offer them the option to repair.
        /// </summary>
        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start ApplicationPoolAccount Validate.");
            // Receives the pool identity from GetAppPoolUser as an out value. It stays empty when
            // the pool does not exist, so the final comparison fails.
            var poolUser = string.Empty;
            _errorMessage = string.Empty;
            // Reset here so an earlier miss cannot hide a run where the pool is found. _appExists
            // is not reset and keeps its previous value until the pool is looked up again.
            _appPoolDetected = true;

            SecurityIdentifier sidAccount;
            try
            {
                SC_Trace.Write("Try to get SID for account '{0}'.", _account.ToString());
                // The account value must be a SID in string form such as S-1-5-...; an account
                // name makes the SecurityIdentifier constructor throw, and the catch reports the
                // exception text as the failure.
                sidAccount = new SecurityIdentifier(_account.ToString());
                SC_Trace.Write("SID: '{0}'", sidAccount.ToString());
            }
            catch (Exception exOuter)
            {
                SC_Trace.Write("An exception occurred trying to get SID for account '{0}'", _account.ToString());
                SC_Trace.Write("Exception Message: {0}.", exOuter.Message);
                _errorMessage = exOuter.Message;
                // _appPoolDetected was just set to true and _appExists starts true, so the view
                // for this result takes the warning path and shows _errorMessage in red with no
                // repair button.
                new MyResult(this, false);
                return;
            }

            SC_Trace.Write("try to get appPool via Web Functions.");

            var wf = new WebFunctions();
            // Stored in a field because OnRepair reuses the pool name found here instead of
            // resolving it again.
            _applicationPool = GetSiteAppPool(wf);

            // An empty name means neither the pool attribute nor the site lookup produced a pool,
            // which the view reports as not detected.
            if (String.IsNullOrEmpty(_applicationPool))
            {
                SC_Trace.Write("appPool not detected via Web Functions.");
                _appPoolDetected = false;
                new MyResult(this, false);
            }
            else
            {
                SC_Trace.Write("appPool detected via web functions.");

                try
                {
                    SC_Trace.Write("Try to get appPoolUser.");
                    _appExists = wf.AppPoolsExists(_applicationPool);
                    if (_appExists)
                    {
                        // The returned value is kept for display, while the out value is the one
                        // compared with the SID below.
                        _poolUser = wf.GetAppPoolUser(_applicationPool, out poolUser);
                        SC_Trace.Write("AppPoolUser: '{0}'", _poolUser);
                    }
                }
                catch (Exception exInner)
                {
                    SC_Trace.Write("Error occurred trying to get appPoolUser.");
                    SC_Trace.Write("Exception Message: {0}", exInner.Message);
                    _errorMessage = exInner.Message;
                    new MyResult(this, false);
                    return;
                }


                // Success requires the out value to equal the SID string exactly, using ordinary
                // case-sensitive string equality.
                new MyResult(this, poolUser == sidAccount.ToString());
            }
            SC_Trace.WriteUnindent("End ApplocationPoolAccount Validate");
        }


        /// <summary>
        /// This method deals with repairs
        /// 
        ///  Also uses class level variable passwordField
        /// to deal with UI
        /// </summary>
        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start ApplicationPoolAccount Repair.");
            try
            {
                SC_Trace.Write("Try to get SID for account '{0}'.", _account.ToString());
                SecurityIdentifier sidAccount = new SecurityIdentifier(_account.ToString());
                SC_Trace.Write("SID: '{0}'", sidAccount.ToString());

                // The password field exists only after a warning view has been generated, so
                // without it there is nothing to apply and the task is just checked again.
                if (_passwordField == null)
                {
                    SC_Trace.Write("Password field is null... Validate");
                    Validate();
                    return;
                }

                _invalidPassword = false;
                // An empty password changes nothing; the finally block still revalidates, so the
                // same warning is shown again.
                if (!string.IsNullOrEmpty(_passwordField.Text))
                {
                    SC_Trace.Write("Get friendly name for account {0}", _account.ToString());
                    // The SID is turned into the account name form that both the password check
                    // and SetAppPoolUser receive.
                    string localFriendlName = AccountControl.FriendlyName(sidAccount);
                    SC_Trace.Write("Friendly name: {0}", localFriendlName);
                    // The outcome is kept in _invalidPassword so the next generated view can show
                    // the invalid-password message box.
                    _invalidPassword = !UserAccounts.IsValidPassword(localFriendlName, _passwordField.Text);

                    if (!_invalidPassword)
                    {
                        SC_Trace.Write("Password is valid.");

                        var wf = new WebFunctions();
                        SC_Trace.Write("Set AppPool User.\nApplicationPool: {0}.\nFriendly Name: {1}.", _applicationPool, localFriendlName);
                        wf.SetAppPoolUser(_applicationPool, localFriendlName, _passwordField.Text);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; the revalidation in finally then shows the pool's actual
                // state.
                SC_Trace.Write("An error occurred trying to repair task 'ApplicationPoolAccount'.");
                SC_Trace.Write("Exception Message: {0}", e.Message);
            }
            finally
            {
                // Runs whether the repair succeeded, was skipped or threw, so the displayed result
                // reflects the pool after the attempt.
                Validate();
            }
            SC_Trace.WriteUnindent("End ApplicationPoolAccount Repair.");

        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
            // All three values are read once here. _account is expected to hold a SID string (see
            // OnValidate), and a non-empty _pool takes precedence over _site when the pool is
            // resolved.
            _account = new Resolver(element.SelectSingleNode("@account") as XmlAttribute);
            _pool = new Resolver(element.SelectSingleNode("@pool") as XmlAttribute);
            _site = new Resolver(element.SelectSingleNode("@site") as XmlAttribute);

            SC_Trace.Write("Application Pool: {0}", _pool.ToString());
            SC_Trace.Write("Site: {0}", _site.ToString());
            SC_Trace.Write("Account: {0}", _account.ToString());

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resolves the application pool name. A non-empty pool attribute is returned unchanged;
        /// otherwise the site name is turned into a site ID and then into that site's pool. Returns
        /// an empty string when no site is configured or any lookup step fails.
        /// </summary>
        private string GetSiteAppPool(WebFunctions wf)
        {
            var appPool = _pool.ToString();
            SC_Trace.Write("Get AppPool via K2SiteName.");
            if (String.IsNullOrEmpty(appPool))
            {
                SC_Trace.Write("Get K2SiteName");
                string siteName = _site.ToString();
                if (string.IsNullOrEmpty(siteName))
                {
                    appPool = string.Empty;
                }
                else
                {
                    // Remembered so the failure view can name the site whose pool could not be
                    // found.
                    _siteName = siteName;
                    try
                    {
                        SC_Trace.Write("Try to get the site ID for siteName: '{0}'.", siteName);
                        // int.Parse throws if the returned ID is not a number, which lands in the
                        // catch and yields an empty pool name.
                        int siteId = int.Parse(wf.GetSiteID(siteName));
                        SC_Trace.Write("SiteID: '{0}'.", siteId);
                        SC_Trace.Write("Try to get AppPool for siteID: '{0}'.", siteName);
                        appPool = wf.GetAppPoolId(siteId, String.Empty);
                        SC_Trace.Write("AppPool: '{0}'.", appPool);
                    }
                    catch (Exception e)
                    {
                        SC_Trace.Write("An error occurred trying to find the appPool for Site '{0}'", siteName);
                        SC_Trace.Write("This could be because the site is not local.");
                        SC_Trace.Write("Exception: '{0}'.", e.Message);
                        appPool = string.Empty;
                    }
                }
            }
            SC_Trace.Write("AppPoolAccount: '{0}'.", appPool);
            return appPool;
        }

        #endregion

        #region Nested type: MyResult

        /// <summary>
        /// Renders the outcome from the task fields set by OnValidate and OnRepair, and decides
        /// CanRepair and IsWarning itself.
        /// </summary>
        private class MyResult : Model.Result
        {
            #region Constructors and Destructors

            public MyResult(Model.Task parent, bool success)
                : base(parent, success)
            {
                Initialize();
            }

            #endregion

            #region Public Methods

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                ApplicationPoolAccount tsk = Parent as ApplicationPoolAccount;
                // Each rendering starts as non-warning; only the branches where the pool exists
                // set it to true.
                IsWarning = false;
                #region detect success
                if (IsSuccess)
                {

                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = Color.Green;
                    view.CreateText(TaskResources.AppPool_Pass);
                    var builder = new StringBuilder();
                    builder.AppendLine(String.Format(TaskResources.AppPool_CurrentAppPool, tsk._applicationPool));
                    builder.AppendLine(String.Format(TaskResources.AppPool_CurrentUser, tsk._poolUser));
                    view.CreateText(builder.ToString());
                    return;
                }
                #endregion

                // Failure cases are checked in this order. A detected, existing pool with no error
                // offers repair. An existing pool with an error shows that error. A detected but
                // missing pool is reported as not existing. An undetected pool is a plain failure.
                if (tsk._appPoolDetected)
                {
                    if (tsk._appExists)
                    {
                        IsWarning = true;
                        view.CreateText(Properties.Resources.Line1Warning).ForeColor = Color.OrangeRed;
                        
                        if (string.IsNullOrEmpty(tsk._errorMessage))
                        {
                            view.CreateText(TaskResources.AppPool_Fail);

                            var builder = new StringBuilder();
                            builder.AppendLine(String.Format(TaskResources.AppPool_CurrentAppPool, tsk._applicationPool));
                            builder.AppendLine(String.Format(TaskResources.AppPool_CurrentUser, tsk._poolUser));
                            // The expected user is shown as an account name derived from the
                            // configured SID string, while the current user line shows the value
                            // returned by GetAppPoolUser.
                            builder.AppendLine(String.Format(TaskResources.AppPool_ExpectedUser, AccountControl.FriendlyName(tsk._account.ToString())));
                            builder.AppendLine(TaskResources.AppPool_Password);

                            view.CreateText(builder.ToString());

                            // A new password entry is created on each such rendering and replaces
                            // the one OnRepair will read.
                            tsk._passwordField = view.CreatePasswordEntry();

                            // Set by the previous OnRepair when the typed password did not check
                            // out for the account.
                            if (tsk._invalidPassword)
                            {
                                new global::SourceCode.Install.Common.Message_Box(Instances.SC_Product.ResourceString).Show(TaskResources.AppPool_InvalidPassword);
                            }
                            // The button's handler calls the task's Repair while the password just
                            // typed is still held in _passwordField.
                            view.CreateButtonList().Add(Properties.Resources.Repair, () => Parent.Repair());
                            CanRepair = true;
                            return;

                        }
                        // Reached after an exception during SID parsing or the pool user lookup;
                        // repair is not offered because the problem is not a wrong identity.
                        view.CreateText(tsk._errorMessage).ForeColor = Color.Red;
                        CanRepair = false;
                        return;
                    }
                    // The pool name resolved but no such pool exists, so there is nothing to
                    // repair.
                    view.CreateText(string.Format(TaskResources.AppPool_DoesNotExist, tsk._applicationPool));
                    CanRepair = false;
                    return;
                }

                IsWarning = false;
                view.CreateText(Properties.Resources.Line1Fail).ForeColor = Color.Red;
                // An empty _siteName means neither a pool nor a site was configured; otherwise the
                // site was known but its pool could not be read.
                if (string.IsNullOrEmpty(tsk._siteName))
                {
                    view.CreateText(TaskResources.AppPool_SiteNotDetected);
                }
                else
                {
                    view.CreateText(String.Format(TaskResources.AppPool_NotDetected, tsk._siteName));
                }
                CanRepair = false;
            }

            #endregion

        }

        #endregion

    }
}
