/*
 * Checks that an IIS application pool, named directly or found through a site, runs in the
 * expected managed pipeline mode, and sets that mode on repair. OnLoad reads pool, site and
 * expected mode, defaulting the mode to Classic. OnValidate resolves the pool name through
 * GetSiteAppPool, checks that the pool exists, compares its mode in ValidPipeLineMode and posts a
 * MyResult. The state fields filled during validation are then read by MyResult.GenerateView
 * through Parent to choose between pass, repairable warning, error text and undetected pool.
 * OnRepair always ends by re-validating.
 */
using System;
using System.Xml;
using System.Text;
using System.Management.Automation.Runspaces;
using SourceCode.Install.Common;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;
using SourceCode.Configuration.Checklist.Model;
using Microsoft.Web.Administration;
using SourceCode.Configuration.Checklist.Presentation;
using SourceCode.Install.Common.Classes;


namespace SourceCode.Configuration.Checklist.Tasks
{
    public class ApplicationPoolPipelineMode : Task
    {

        /// <summary>
        /// _appPoolDetected is set again on each validation; _appExists is read from IIS whenever a
        /// pool is found.
        /// </summary>
        protected bool _appExists = true;
        protected bool _appPoolDetected = true;
        /// <summary>
        /// Set only when the pool is looked up through the site. The view uses it to choose between
        /// the "site not detected" message and the "pool not detected for site" message.
        /// </summary>
        protected string _siteName = string.Empty;
        protected string _pool;
        protected string _site;
        /// <summary>
        /// Non-empty only when the pool existence check threw. In that case the view shows this
        /// text in red and offers no repair.
        /// </summary>
        private string _errorMessage = string.Empty;
        protected string _applicationPool;
        protected bool _invalidPassword;
        protected IText _passwordField;
        protected string _pipelineMode;
        /// <summary>
        /// Filled from the pool's actual mode before the comparison, so a failure message can show
        /// the current mode next to the expected one.
        /// </summary>
        protected string _currentPipeline = string.Empty;

        protected override void OnValidate()
        {
            SC_Trace.WriteIndent("Start ApplicationPoolPipelineMode Validate");
            // Per-run state is reset so an error or missed detection from an earlier validation
            // does not carry into this result.
            _errorMessage = string.Empty;
            _appPoolDetected = true;
            SC_Trace.Write("Get appPool via web functions.");
            var wf = new WebFunctions();
            _applicationPool = GetSiteAppPool(wf);
            if (string.IsNullOrEmpty(_applicationPool))
            {
                SC_Trace.Write("appPool not detected.");
                _appPoolDetected = false;
                new MyResult(this, false);
            }
            else
            {
                try
                {
                    // An exception here is recorded in _errorMessage and ends validation with a
                    // failed result.
                    _appExists = wf.AppPoolsExists(_applicationPool);
                    SC_Trace.Write("appPool exists: {0}", _appExists);
                }
                catch (Exception ex)
                {
                    SC_Trace.Write("Error occurred trying to see if appPool '{0}' exists", _applicationPool);
                    SC_Trace.Write("Exception Message: {0}", ex.Message);
                    _errorMessage = ex.Message;
                    new MyResult(this, false);
                    return;
                }
                new MyResult(this, ValidPipeLineMode());
            }
            SC_Trace.WriteUnindent("End ApplicationPoolPipelineMode Validate");
        }

        private bool ValidPipeLineMode()
        {
            SC_Trace.Write("Start validPipeLineMode");
            var selectedWebFunctionsNonProvider = new WebFunctions(true);

            // Enum.Parse without ignoreCase is case-sensitive and throws when the text is not a
            // ManagedPipelineMode name. For example, "Classic" matches, while "classic" throws.
            var pipeline = selectedWebFunctionsNonProvider.GetPipeLineMode(_applicationPool);
            _currentPipeline = pipeline.ToString();
            if (pipeline == (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), _pipelineMode))
            {
                SC_Trace.Write("Is appPool pipteline mode valid");
                return true;
            }
            return false;
        }

