/*
 * Installs a package file through the inherited InstallFile logic, then records it in a
 * K2ForSharePoint.config file near the destination. Because && short-circuits, Execute only
 * touches the config after the install succeeds. The config step writes a fixed version string.
 * When the install type is not New, it marks the overall type as Upgrade and, unless the state is
 * Reconfigure, the matching solution's action as well. Uninstall does nothing and reports success.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel;

using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Actions.IO;

namespace SourceCode.Install.Package.Actions
{
    public class WspFile : InstallFile
    {
        public WspFile() 
            : base() { }

        #region Properties

        public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
        {
            new TargetParameter("Destination", true)
            {
                DesiredvalueType = DesiredValueType.Folder
            },
            new TargetParameter("InstallState", true)
            {
                DefaultValue = "[CURRENT_INSTALL_STATE]"
            }
        };

        #endregion

        #region Methods

        public override bool Uninstall(Target target)
        {
            return true;
        }

        public override bool Execute(Target target)
        {
            return (Install(target, this) && UpdateK2ForSharePointConfig(target));
        }

        /// <summary>
        ///  Updates the K2ForSharePoint.config file to mark the solution as upgraded.
        /// </summary>
        private bool UpdateK2ForSharePointConfig(Target target)
        {
            try
            {
                // GetDirectoryName drops the last segment of Destination, so a destination of
                // C:\Install\Wsp resolves to C:\Install\K2\K2ForSharePoint.config.
                string k2ForSharePointConfig = Path.Combine(Path.GetDirectoryName(target.GetValue(TargetParameters["Destination"], true)), @"K2\K2ForSharePoint.config");
                string installState = target.GetValue(TargetParameters["InstallState"], true);

                // A missing config is not an error, so Execute can still succeed without it.
                if (!File.Exists(k2ForSharePointConfig))
                {
                    Log.Write("Config file: {0} does not exist, skip Update K2Forsharepoint.config", k2ForSharePointConfig);
                    return true;
                }

                Log.Write("Load file: {0}", k2ForSharePointConfig);
                Log.Write("Update WSP: {0}", Name);

                // Load the config file
                XmlDocument k2ForSharePointConfigXml = new XmlDocument();
                k2ForSharePointConfigXml.Load(k2ForSharePointConfig);

                // Update the installer version
                k2ForSharePointConfigXml.DocumentElement.SelectSingleNode("Version").InnerText = "4.16060.2003.0";

                // find the Wsp to Install
                foreach (XmlNode wspNode in k2ForSharePointConfigXml.DocumentElement.SelectNodes("//Solutions/Solution"))
                {
                    Log.Write("Find node: {0}", Name);
                    Log.Write("WspNode: {0}", wspNode.OuterXml);
                    // Names match case-insensitively, and nodes without a Name attribute are
                    // logged as not valid. Every matching node is handled, so duplicate entries
                    // are each updated.
                    if (wspNode.Attributes["Name"] != null && wspNode.Attributes["Name"].Value.Equals(Name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Write("Found node");

                        // Type is read from the document root, not from the solution node, so one
                        // shared value decides every match. If the element is absent, the code
                        // throws and ends up in the catch.
                        var typeNode = k2ForSharePointConfigXml.DocumentElement.SelectSingleNode("Type");

                        // if installation state is not new, set attribute to upgrade
                        if (typeNode.InnerText != "New")
                        {
                            // install type becomes upgrade
                            typeNode.InnerText = "Upgrade";

                            // if installstate is reconfigure, don't touch the solution action.
                            if (!installState.Equals("Reconfigure"))
                            {
                                // The solution node must carry an Action attribute; without one,
                                // the dereference throws and the update returns false.
                                XmlAttribute updateAction = wspNode.Attributes["Action"];
                                Log.Write("Current wsp action: {0}", updateAction.Value);
                                updateAction.Value = "Upgrade";
                                Log.Write("Set action to upgrade");
                            }
                        }
                        else
                            Log.Write("Node action = New, skipping.");

                    }
                    else
                        Log.Write("Node not valid");
                }

                // Save the config file
                k2ForSharePointConfigXml.Save(k2ForSharePointConfig);
            }
            catch (Exception ex)
            {
                // Any exception, such as unparsable XML or a missing element, is logged as a
                // warning and becomes false, which fails Execute. Nothing is saved in that case,
                // because Save only runs if everything before it succeeded.
                Log.WriteWarning("Could not update K2ForSharePoint.config: {0}", ex.ToString());
                return false;
            }
            return true;
        }

        #endregion
    }
}
