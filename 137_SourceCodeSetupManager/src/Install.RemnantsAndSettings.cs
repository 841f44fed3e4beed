/*
 * Install-time helpers that copy redistributable folders, delete shortcuts and folders of earlier
 * installs, recreate program-menu shortcuts, and back up desktop shortcuts and host server config
 * files. XML settings are carried across in pairs. BackupLoggingNodes and
 * PreserveWebSecuritySettings read nodes out of files into dictionaries. RestoreLoggingNodes and
 * RestoreWebSecuritySettings take those dictionaries and merge the nodes back into the same files,
 * the latter through RestoreSecurityNode and then RemoveDuplicates. Shared state comes from
 * Global.ProductConfig (install directory, license type, previous product IDs) and
 * Global.ScenarioHandler, and most methods catch their own exceptions and only write them to
 * SC_Trace.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.DirectoryServices;
using System.Collections;
using System.Web.Services.Protocols;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Install;
using SourceCode.Install.VariableStore;
using SourceCode.Install.IO;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.IIS;
using SourceCode.Install.SQL;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Classes;
using SourceCode.Install.Licensing;
using SourceCode.SharePoint2013.Common;


namespace SourceCode.SetupManager
{
    partial class Install
    {
        /// <summary>
        /// Check if we are using trust auth in SharePoint
        /// </summary>
        /// <returns></returns>
        private bool GetTrust(string webConfig)
        {
            SC_Trace.Write("Get Trust login");
            try
            {
                XmlDocument _doc = new XmlDocument();
                _doc.Load(webConfig);
                // The XPath has no namespace prefix, so it matches only a forms element in no
                // namespace under an authentication element anywhere in the file; the first match
                // is used.
                XmlNode _node = _doc.DocumentElement.SelectSingleNode(@"//authentication/forms");
                if (_node != null)
                    return (_node.Attributes["loginUrl"].Value.Equals(@"_trust/Login.aspx", StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception _ex)
            {
                // A file that cannot be loaded, or a forms node without a loginUrl attribute (the
                // indexer yields null, so reading Value throws), ends up here and the method
                // returns false.
                SC_Trace.Write("No login node found: {0}", _ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Copies every existing candidate source folder into the runtime and/or designer Redist
        /// folders under the install directory. With all set, both targets are used; otherwise only
        /// the target whose license type matches Global.ProductConfig.LicenseType.
        /// </summary>
        public static void CopyRedist(bool all)
        {
            SC_Trace.WriteIndent("Start copy redist");

            try
            {
                // Find the redist folder
                List<string> _sourceFolderList = new List<string>()
                {
                    Path.Combine(Environment.CurrentDirectory, @"Redist"),
                    Path.Combine(Environment.CurrentDirectory, @"Redistributable")
                };

                string _runtimeFolder = Path.Combine(Global.ProductConfig.InstallDir, @"Setup\Redist");
                string _designerFolder = Path.Combine(Global.ProductConfig.InstallDir, @"K2 SmartForms Setup\Redist");

                // Copy the redist folder to the target folders
                List<string> _targetFolderList = new List<string>();
                // Example: all=false with LicenseType equal to the Runtime string gives only
                // <InstallDir>\Setup\Redist, and a license type matching neither string leaves the
                // target list empty, so nothing is copied.
                if (all)
                {
                    _targetFolderList.Add(_runtimeFolder);
                    _targetFolderList.Add(_designerFolder);
                }
                else
                {
                    if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Runtime)))
                        _targetFolderList.Add(_runtimeFolder);

                    if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Designer)))
                        _targetFolderList.Add(_designerFolder);
                }

                // Both source names are tried in turn. If both exist, both are copied into the
                // same targets, and a missing source is passed over silently apart from the trace
                // line.
                foreach (string _sourceFolder in _sourceFolderList)
                {
                    SC_Trace.Write("Redist source: {0}", _sourceFolder);

                    if (Directory.Exists(_sourceFolder))
                    {
                        SC_Trace.Write("Redist folder exists");
                        foreach (string _folder in _targetFolderList)
                        {
                            SC_Trace.Write("Redist target: {0}", _folder);
                            // This plain case-insensitive string compare keeps a folder from being
                            // copied onto itself. An example is when the current directory is
                            // <InstallDir>\Setup, so the source Setup\Redist equals the runtime
                            // target.
                            if (!_sourceFolder.Equals(_folder, StringComparison.OrdinalIgnoreCase))
                                IOHelper.CopyFolder(_sourceFolder, _folder, "*.*", true);
                            else
                                SC_Trace.Write("Source and target folder matches, will not copy");
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // One try covers every source and target, so a failure partway through stops all
                // copies that would have followed.
                SC_Trace.Write("Could not copy folder: {0}", _ex.ToString());
            }
            SC_Trace.WriteUnindent("End copy redist");
        }

        /// <summary>
        /// Deletes each shortcut name in the fixed list below through GenericDeleteShortcut, all
        /// with the same path pattern; the pattern's placeholders are filled in by that helper, and
        /// the file name is passed separately.
        /// </summary>
        private void RemovePandDBetaRemnants()
        {
            SC_Trace.WriteIndent("Start removal Package and Deployment (Beta) shortcuts");

            foreach (string _shortcut in new List<string>
            {
                "K2 Package and Deployment (Beta).lnk",
                "K2 Package and Deployment (Beta 2).lnk",
                "K2 Package and Deployment (Beta 2 TR).lnk",
                "K2 Package and Deployment (Beta 2 TR2).lnk",
                "K2 Package and Deployment Setup Manager (Beta 2 TR).lnk",
                "K2 Package and Deployment Setup Manager (Beta 2 TR2).lnk",
                "K2 Package and Deployment Setup Manager (Beta 2).lnk",
                "K2 Package and Deployment Setup Manager (Beta).lnk",
                "K2 Package and Deployment Feedback (Beta).lnk",
                "K2 Package and Deployment Feedback (Beta 2).lnk",
                "K2 Package and Deployment Feedback (Beta 2 TR).lnk",
                "K2 Package and Deployment Feedback (Beta 2 TR2).lnk",
                "K2 Package and Deployment Feedback.lnk" })
            {
                Files.UnInstall.GenericDeleteShortcut(@"{0}\{3}\{1}\{2}", _shortcut, false);
            }
            SC_Trace.WriteUnindent("End removal of Package and Deployment (Beta) shortcuts");
        }

        private void RemoveOldK2ConfigurationWizard()
        {
            SC_Trace.WriteIndent("Start removal Sp configuration wizard shortcuts");

            // This call uses a shorter pattern than the other removals, with no {3} placeholder.
            Files.UnInstall.GenericDeleteShortcut(@"{0}\{1}\{2}", @"K2 for SharePoint Configuration Wizard.lnk", false);
        }

        private void RemovePandDRemnants()
        {
            SC_Trace.WriteIndent("Start removal Package and Deployment shortcuts");

            // The two patterns differ: the first has no separator between {0} and {3}, and the
            // second repeats the {1} segment, so each shortcut is looked for at a different depth.
            Files.UnInstall.GenericDeleteShortcut(@"{0}{3}\{1}\{2}", "K2 Package and Deployment Setup Manager.lnk", false);
            Files.UnInstall.GenericDeleteShortcut(@"{0}{3}\{1}\{1}\{2}", "K2 Package and Deployment Feedback.lnk", false);

            // Attempt to remove the Feedback folder since the cleanup moved it to the K2 installation \Help\Web
            try
            {
                SC_Trace.Write("Trying to remove feedback folder");

                SC_Trace.Write("Find any running instances of the feedback app.");
                // Running instances are killed before the delete because Directory.Delete fails on
                // files held open by a live process. If Kill throws, the catch below logs it and
                // the folder is left in place.
                foreach (Process _currentProc in System.Diagnostics.Process.GetProcessesByName("K2 Feedback"))
                {

                    _currentProc.Kill();
                    SC_Trace.Write("Killed running feedback app.");
                }

                string _folder = Path.Combine(Global.ProductConfig.InstallDir, @"Feedback");
                if (Directory.Exists(_folder))
                {
                    // The recursive delete removes the folder with all its contents. It is tried
                    // only when the folder exists, so a missing folder is not an error.
                    Directory.Delete(_folder, true);
                    SC_Trace.Write("Removed Feedback folder");
                }

            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Could not remove feedback directory: {0}", _ex.ToString());
            }
            SC_Trace.WriteUnindent("End removal of Package and Deployment (Beta) shortcuts");
        }

        /// <summary>
        /// Indexes each MessageList/Message element of the logging file by its MsgID attribute,
        /// skipping messages without one. If loading fails, an empty dictionary comes back rather
        /// than null, so RestoreLoggingNodes can always iterate the result.
        /// </summary>
        private Dictionary<string, XmlNode> BackupLoggingNodes(string hostserverLoggingFile)
        {
            SC_Trace.WriteUnindent("Start BackupLoggingNodes");

            Dictionary<string, XmlNode> _retval = new Dictionary<string, XmlNode>();
            try
            {
                XmlDocument _doc = new XmlDocument();
                _doc.Load(hostserverLoggingFile);

                foreach (XmlNode _node in _doc.SelectNodes("//MessageList/Message"))
                {
                    if (_node.Attributes["MsgID"] != null)
                    {
                        string _msgid = _node.Attributes["MsgID"].Value;
                        // For a repeated MsgID the first element in document order is kept.
                        // Example: two Message elements with MsgID 5 leave only the first.
                        if (!_retval.ContainsKey(_msgid))
                        {
                            _retval.Add(_msgid, _node);
                        }
                    }
                }

                SC_Trace.Write("Added {0} nodes to restore list", _retval.Count);
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Unable to backup logging nodes: {0}", _ex.ToString());
            }

            SC_Trace.WriteUnindent("End BackupLoggingNodes");
            return _retval;
        }

        /// <summary>
        /// Appends to the current logging file only those backed-up messages whose MsgID is absent,
        /// so entries already present win over the backup. Example: backup {1,2,3} and file {1,3}
        /// appends only message 2.
        /// </summary>
        private void RestoreLoggingNodes(string hostserverLoggingFile, Dictionary<string, XmlNode> loggingBackup)
        {
            SC_Trace.WriteIndent("Start RestoreLoggingNodes");
            try
            {
                XmlDocument _doc = new XmlDocument();
                _doc.Load(hostserverLoggingFile);

                // Missing messages are collected first and appended afterwards, so every lookup
                // runs against the file as loaded.
                List<XmlNode> _nodesToRestore = new List<XmlNode>();
                foreach (KeyValuePair<string, XmlNode> _kvp in loggingBackup)
                {
                    if (_doc.SelectSingleNode("//MessageList/Message[@MsgID='" + _kvp.Key + "']") == null)
                    {
                        SC_Trace.Write("Found node to restore: {0}", _kvp.Key);
                        _nodesToRestore.Add(_kvp.Value);
                    }
                }

                // All restored messages go into the first MessageList. If the file has none and
                // something must be restored, AppendChild on null throws, the catch logs it, and
                // the file is left unsaved.
                XmlNode _messageList = _doc.SelectSingleNode("//MessageList");
                foreach (XmlNode _node in _nodesToRestore)
                {
                    // ImportNode with deep=true copies the node and its subtree into this
                    // document. The backed-up nodes belong to the XmlDocument created in
                    // BackupLoggingNodes, so they cannot be appended directly.
                    _messageList.AppendChild(_doc.ImportNode(_node, true));
                    SC_Trace.Write("Restored node");
                }

                // The file is saved only after every append has succeeded, and it is saved even
                // when nothing was missing.
                _doc.Save(hostserverLoggingFile);
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Unable to restore logging nodes: {0}", _ex.ToString());
            }

            SC_Trace.WriteUnindent("End RestoreLoggingNodes");
        }

        /// <summary>
        /// Runs the same kind of shortcut and feedback-folder cleanup as RemovePandDRemnants, for
        /// other shortcut names, and only when the license type equals the Designer string; any
        /// other license type is only logged.
        /// </summary>
        private void RemoveBeta2Remnants()
        {
            SC_Trace.WriteIndent("Start Remove beta 2 shortcuts");

            if (Global.ProductConfig.LicenseType.Equals(Helper.GetStringValue(LicenseType.Designer)))
            {
                Files.UnInstall.GenericDeleteShortcut(@"{0}\{3}\{1}\{2}", "BeltaTia (beta 2).lnk", false);
                // These three calls use a pattern that joins the repeated {1} segment and the file
                // name with a space, unlike the first call.
                Files.UnInstall.GenericDeleteShortcut(@"{0}\{3}\{1}\{1} {2}", "Setup Manager (beta 2).lnk", false);
                Files.UnInstall.GenericDeleteShortcut(@"{0}\{3}\{1}\{1} {2}", "Documentation (beta 2).lnk", false);
                Files.UnInstall.GenericDeleteShortcut(@"{0}\{3}\{1}\{1} {2}", "FeedBack (beta 2).lnk", false);

                // Attempt to remove the Feedback folder since the cleanup moved it to the K2 installation \Help\Web
                try
                {
                    SC_Trace.Write("Remove feedback Folder");

                    SC_Trace.Write("Find any running instances of the feedback app.");
                    // As in RemovePandDRemnants, running feedback processes are killed first so
                    // that the recursive delete is not blocked by open files.
                    foreach (Process _currentProc in System.Diagnostics.Process.GetProcessesByName("K2 Feedback"))
                    {

                        _currentProc.Kill();
                        SC_Trace.Write("Killed running feedback app.");
                    }


                    string _folder = Path.Combine(Global.ProductConfig.InstallDir, @"Feedback");
                    if (Directory.Exists(_folder))
                    {
                        Directory.Delete(_folder, true);
                        SC_Trace.Write("Removed Feedback folder");
                    }
                }
                catch (Exception _ex)
                {
                    SC_Trace.Write("Could not remove feedback directory: {0}", _ex.ToString());
                }
            }
            else
            {
                SC_Trace.Write("Skipped remove beta 2");
            }

            SC_Trace.WriteUnindent("End Remove beta 2 shortcuts");
        }

        /// <summary>
        /// For each existing file, keeps its system.webServer/security and
        /// system.web/authentication nodes in a list keyed by file path. Missing files, and files
        /// with neither node, get no entry. One try spans the whole loop, so an exception on one
        /// file stops the rest and returns what was gathered so far.
        /// </summary>
        private Dictionary<string, List<XmlNode>> PreserveWebSecuritySettings(IEnumerable<string> securityFilesToPreserve)
        {
            SC_Trace.WriteIndent("Start preserve web security settings");

            XmlDocument _doc = new XmlDocument();
            Dictionary<string, List<XmlNode>> _preservedSettings = new Dictionary<string, List<XmlNode>>();
            try
            {
                foreach (string _file in securityFilesToPreserve)
                {
                    SC_Trace.Write("Preserve file: {0}", _file);
                    if (File.Exists(_file))
                    {
                        _doc.Load(_file);
                        List<XmlNode> _nodes = new List<XmlNode>();

                        // system.webServer
                        XmlNamespaceManager _nsmgr = XmlGeneral.GetNameSpaceManager(_doc, "ns");

                        // Both lookups use the ns prefix from the namespace manager and start with
                        // //, so the first match anywhere in the file is taken, not only one under
                        // the root.
                        XmlNode _secNode = _doc.SelectSingleNode(@"//ns:system.webServer/ns:security", _nsmgr);
                        if (_secNode != null)
                        {
                            SC_Trace.Write("Preserving security node: {0}", _secNode.OuterXml);
                            _nodes.Add(_secNode);
                        }
                        else
                        {
                            SC_Trace.Write("Could not load security node, node does not exist");
                        }


                        // system.web
                        XmlNode _authNode = _doc.DocumentElement.SelectSingleNode(@"//ns:system.web/ns:authentication", _nsmgr);

                        if (_authNode != null)
                        {
                            SC_Trace.Write("Preserving authentication node: {0}", _authNode.OuterXml);
                            _nodes.Add(_authNode);
                        }
                        else
                        {
                            SC_Trace.Write("Could not load system.web/authentication node, node does not exist");
                        }

                        // A path listed twice in securityFilesToPreserve makes Add throw
                        // ArgumentException, which lands in the catch and ends the loop.
                        if (_nodes.Count > 0)
                            _preservedSettings.Add(_file, _nodes);
                    }
                    else
                    {
                        SC_Trace.Write("File does not exist: {0}", _file);
                    }
                }
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Could not preserve node, error: {0}", _ex.ToString());
            }

            SC_Trace.WriteUnindent("End preserve web security settings");
            return _preservedSettings;
        }

        /// <summary>
        /// RestoreWebSecuritySettings calls this after each preserved file, whether or not the
        /// restore succeeded. The file is saved even when no nested element was found.
        /// </summary>
        private static void RemoveDuplicates(string xml)
        {
            SC_Trace.WriteIndent("Removing duplicates from file: {0}", xml);
            try
            {
                // Load the web.config
                XmlDocument _doc = new XmlDocument();
                _doc.Load(xml);

                XmlNamespaceManager _nsmgr = XmlGeneral.GetNameSpaceManager(_doc, "ns");
                // Only the first system.webServer element is inspected; an element with that name
                // nested inside it has its children moved into the outer one and is then removed.
                XmlNode _webRoot = _doc.SelectSingleNode("//ns:system.webServer", _nsmgr);
                if (_webRoot != null)
                {
                    foreach (XmlNode _childNode in _webRoot.ChildNodes)
                    {
                        if (_childNode.Name == _webRoot.Name)
                        {
                            // AppendChild moves a node that already has a parent, so each pass
                            // takes the inner element's next child, and the loop ends once the
                            // inner element is empty. Example: an outer system.webServer holding
                            // an inner system.webServer that contains security ends up as the
                            // outer element holding security directly.
                            while (_childNode.FirstChild != null)
                                _webRoot.AppendChild(_childNode.FirstChild);
                            _webRoot.RemoveChild(_childNode);
                        }
                    }
                }
                // Save the web.config
                _doc.Save(xml);
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Could not remove duplicates from file. Exception: {0}", _ex.ToString());
            }
            SC_Trace.WriteUnindent("Done removing duplicates from file");
        }

        /// <summary>
        /// Writes each preserved node back into its file through RestoreSecurityNode, picking the
        /// parent and child names from the node's Name; a node with any other name is skipped. Each
        /// file has its own try, so one failing file does not stop the others.
        /// </summary>
        private void RestoreWebSecuritySettings(Dictionary<string, List<XmlNode>> preservedWebSecuritySettings)
        {
            SC_Trace.WriteIndent("Start restore web security settings");

            XmlDocument _doc = new XmlDocument();

            foreach (KeyValuePair<string, List<XmlNode>> _nodeKVP in preservedWebSecuritySettings)
            {
                try
                {
                    SC_Trace.Write("Restore security settings for file: {0}", _nodeKVP.Key);
                    if (File.Exists(_nodeKVP.Key))
                    {
                        // A file that has disappeared since it was preserved is only logged here,
                        // and RemoveDuplicates still runs for it afterwards and logs its own
                        // failure.
                        _doc.Load(_nodeKVP.Key);

                        foreach (XmlNode _node in _nodeKVP.Value)
                        {
                            // The empty catch swallows a failure on one node, so the file's
                            // remaining nodes are still restored and the file is still saved.
                            try
                            {
                                SC_Trace.Write(" Restoring node: {0}", _node.OuterXml);

                                if (_node.Name == "security")
                                    RestoreSecurityNode(_doc, _node, "system.webServer", "security");
                                else if (_node.Name == "authentication")
                                    RestoreSecurityNode(_doc, _node, "system.web", "authentication");

                                SC_Trace.Write("Restored {0} section.", _node.OuterXml);
                            }
                            catch
                            {
                            }
                        }
                        // Each file is saved once, after all of its nodes have been handled.
                        _doc.Save(_nodeKVP.Key);
                    }
                    else
                    {
                        SC_Trace.Write("File does not exist: {0}", _nodeKVP.Key);
                    }
                }
                catch (Exception _ex)
                {
                    SC_Trace.Write("Could not restore security settings for file. Exception: {0}", _ex.ToString());
                }

                // Remove all duplicates, e.g. an empty system.webServer, that overlapping namespaces may leave behind
                RemoveDuplicates(_nodeKVP.Key);
            }

            SC_Trace.WriteUnindent("End restore web security settings");
        }

        /// <summary>
        /// Replaces the childNodeName element under the root's parentNodeName element with a copy
        /// of nodeToRestore, creating the parent if it is absent. Each step has its own try, so a
        /// failed removal still lets the append go ahead. Only doc is changed here; saving is left
        /// to the caller.
        /// </summary>
        private void RestoreSecurityNode(XmlDocument doc, XmlNode nodeToRestore, string parentNodeName, string childNodeName)
        {
            SC_Trace.WriteIndent("Start restoring security node.");
            SC_Trace.Write("Restoring node: {0}", nodeToRestore.OuterXml);

            SC_Trace.Write("Parent node name: {0}", parentNodeName);
            SC_Trace.Write("Child node name: {0}", childNodeName);

            XmlNamespaceManager _nsmgr = XmlGeneral.GetNameSpaceManager(doc, "ns");
            SC_Trace.Write("Default namespace of namespace manager with prefix 'ns': {0}", _nsmgr.DefaultNamespace);

            SC_Trace.Write("Select parent node with: {0}", "//ns:" + parentNodeName);
            // Only a direct child of the document element counts as the parent. If the element
            // sits deeper, it is not found and a new parent is created.
            XmlNode _parentNode = doc.DocumentElement.SelectSingleNode("ns:" + parentNodeName, _nsmgr);
            if (_parentNode == null)
            {
                SC_Trace.Write("Parent node not found, creating node, {0}, with namespace URI: {1}", parentNodeName, doc.DocumentElement.NamespaceURI);

                try
                {
                    // The new parent takes the root's namespace URI so that later ns-prefixed
                    // lookups can match it.
                    _parentNode = doc.CreateElement(parentNodeName, doc.DocumentElement.NamespaceURI);
                    doc.DocumentElement.AppendChild(_parentNode);
                }
                catch (Exception _ex)
                {
                    SC_Trace.Write("Parent node could not be created. Exception: {0}", _ex.Message);
                }
            }

            if (_parentNode != null)
            {
                string _xpathSelectSingle = @"//ns:" + parentNodeName + @"//ns:" + childNodeName;
                SC_Trace.Write("Select child node with: {0}", _xpathSelectSingle);
                // Because the expression starts with //, it searches from the document root rather
                // than only below _parentNode, and returns the first match anywhere. RemoveChild
                // succeeds only when that match is a direct child of _parentNode; otherwise it
                // throws, the catch logs it, and the append still follows.
                XmlNode _preExistingSecurityNode = _parentNode.SelectSingleNode(_xpathSelectSingle, _nsmgr);

                if (_preExistingSecurityNode != null)
                {
                    SC_Trace.Write("Child node found: {0}", _preExistingSecurityNode.OuterXml);
                    SC_Trace.Write("Removing it (to be replaced with the preserved child node)");

                    try
                    {
                        _parentNode.RemoveChild(_preExistingSecurityNode);
                    }
                    catch (Exception _ex)
                    {
                        SC_Trace.Write("Could not remove the child node. Exception: {0}", _ex.Message);
                    }
                }

                try
                {
                    SC_Trace.Write("Appending child node to the parent node.");
                    // ImportNode deep-copies the preserved node into doc, and the copy becomes the
                    // parent's last child.
                    _parentNode.AppendChild(doc.ImportNode(nodeToRestore, true));
                }
                catch (Exception _ex)
                {
                    SC_Trace.Write("Could not append the child node to the parent. Exception: {0}", _ex.Message);
                }
            }
            SC_Trace.WriteUnindent("Done restoring security node");
        }

        /// <summary>
        /// Copies the file named by the HELP global string into Global.ProductConfig.SetupDir, only
        /// on the Upgrade or Install execution path. Other paths and a missing help file are only
        /// logged.
        /// </summary>
        private static void EnsureGSG()
        {
            SC_Trace.WriteIndent("Start Ensure GSG");

            try
            {
                if (Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Upgrade || Global.ScenarioHandler.ExecutionPath == ExecutionPaths.Install)
                {
                    string _file = Global.GetString("HELP");

                    SourceCode.Install.Common.Classes.SC_Trace.Write("Using help file: {0}", _file);
                    if (File.Exists(_file))
                    {
                        string _destinationFile = Path.Combine(Global.ProductConfig.SetupDir, _file);
                        IO.CopyFile(_file, _destinationFile, true);
                    }
                    else
                    {
                        SC_Trace.Write("Could not find help file to copy");
                    }
                }
                else
                {
                    SC_Trace.Write("Not upgrade or install, file will not be copied");
                }
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Error on ensure GSG: {0}", _ex.ToString());
            }

            SC_Trace.WriteUnindent("End Ensure GSG");
        }

        /// <summary>
        /// Each product ID in Global.ProductConfig.PreviousGuids that InstallChecker still reports
        /// as installed is passed to RemoveComponent with true, and RemoveObsoleteComponents is
        /// then called regardless. Nothing is caught here, so a failure in either call reaches the
        /// caller.
        /// </summary>
        private void RemoveAnyRemainingOldComponents()
        {
            SC_Trace.WriteIndent("Start check for any remaining old components.");
            foreach (string _productID in Global.ProductConfig.PreviousGuids)
            {
                if (InstallChecker.IsProductInstalledByGUID(_productID))
                {
                    SC_Trace.Write("Detected a previous install.  Removing...");
                    RemoveComponent(_productID, true);
                }
            }
            RemoveObsoleteComponents();

            SC_Trace.WriteUnindent("End check for any remaining old components.");
        }

        /// <summary>
        /// Recreates the setup, configuration analysis and documentation shortcuts in the program
        /// menu. A shortcut of the same name is deleted first, so each shortcut is always written
        /// fresh.
        /// </summary>
        private void EnsureSetupShortcuts()
        {
            SC_Trace.WriteIndent("Start Ensure setup manager shortcuts.");

            Dictionary<string, string> _shortcutList = new Dictionary<string, string>
            {
                {String.Format(@"{0} Setup Manager.lnk", Global.sProductType), Path.Combine(Global.ProductConfig.InstallDir, @"Setup\Setup.exe")},
                {String.Format(@"{0} Configuration Analysis.lnk", Global.sProductType), Path.Combine(Global.ProductConfig.InstallDir, @"Setup\Setup.exe") + @"|/analyze"},
                {@"K2 Documentation.lnk", @"http://help.example"}
            };

            // One try covers all entries, so an exception on one shortcut leaves the later ones
            // uncreated.
            try
            {
                foreach (KeyValuePair<string, string> _kvp in _shortcutList)
                {
                    string _shortcut = _kvp.Key;
                    // Each value holds a target and optional arguments separated by '|'. Example:
                    // '<InstallDir>\Setup\Setup.exe|/analyze' splits into target
                    // '<InstallDir>\Setup\Setup.exe' and arguments '/analyze', and a value with no
                    // '|' gets empty arguments.
                    string[] _split = _kvp.Value.Split('|');
                    string _lnkPath = _split[0];
                    string _args = _split.Length > 1 ? _split[1] : string.Empty;

                    SC_Trace.Write("Shortcut: {0}", _shortcut);
                    SC_Trace.Write("Path: {0}", _lnkPath);
                    SC_Trace.Write("Args: {0}", _args);

                    // The folder is the [PROGRAMMENUFOLDER] variable joined with the product type.
                    // If that folder does not exist, the all-users program menu is tried instead,
                    // and if neither exists the shortcut is skipped with a log line.
                    string shortcutFolder = Path.Combine(Config.GetVariable("[PROGRAMMENUFOLDER]"), Global.sProductType);

                    if (!Directory.Exists(shortcutFolder))
                    {
                        shortcutFolder = Path.Combine(DefaultFolderPaths.GetAllUsersProgramMenu(), Global.sProductType);
                    }

                    if (Directory.Exists(shortcutFolder))
                    {
                        string shortcutPath = Path.Combine(shortcutFolder, _shortcut);
                        if (File.Exists(shortcutPath))
                        {
                            IO.DeleteFile(shortcutPath, false);
                        }
                        else
                        {
                            SC_Trace.Write("Previous shortcut not found.");
                        }

                        SC_Trace.Write("New Shortcut: '{0}' Arguments: '{1}'", _lnkPath, _args);

                        // Only the entry whose name contains Documentation gets an explicit icon,
                        // Bin\BPStudio.ico under [INSTALLDIR]; the others pass an empty icon path.
                        if (_shortcut.Contains("Documentation"))
                        {
                            WSHFunctions.CreateShortcut(shortcutPath, _lnkPath, _args, Path.Combine(Config.GetVariable("[INSTALLDIR]"), @"Bin\BPStudio.ico"));
                        }
                        else
                        {
                            WSHFunctions.CreateShortcut(shortcutPath, _lnkPath, _args, string.Empty);
                        }

                    }
                    else
                    {
                        SC_Trace.Write("Could not create setup manager shortcut.  Directory does not exist.");
                    }
                }
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Could not create shortcut. Exception: {0}", _ex.ToString());
            }
            SC_Trace.WriteUnindent("End Ensure setup manager shortcuts.");
        }

        /// <summary>
        /// Applies the same delete-and-recreate steps as EnsureSetupShortcuts to the single forms
        /// documentation shortcut. It goes in a fixed two-level subfolder of the program menu, with
        /// the same all-users fallback, and always gets the BPStudio.ico icon.
        /// </summary>
        private void EnsureSFShortcuts()
        {

            Dictionary<string, string> _shortcutList = new Dictionary<string, string>
            {
                {@"K2 smartforms Documentation.lnk", @"http://help.example/en/index.aspx/formshelp.aspx"}
            };

            try
            {
                foreach (KeyValuePair<string, string> _kvp in _shortcutList)
                {
                    string _shortcut = _kvp.Key;
                    string[] _split = _kvp.Value.Split('|');
                    string _lnkPath = _split[0];
                    string _args = _split.Length > 1 ? _split[1] : string.Empty;

                    SC_Trace.Write("Shortcut: {0}", _shortcut);
                    SC_Trace.Write("Path: {0}", _lnkPath);
                    SC_Trace.Write("Args: {0}", _args);

                    string shortcutFolder = Path.Combine(Config.GetVariable("[PROGRAMMENUFOLDER]"), @"K2 belbera\K2 smartforms");

                    if (!Directory.Exists(shortcutFolder))
                    {
                        shortcutFolder = Path.Combine(DefaultFolderPaths.GetAllUsersProgramMenu(), @"K2 belbera\K2 smartforms");
                    }

                    if (Directory.Exists(shortcutFolder))
                    {
                        string shortcutPath = Path.Combine(shortcutFolder, _shortcut);
                        if (File.Exists(shortcutPath))
                        {
                            IO.DeleteFile(shortcutPath, false);
                        }
                        else
                        {
                            SC_Trace.Write("Previous SF shortcut not found.");
                        }

                        SC_Trace.Write("New Shortcut: '{0}' Arguments: '{1}'", _lnkPath, _args);

                        WSHFunctions.CreateShortcut(shortcutPath, _lnkPath, _args, Path.Combine(Config.GetVariable("[INSTALLDIR]"), @"Bin\BPStudio.ico"));
                    }
                    else
                    {
                        SC_Trace.Write("Could not create SF setup manager shortcut.  Directory does not exist.");
                    }
                }
            }
            catch (Exception _ex)
            {
                SC_Trace.Write("Could not create shortcut. Exception: {0}", _ex.ToString());
            }
            SC_Trace.WriteUnindent("End Ensure setup manager shortcuts.");
        }

        /// <summary>
        /// Returns the common (all-users) desktop folder by asking SHGetFolderPath for
        /// CSIDL_COMMON_DESKTOPDIRECTORY into a buffer of MAX_PATH capacity, with no window, no
        /// token and flags 0.
        /// </summary>
        public static string getPubDesktop()
        {
            System.Text.StringBuilder _path = new System.Text.StringBuilder(MAX_PATH);
            SHGetFolderPath(IntPtr.Zero, CSIDL_COMMON_DESKTOPDIRECTORY, IntPtr.Zero, 0, _path);
            return _path.ToString();

        }

        /// <summary>
        /// Copies each file on the common desktop whose path contains the literal marker into a
        /// backup folder under the install directory, creating that folder first if needed.
        /// </summary>
        private static void BackupDesktopIcon()
        {
            SC_Trace.WriteIndent("Start Desktop Backup");

            try
            {
                String _backup = Path.Combine(Global.ProductConfig.InstallDir, "backup");
                String _pubDesktop = getPubDesktop();
                SC_Trace.Write("Retrieved desktop directory: {0}", _pubDesktop);
                String[] _list = System.IO.Directory.GetFiles(_pubDesktop);

                SC_Trace.Write("Start create backup folder");

                if (!Directory.Exists(_backup))
                {
                    Directory.CreateDirectory(_backup);
                    SC_Trace.Write("Backup directory created");
                }

                foreach (string _file in _list)
                {
                    SC_Trace.Write("Get all K2 shortcuts from desktop");
                    // The test runs on the full path returned by GetFiles, not only the file name,
                    // and is case-sensitive.
                    if (_file.Contains("K2"))
                    {
                        SC_Trace.Write("Start backup");
                        // The target path is built by replacing the desktop path with the backup
                        // path. Example: <desktop>\x.lnk becomes <InstallDir>\backup\x.lnk.
                        IO.CopyFile(_file, _file.Replace(_pubDesktop, _backup), false);
                    }
                }

                SC_Trace.WriteUnindent("Desktop icons successfully backed up");
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Desktop backup failed " + ex.ToString());
            }

        }

        /// <summary>
        /// Copies the two config files under Host Server\Bin to the same path with '_backup'
        /// appended, and skips a file that does not exist. Nothing is caught here, so a copy
        /// failure reaches the caller.
        /// </summary>
        private void PreserveHostServerConfig()
        {
            SC_Trace.WriteIndent("Start preserve hostserver config");

            string[] _files = new string[] { Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.config"), Path.Combine(Global.ProductConfig.InstallDir, @"Host Server\Bin\K2HostServer.exe.config") };
            foreach (string _file in _files)
            {
                if (File.Exists(_file))
                {
                    IO.CopyFile(_file, _file + "_backup", true);
                }
            }

            SC_Trace.WriteUnindent("End preserve hostserver config");
        }
    } 
}
