/*
 * Lists, as information only, the deployment action recorded for each solution in an XML config
 * file under Program Files. OnLoad reads the link url and the file name, and keeps the path only
 * if the file exists. OnValidate rebuilds a name-to-action dictionary from the file's Solution
 * elements. MyResult.GenerateView prints each entry and a link when the dictionary is not empty.
 * Repair does no work and creates the same kind of result.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Resolvers;
using System.Drawing;
using SourceCode.Configuration.Checklist.View;
using System;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Checklist.Tasks
{
    public class SolutionDeploymentState : Task
    {
        private sealed class MyResult : Result
        {
            public MyResult(Model.Task parent, bool success)
                : base(parent, success)
            {
                IsInformation = true;
                CanRepair = false;
                CanRepairAll = false;
                Initialize();
            }

            public override void GenerateView(IDataView view)
            {
                base.GenerateView(view);

                view.CreateText(SourceCode.Configuration.Checklist.Properties.Resources.Line1Information).ForeColor = Color.Blue;
                SolutionDeploymentState task = (SolutionDeploymentState) Parent;

                // With no config file, or no entries other than None, only the information line is
                // shown.
                if (task._stateDictionary.Count > 0)
                {
                    view.CreateText(TaskResources.SolutionDeploymentStateListHeading);
                    view.CreateText();
                    foreach (KeyValuePair<string, string> pair in task._stateDictionary)
                    {
                        // Display name example: "CALRELIO for SharePoint - Core.wsp" becomes
                        // "Core".
                        string name = pair.Key.Replace(".wsp", string.Empty).Replace("CALRELIO for SharePoint - ", string.Empty).Trim();
                        view.CreateText(string.Format("{0}  -  {1}", name,pair.Value));
                    }
                    view.CreateText();
                    view.CreateText(TaskResources.SolutionDeploymentStateLinkTitle);
                    view.CreateLink(task._url, task._url);
                }
            }
        }

        private string _currentState;
        private string _url = string.Empty;
        private string _configFile = string.Empty;
        /// <summary>
        /// Keyed by each solution's Name attribute and filled only by OnValidate.
        /// </summary>
        private readonly Dictionary<string, string> _stateDictionary = new Dictionary<string, string>();

        protected override void OnLoad(XmlElement element, XmlNamespaceManager mgr)
        {
            base.OnLoad(element, mgr);
            _url = new Resolver((XmlAttribute)element.SelectSingleNode("@url")).ToString();

            // Get determence config file from checklist.
            XmlNode node = element.SelectSingleNode("@filename");
            if (node != null)
            {
                _configFile = node.Value;
            }
            // With no filename attribute, _configFile is empty, so the combined path is the
            // Program Files folder itself. File.Exists returns false for a folder, so the path
            // becomes null. Path.Combine returns a rooted filename unchanged.
            _configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), _configFile);
            // If the fule does not exist then we will not display data
            if (!File.Exists(_configFile))
            {
                SC_Trace.Write("Could not find K2ForSharePoint.config file: {0}", _configFile);
                _configFile = null;
            }
        }

        protected override void OnValidate()
        {
            // The dictionary is cleared first, so each validation lists only the current state.
            _stateDictionary.Clear();
            if (!string.IsNullOrEmpty(_configFile))
            {
				var doc = new XmlDocument();
				// With XmlResolver set to null, loading does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(_configFile);
				
				foreach (XmlNode node in doc.SelectNodes("//Solution"))
                {
                    // Solutions whose Action is "None" in any casing are left out. Each Solution
                    // needs both Action and Name attributes, or a NullReferenceException is
                    // thrown.
                    if (!node.Attributes["Action"].Value.Equals("None", StringComparison.OrdinalIgnoreCase))
                    {
                        // Add throws ArgumentException if two Solution elements share a Name. For
                        // example, Name="A.wsp" with Action="Deploy" is stored as A.wsp → Deploy
                        // and shown as "A  -  Deploy".
                        _stateDictionary.Add(node.Attributes["Name"].Value, node.Attributes["Action"].Value);
                    }
                }
                // Reads the inner XML of the root element's Type child, and throws if that child
                // is missing.
                _currentState = doc.DocumentElement.SelectSingleNode("Type").InnerXml;
            }

            // The success argument is false, but the result is marked as information only, with
            // repair turned off.
            new MyResult(this, false);
        }

        protected override void OnRepair()
        {
            //Nothing to do here at present
            new MyResult(this, false);
        }
    }
}
