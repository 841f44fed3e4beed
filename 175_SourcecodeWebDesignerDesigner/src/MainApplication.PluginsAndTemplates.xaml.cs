/*
 * Loads designer plugins, applies a process template named in the input data, saves the process
 * through the SOAP service and keeps a recent-process list in isolated storage. Plugin loading is
 * counted in _pluginToLoadCount: each dependency download and each plugin adds one, and each
 * finished download or PluginLoaded event removes one in CheckAllPluginsLoaded. When the count
 * drops to zero, startup finishes: the ribbon is loaded, the welcome screen or process settings
 * are shown, and a process named in the input data is opened. Input data is an XML document of
 * items, each with a Name child and a Value child.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Net;
using Sourcecode.WebDesigner.Designer.FrameworkInterop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using Sourcecode.WebDesigner.Designer.DragDrop;
using Sourcecode.WebDesigner.Designer.Ribbon;
using System.Windows.Browser;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Text;


namespace Sourcecode.WebDesigner.Designer
{
    public partial class MainApplication : UserControl, IDragDrop, IContent, IContextMenu
    {
        #region Properties
        /// <summary>
        /// Plugin classes keyed by upper-case name; ConfigurePlugins adds only the TOPBARPLUGIN
        /// entry here.
        /// </summary>
        public Dictionary<string, DesignerClass> Classes
        {
            get
            {
                return _classes;
            }
        }

        /// <summary>
        /// Configured plugins keyed by SettingsFileName or an upper-case name such as
        /// "PROCESSRIGHTS"; filled by ConfigurePlugins.
        /// </summary>
        public Dictionary<string, DesignerPlugin> Plugins
        {
            get
            {
                return _plugins;
            }
        }
        #endregion

        #region Scriptable Members
        /// <summary>
        /// Exposed to page script. Sends the process XML to the web service; the completion
        /// handlers hide the loader and raise OnProcessSaved.
        /// </summary>
        [ScriptableMember]
        public void SaveProcess()
        {
            try
            {
                // This branch uses the save call that takes no user name and no InputData; every
                // other case uses SaveProcessXMLAsync with the "Saved" argument.
                if (_processIsReadonly && _processIdProvided && _processApprovalEnabled)
                {
                    FrameworkInteropSoapClient webService = Page.GetFrameworkInteropSoapClient();

                    webService.SaveProcessXmlNoUserNameCompleted += new EventHandler<SaveProcessXmlNoUserNameCompletedEventArgs>(c_SaveProcessXmlNoUserNameCompleted);
                    String processXml = MainApplicationControl.Process.GetXml();
                    webService.SaveProcessXmlNoUserNameAsync((int)MainApplicationControl.Process.ID, MainApplicationControl.Process.FullName, processXml, MainApplicationControl.QueryString);

                }
                else
                {
                    FrameworkInteropSoapClient webService = Page.GetFrameworkInteropSoapClient();

                    webService.SaveProcessXMLCompleted += new EventHandler<SaveProcessXMLCompletedEventArgs>(c_SaveProcessXMLCompleted);
                    String processXml = MainApplicationControl.Process.GetXml();
                    webService.SaveProcessXMLAsync((int)MainApplicationControl.Process.ID, MainApplicationControl.Process.FullName, MainApplicationControl.InputData, processXml, MainApplicationControl.QueryString, "Saved");     
                }
            }
            catch(Exception ex)
            {
                // When the call cannot start, the completion handler is still invoked with a
                // made-up error result. Because that result carries a non-null Error, the handler
                // hides the loader and shows the message without calling OnProcessSaved.
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_SaveProcessXMLCompleted(null, new SaveProcessXMLCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
                HideLoaderAnimation();
            }
        }

        /// <summary>
        /// Exposed to page script; reports whether the current process has unsaved changes.
        /// </summary>
        [ScriptableMember]
        public bool ProcessIsDirty()
        {
            return this.Process.IsDirty;
        }

        /// <summary>
        /// Exposed to page script; returns the serialized XML of the current process.
        /// </summary>
        [ScriptableMember]
        public string GetProcessXML()
        {
            return MainApplicationControl.Process.GetXml();
        }
        #endregion

        /// <summary>
        /// Moves or adds a process to the end of the recent list, so the last entry is the most
        /// recent. An entry matches if it has the same Id attribute or the same Name ignoring case.
        /// Example: with a list [A, B, C] and B saved again, the list becomes [A, C, B]. Any
        /// failure clears the whole list and persists the empty list.
        /// </summary>
        internal void AddRecentProcess(string processName, string processXml)
        {
            bool processExist = false;
            try
            {
                XDocument xdoc = XDocument.Parse(processXml);
                // Single throws unless the root has exactly one Id attribute; the outer catch then
                // clears the list.
                int processId = int.Parse(xdoc.Root.Attributes().Single(tmp => tmp.Name == "Id").Value);
                bool restart = true;
                // Removing from the list while a foreach runs over it would make the enumerator
                // throw, so every removal breaks out of the loop. A corrupt entry sets restart so
                // the scan starts again on the shortened list.
                while (restart)
                {
                    restart = false;
                    foreach (string processString in _recentProcesses)
                    {
                        try
                        {
                            xdoc = XDocument.Parse(processString);
                            int id = int.Parse(xdoc.Root.Attributes().Single(tmp => tmp.Name == "Id").Value);
                            string name = xdoc.Root.Attribute("Name").Value;
                            if (id == processId || string.Compare(name, processName, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                processExist = true;
                                // Remove followed by Add moves the matching entry to the end;
                                // break ends the scan before the enumerator sees the change.
                                _recentProcesses.Remove(processString);
                                _recentProcesses.Add(processXml);
                                break;
                            }
                        }
                        catch
                        {
                            // An entry that cannot be parsed, or has no Id or Name, is dropped
                            // instead of failing the whole update.
                            _recentProcesses.Remove(processString);
                            restart = true;
                            break;
                        }
                    }
                }

                if (!processExist)
                {
                    // Evicts from the front, which holds the oldest entries, until there is room.
                    // Example: with MaximumFavouriteTemplates 5 and 5 entries, the first is
                    // removed (4 left) and the new one is added, giving 5.
                    while (_recentProcesses.Count >= MaximumFavouriteTemplates)
                        foreach (string name in _recentProcesses)
                        {
                            _recentProcesses.Remove(name);
                            break;
                        }
                    
                    _recentProcesses.Add(processXml);
                }

                SaveRecentProcesses();
            }

            catch (Exception ex)
            {
                Page.MainPage.ShowMessage("AddRecentProcess()\r" + ex.Message + "\r" + ex.StackTrace, false, true);
                _recentProcesses.Clear();
                SaveRecentProcesses();
            }
        }

        #region RecentProcesses Property
        /// <summary>
        /// Raw XML strings, one per process, oldest first; SaveRecentProcesses writes them in this
        /// order.
        /// </summary>
        internal List<string> RecentProcesses
        {
            get
            {
                return _recentProcesses;
            }
        }
        #endregion

        #region ConfigurePlugins
        /// <summary>
        /// Creates a plugin for each known root element that is present and registers it under a
        /// fixed key. Single throws if an element name appears more than once, and Dictionary.Add
        /// throws if a key is already registered, so this can run only once per instance.
        /// </summary>
        private void ConfigurePlugins(XDocument designerPluginXml)
        {
            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "Settings") > 0)
                _plugins.Add(SettingsFileName, GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "Settings")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "ProcessRights") > 0)
                _plugins.Add("PROCESSRIGHTS", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "ProcessRights")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "MainScreenSettings") > 0)
                _plugins.Add("MAINSCREENSETTINGS", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "MainScreenSettings")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "ClientEmail") > 0)
                _plugins.Add("CLIENTEMAIL", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "ClientEmail")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "EscalationEmail") > 0)
                _plugins.Add("ESCALATIONEMAIL", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "EscalationEmail")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "Escalations") > 0)
                _plugins.Add("MULTIESCALATIONS", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "Escalations")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "ProcessCategories") > 0)
                _plugins.Add("PROCESSCATEGORIES", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "ProcessCategories")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "ProcessLoadPreprocessor") > 0)
                _plugins.Add("PROCESSLOADPREPROCESSOR", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "ProcessLoadPreprocessor")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "ProcessDeployValidation") > 0)
                _plugins.Add("PROCESSDEPLOYVALIDATION", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "ProcessDeployValidation")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "Where") > 0)
                _plugins.Add("WHERE", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "Where")));

            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "What") > 0)
                _plugins.Add("WHAT", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "What")));


            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "FormPlugin") > 0)
                _plugins.Add("FORMPLUGIN", GetPlugin(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "FormPlugin")));

            // The top bar plugin is stored as a DesignerClass in _classes instead of going through
            // GetPlugin, so it adds to the pending count and subscribes to PluginLoaded itself.
            if (designerPluginXml.Root.Elements().Count(tmp => tmp.Name == "TopBarPlugin") > 0)
            {
                _pluginToLoadCount++;
                DesignerClass designerClass = new DesignerClass(designerPluginXml.Root.Elements().Single(tmp => tmp.Name == "TopBarPlugin"));
                designerClass.PluginLoaded += new EventHandler(plugin_PluginLoaded);
                _classes.Add("TOPBARPLUGIN", designerClass);
            }
        }
        #endregion

        #region LoadPlugins
        /// <summary>
        /// Completion of one dependency download. The assembly stream is loaded into the
        /// application. When the last expected dependency arrives, the plugins are configured. A
        /// failed download is never counted in _dependenciesLoadedCount, so in that case
        /// ConfigurePlugins does not run.
        /// </summary>
        private void OnPluginDependencyLoaded(object sender, OpenReadCompletedEventArgs e)
        {
            try
            {
                AssemblyPart assemblyPart = new AssemblyPart()
                 {

                 };
                // e.Result throws when the download failed; the catch then reports e.Error and its
                // inner exception.
                assemblyPart.Load(e.Result);
                _dependenciesLoadedCount++;

                if (_dependenciesLoadedCount == _dependencyCount)
                {
                    XDocument designerFile = XDocument.Parse(this.DesignerPlugins);
                    // ConfigurePlugins runs before the CheckAllPluginsLoaded call below. The new
                    // plugins raise the pending count before this download's own decrement, so the
                    // count cannot reach zero while those plugins are still loading.
                    ConfigurePlugins(designerFile);
                }
            }
            catch (Exception ex)
            {
                if (e.Error != null)
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadPlugin + "\r" + ex.Message + "\r" + e.Error.Message + "\r" + (e.Error.InnerException != null ? e.Error.InnerException.Message : ""),false);
                else
                    Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_UnableToLoadPlugin + "\r" + ex.Message + "\r" + e.Result + "\r" + (ex.InnerException != null ? ex.InnerException.Message : ""), false);
            }
            // Runs on success and on failure, so every download started in LoadPlugins removes its
            // own count.
            CheckAllPluginsLoaded();
        }

        #region LoadPlugins
        /// <summary>
        /// Starts loading plugins from the DesignerPlugins XML. Dependencies listed under a
        /// Dependencies element are downloaded first, and ConfigurePlugins waits until all of them
        /// have loaded. With no Dependencies element, the plugins are configured at once.
        /// </summary>
        private void LoadPlugins()
        {
            lock (this)
            {
                ShowLoaderAnimation();
                XDocument designerFile = XDocument.Parse(this.DesignerPlugins);

                if (designerFile.Root.Elements().Any(tmp => tmp.Name == "Dependencies"))
                {
                    // Set before any download starts, so OnPluginDependencyLoaded compares against
                    // the full count even if a download completes early.
                    _dependencyCount = designerFile.Root.Element("Dependencies").Elements().Count();
                    foreach (XElement el in designerFile.Root.Element("Dependencies").Elements())
                    {
                        _pluginToLoadCount++;
                        String dependency = el.Value;

                        // Puts the FileVersion value from the hosting page into the file name.
                        // Example: "Plugins/x.bin" with version "3" becomes "Plugins/x.3.bin".
                        // Replace changes every ".bin" in the path.
                        string version = HtmlPage.Document.GetElementById("FileVersion").GetAttribute("value");
                        dependency = dependency.Replace(".bin", "." + version + ".bin");

                        WebClient webClient = new WebClient();
                        webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(OnPluginDependencyLoaded);
                        webClient.OpenReadAsync(new Uri(dependency, UriKind.Relative), this);
                    }
                }
                else
                {
                    ConfigurePlugins(designerFile);
                }
            }
        }
        #endregion
        #endregion

        #region LoadQueryString
        /// <summary>
        /// Adds a string data field to the process for each ';'-separated entry in the DataFields
        /// input item. "City=Paris;Zip" gives City with default Paris, and Zip with no default set.
        /// The Name match here is case-sensitive.
        /// </summary>
        private void LoadDataFields()
        {
            XElement xe = XDocument.Parse(this.InputData).Root.Elements().FirstOrDefault(el => el.Elements().Any(el2 => el2.Name == "Name" && el2.Value == "DataFields"));

            if (xe == null)
                return;

            foreach (string value in xe.Elements().Single(el => el.Name == "Value").Value.Split(';'))
            {
                DataField dataField = new DataField();
                dataField.Name = value;

                if (value.Contains("="))
                {
                    // RemoveEmptyEntries drops empty parts, so "=x" gives values ["x"]: the name
                    // becomes "x" and the default is empty.
                    string[] values = value.Split(new string[]{"="}, StringSplitOptions.RemoveEmptyEntries);
                    dataField.Name = values.Length > 0 ? values[0] : dataField.Name;
                    dataField.DefaultValue = values.Length > 1 ? values[1] : string.Empty;
                }
                dataField.Type = "system.string";
                dataField.UIType = "system.string";
                dataField.DisplayType = Sourcecode.WebDesigner.Designer.Resources.DataFieldControl_TypeComboString;
                _process.DataFields.Add(dataField);
            }
        }
        #endregion

        #region LoadTemplate
        /// <summary>
        /// Applies a named template only when the input data has no ProcessId item; otherwise the
        /// method returns without asking for templates. The template list arrives in
        /// c_GetProcessTemplatesCompleted.
        /// </summary>
        private void LoadTemplate()
        {
            XElement xe;

            if (TryGetInputDataElement("ProcessId", out xe))
                return;
            try
            {
                FrameworkInteropSoapClient webService = Page.GetFrameworkInteropSoapClient();

                webService.GetProcessTemplatesCompleted += new EventHandler<GetProcessTemplatesCompletedEventArgs>(c_GetProcessTemplatesCompleted);
                webService.GetProcessTemplatesAsync(MainApplicationControl.ContextType, MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                // Sends an Error document through the normal completion path; GetTemplateIdToLoad
                // then shows the failure if a TemplateName was requested.
                c_GetProcessTemplatesCompleted(null, new GetProcessTemplatesCompletedEventArgs(new object[] { "<Error>" + ex.Message + "</Error>" }, ex, false, null));
            }
        }

        /// <summary>
        /// Returns true and sets element to the input item whose Name child equals elementName,
        /// ignoring case. Callers read that item's Value child. The input data is parsed again on
        /// every call.
        /// </summary>
        private bool TryGetInputDataElement(string elementName, out XElement element)
        {
            XDocument qsXml = XDocument.Parse(this.InputData);

            element = qsXml.Root.Elements().FirstOrDefault(el => el.Elements().Any(el2 => el2.Name == "Name" && StringComparer.OrdinalIgnoreCase.Equals(el2.Value, elementName)));

            if (element == null)
                return false;
            return true;
        }

        /// <summary>
        /// Loads the template whose name matches the TemplateName input item; an id of 0 means no
        /// match, no TemplateName item, or an error document.
        /// </summary>
        private void c_GetProcessTemplatesCompleted(object sender, GetProcessTemplatesCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                int templateId = GetTemplateIdToLoad(e.Result);
                if (templateId == 0)
                    return;

                LoadTemplateById(templateId);
            }
            else
            {
                // The result of GetTemplateIdToLoad is ignored here; it is called only so the
                // error document is reported.
                GetTemplateIdToLoad("<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>");
            }
        }

        /// <summary>
        /// Returns the id of the listed template named by the TemplateName input item, or 0. When
        /// the data is an Error document, a message is shown instead. That happens only if a
        /// TemplateName item exists, because the method returns 0 before parsing otherwise.
        /// </summary>
        int GetTemplateIdToLoad(string data)
        {
            
            XElement xe;
            if (!TryGetInputDataElement("TemplateName", out xe))
                return 0;

            string templateName = xe.Elements().Single(el => el.Name == "Value").Value;

            XDocument xdoc = XDocument.Parse(data);
            if (StringComparer.OrdinalIgnoreCase.Equals(xdoc.Root.Name.LocalName, "Error"))
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_NoProcessTemplatesLoaded + "\r\r" + Page.GetErrorMessage(xdoc), false);
            }

            else
            {
                // The first template whose name matches wins; later duplicates are ignored.
                foreach (XElement template in xdoc.Root.Elements())
                {
                    int templateId = GetTemplateId(template, templateName);
                    if (templateId != 0)
                    {
                        return templateId;
                    }
                }//end foreach
            } // end else

            return 0;
        }

        /// <summary>
        /// Returns the template's id when its name attribute equals templateName ignoring case,
        /// otherwise 0. Single throws if the name or id attribute is missing. A non-numeric id
        /// gives 0.
        /// </summary>
        private int GetTemplateId(XElement element, string templateName)
        {
            var att = element.Attributes();
            string name = att.Single(tmp => tmp.Name == "name").Value;
            if (StringComparer.OrdinalIgnoreCase.Equals(name, templateName))
            {
                int id;
                if (int.TryParse(att.Single(tmp => tmp.Name == "id").Value, out id))
                {
                    return id;
                }
            }
            return 0;
        }

        /// <summary>
        /// Requests the template XML; c_GetProcessTemplateXmlCompleted pastes it into the process.
        /// </summary>
        private void LoadTemplateById(int templateId)
        {
            try
            {
                FrameworkInteropSoapClient webService = Page.GetFrameworkInteropSoapClient();

                webService.GetProcessTemplateXmlCompleted += new EventHandler<GetProcessTemplateXmlCompletedEventArgs>(c_GetProcessTemplateXmlCompleted);
                webService.GetProcessTemplateXmlAsync(templateId, MainApplicationControl.QueryString);
            }
            catch (Exception ex)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + ex.Message, false);
                c_GetProcessTemplateXmlCompleted(null,new GetProcessTemplateXmlCompletedEventArgs(new object[]{"<Error>" + ex.Message + "</Error>"}, ex,false,null));
            }
        }

        private void c_GetProcessTemplateXmlCompleted(object sender, GetProcessTemplateXmlCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The selection is reset to the first line of the first activity before OnPaste,
                // so the paste acts on that selection. This needs at least one activity with at
                // least one line.
                MainApplicationControl.Process.SelectionService.Clear();
                MainApplicationControl.Process.SelectionService.Add(MainApplicationControl.Process.Activities[0].Lines[0]);

                MainApplicationControl.Process.ToolService.OnPaste(e.Result);
                MainApplicationControl.Designer.Refresh();
            }
            else
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
            }

        }
        #endregion

        /// <summary>
        /// Wraps a plugin element, notes whether any plugin asks for auto-configuration, and adds
        /// it to the pending count until its PluginLoaded event fires.
        /// </summary>
        private DesignerPlugin GetPlugin(XElement elPlugin)
        {
            DesignerPlugin plugin = new DesignerPlugin(elPlugin);
            if (plugin.AutConfigure)
                _firstTimeAutoConfigure = true;

            _pluginToLoadCount++;
            plugin.PluginLoaded += new EventHandler(plugin_PluginLoaded);
            return plugin;
        }

        private void plugin_PluginLoaded(object sender, EventArgs e)
        {
            CheckAllPluginsLoaded();
        }

        /// <summary>
        /// Removes one pending load under the lock. When nothing is left pending, it finishes
        /// startup: ribbon, loader, welcome screen or process settings, UnlockProcess(0), and then
        /// loading the process from the input data if requested.
        /// </summary>
        private void CheckAllPluginsLoaded()
        {
            lock (this)
            {
                _pluginToLoadCount--;

                if (_pluginToLoadCount <= 0)
                {
                    TopRibbon.Load();
                    HideLoaderAnimation();

                    if (_showWelcomeAfterPluginsLoaded)
                    {
                        ShowWelcomeScreen(true);
                    }
                    else if (forceNotDisplayWelcome && !_processIdProvided)
                    {
                        MainApplicationControl.CheckNavigatorHide();
                        MainApplicationControl.ShowProcessSettings(false);
                    }

                    UnlockProcess(0);

                    if (_loadProcess)
                    {
                        // Single requires exactly one input item with a Name child of exactly
                        // "ProcessId" and one Value child; otherwise it throws.
                        int processId = int.Parse(XDocument.Parse(this.InputData).Root.Elements().Single(tmp => tmp.Elements().Where(tmp2 =>
                            tmp2.Name == "Name" && tmp2.Value == "ProcessId").Count() > 0).Elements().Single(tmp => tmp.Name == "Value").Value);
                        _tempShowWelcome = false;
                        this.Designer.Visibility = System.Windows.Visibility.Collapsed;
                        ShowLoaderAnimation();
                        // StartupProcessLoaded is attached before LoadProcess starts, so it is in
                        // place when ProcessLoaded is raised.
                        this.ProcessLoaded += new EventHandler(StartupProcessLoaded);
                        this.LoadProcess(processId, null, _processSharedType);
                    }
                }
            }
        }

        #region SaveProcess
        /// <summary>
        /// Completion for the save call without a user name. The loader is hidden in both cases,
        /// and OnProcessSaved runs only when there is no error.
        /// </summary>
        void c_SaveProcessXmlNoUserNameCompleted(object sender, SaveProcessXmlNoUserNameCompletedEventArgs e)
        {
            HideLoaderAnimation();

            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                return;
            }
            OnProcessSaved(e.Result);
        }

        /// <summary>
        /// Completion for the standard save call; it is also called directly by SaveProcess with a
        /// made-up error result.
        /// </summary>
        private void c_SaveProcessXMLCompleted(object sender, SaveProcessXMLCompletedEventArgs e)
        {
            HideLoaderAnimation();

            if (e.Error != null)
            {
                Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message, false);
                return;
            }
            OnProcessSaved(e.Result);
        }
        #endregion

        /// <summary>
        /// Writes the recent list as one "&lt;recent&gt;" document made of the stored XML strings,
        /// oldest first. The key includes UserName and ContextType, so each user and context has a
        /// separate list.
        /// </summary>
        private void SaveRecentProcesses()
        {
            StringBuilder recentProcesses = new StringBuilder();
            recentProcesses.Append("<recent>");
            foreach (string process in _recentProcesses)
            {
                recentProcesses.Append(process);
            }
            recentProcesses.Append("</recent>");
            Page.SaveIsolatedStorageFile("RECENTPROCESSES_" + UserName + "_" + ContextType, recentProcesses.ToString());
        }
    }
}