        protected override void OnRepair()
        {
            SC_Trace.WriteIndent("Start ApplicationPoolPipelineMode Repair");
            try
            {
                SC_Trace.Write("Try to set appPool pipeline mode to 'classic' for appPool '{0}'", _applicationPool);
                var selectedWebFunctionsNonProvider = new WebFunctions();
                // The same expected-mode text is parsed into WebFunctions.PipelineMode, so it must
                // name a member of both enums. A parse or set failure is only traced, and Validate
                // still runs in finally.
                selectedWebFunctionsNonProvider.SetAppPoolPipelineMode(
                    _applicationPool, (WebFunctions.PipelineMode)Enum.Parse(typeof(WebFunctions.PipelineMode),
                                                    _pipelineMode));

            }
            catch (Exception ex)
            {
                SC_Trace.Write("Error occurred trying to set appPool pipeline mode to classic for appPool '{0}'", _applicationPool);
                SC_Trace.Write("Exception Message: {0}", ex.Message);
            }
            finally
            {
                this.Validate();
            }

            SC_Trace.WriteUnindent("End ApplicationPoolPipelineMode Repair");
        }

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);

            _pool = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@pool"));
            _site = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@site"));
            _pipelineMode = (string)new Resolver((XmlAttribute)element.SelectSingleNode("@pipelinemode"));
            // A missing or empty pipelinemode attribute falls back to "Classic".
            if (string.IsNullOrEmpty(_pipelineMode))
            {
                _pipelineMode = "Classic";
            }
            SC_Trace.Write("Application Pool: {0}", _pool);
            SC_Trace.Write("Site: {0}", _site);

        }

        /// <summary>
        /// A non-empty pool value is returned as it is. Otherwise the site name is converted to a
        /// numeric site ID and that site's application pool is fetched. An empty site name, or any
        /// exception (including int.Parse on a non-numeric ID), yields an empty string, which
        /// OnValidate treats as "pool not detected".
        /// </summary>
        private string GetSiteAppPool(WebFunctions wf)
        {
            String account = _pool.ToString();
            SC_Trace.Write("Get AppPool via K2SiteName.");
            if (string.IsNullOrEmpty(account))
            {
                SC_Trace.Write("Get K2SiteName");
                String siteName = _site.ToString();
                if (string.IsNullOrEmpty(siteName))
                {
                    account = string.Empty;
                }
                else
                {
                    // Stored before the lookup, so the "not detected" message can still name the
                    // site when the lookup fails.
                    _siteName = siteName;
                    try
                    {
                        SC_Trace.Write("Try to get the site ID for siteName: '{0}'.", siteName);
                        var siteId = int.Parse(wf.GetSiteID(siteName));
                        SC_Trace.Write("SiteID: '{0}'.", siteId);
                        SC_Trace.Write("Try to get AppPool for siteID: '{0}'.", siteName);
                        account = wf.GetAppPoolId(siteId, string.Empty);
                        SC_Trace.Write("AppPool: '{0}'.", account);
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("An error occurred trying to find the appPool for Site '{0}'", siteName);
                        SC_Trace.Write("This could be because the site is not local.");
                        SC_Trace.Write("Exception: '{0}'.", ex.Message);
                        account = string.Empty;
                    }
                }
            }
            SC_Trace.Write("AppPoolAccount: '{0}'.", account);
            return account;
        }


        class MyResult : Result
        {
            public MyResult(Task parent, bool success)
                : base(parent, success)
            {
                Initialize();
            }
            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);
                ApplicationPoolPipelineMode task = (ApplicationPoolPipelineMode)Parent;
                // Only the repairable mode-mismatch branch sets IsWarning back to true. Every
                // other failure renders as an error or plain message.
                this.IsWarning = false;
                if (this.IsSuccess)
                {
                    view.CreateText(Properties.Resources.Line1Pass).ForeColor = System.Drawing.Color.Green;
                    view.CreateText(String.Format(TaskResources.AppPoolPipelineMode_Pass, task._pipelineMode));
                    var message = new StringBuilder();
                    message.AppendLine(String.Format(TaskResources.AppPool_CurrentAppPool, task._applicationPool));
                    message.AppendLine(String.Format(TaskResources.AppPoolPipeLineMode_Value, task._pipelineMode));
                    view.CreateText(message.ToString());
                }
                else
                {

                    // Branches: pool not detected gives a red failure naming the site if one was
                    // given. A detected but missing pool gives a message with no repair. A thrown
                    // existence check shows its error text. Otherwise the modes differ, and a
                    // warning lists current and expected modes with a repair button.
                    if (task._appPoolDetected)
                    {
                        if (task._appExists)
                        {
                            this.IsWarning = true;
                            view.CreateText(Properties.Resources.Line1Warning).ForeColor = System.Drawing.Color.OrangeRed;
                            if (string.IsNullOrEmpty(task._errorMessage))
                            {
                                view.CreateText(TaskResources.AppPoolPipelineMode_Fail);
                                var message = new StringBuilder();
                                message.AppendLine(String.Format(TaskResources.AppPool_CurrentAppPool, task._applicationPool));
                                message.AppendLine(String.Format(TaskResources.AppPoolPipeLineMode_Value, task._currentPipeline));
                                message.AppendLine(String.Format(TaskResources.AppPoolPipelineMode_Expected, task._pipelineMode));
                                view.CreateText(message.ToString());
                                // The button calls the task's Repair directly, which re-validates
                                // and rebuilds this view.
                                view.CreateButtonList().Add(Properties.Resources.Repair, new Action(Parent.Repair));
                                this.CanRepair = true;
                            }
                            else
                            {
                                view.CreateText(task._errorMessage).ForeColor = System.Drawing.Color.Red;
                                this.CanRepair = false;
                            }

                        }
                        else
                        {
                            view.CreateText(String.Format(TaskResources.AppPool_DoesNotExist, task._applicationPool));
                            this.CanRepair = false;
                        }
                    }
                    else
                    {
                        this.IsWarning = false;
                        view.CreateText(Properties.Resources.Line1Fail).ForeColor = System.Drawing.Color.Red;
                        if (string.IsNullOrEmpty(task._siteName))
                        {
                            view.CreateText(TaskResources.AppPool_SiteNotDetected);
                        }
                        else
                        {

                            view.CreateText(String.Format(TaskResources.AppPool_NotDetected, task._siteName));

                        }
                        this.CanRepair = false;
                    }
                }
            }
        }
    }
}
