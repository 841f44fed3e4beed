/*
 * Repairs the Windows-authentication providers list in an XML config file and writes it back to
 * the same path. The constructor registers a required ConfigFilePath parameter and hands
 * EnsureIntegrity to the base class as its RetryMethod. EnsureIntegrity checks that the file
 * exists, runs FixConfigProviders on the loaded document, unlocks the file and saves over it.
 * FixConfigProviders puts one fresh clear element first and drops repeated add elements, keeping
 * the first of each value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Logging;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.Install.Package.Actions.IIS
{
    /// <summary>
    /// Corrects the configuration when migrating 32 to 64 bit k2 servers where 64 bit does not install
    /// Kerberose support.
    /// </summary>
    public sealed class EnsureProviderIntegrity : RetryableAction
    {
        /// <summary>
        /// Creats a new instance of EnsureProviderIntegrity.
        /// </summary>
        public EnsureProviderIntegrity()
        {
            this.TargetParameters.AddRange(new TargetParameterCollection
            {
                new TargetParameter("ConfigFilePath", true) { DesiredvalueType = DesiredValueType.File, Required = true },
            });

            this.RetryMethod = this.EnsureIntegrity;
        }

        /// <summary>
        /// Returns true once the file is rewritten; a missing file throws FileNotFoundException
        /// instead of returning false.
        /// </summary>
        private bool EnsureIntegrity(Target target)
        {
            var configFilePath = target.GetValue(this.TargetParameters["ConfigFilePath"]);
            if (!System.IO.File.Exists(configFilePath))
            {
                throw new System.IO.FileNotFoundException("Could not find file: " + configFilePath);
            }

            Log.Write("configFilePath: {0}", configFilePath);
            var result = FixConfigProviders(XDocument.Load(configFilePath));
            Log.Write("Config provider integrity confirmed.");

            SourceCode.Install.IO.IOHelper.UnlockFile(configFilePath);

            result.Save(configFilePath);
            return true;
        }

        /// <summary>
        /// Corrects the providers configuration when migrating to 64 bit systems.
        /// </summary>
        /// <param name="doc">An XML document representing a configuration file to correct.</param>
        /// <returns>The changed XML document with corrected configuration providers.</returns>
        public static XDocument FixConfigProviders(XDocument doc)
        {
            Log.WriteIndent("Start FixConfigProviders");

            var xnm = new XmlNamespaceManager(new NameTable());
            // XPath treats unprefixed names as having no namespace, so the root's default
            // namespace is bound to the prefix x. The new clear element takes the same namespace
            // so it matches its siblings.
            var ns = doc.Root.GetDefaultNamespace();
            xnm.AddNamespace("x", ns.NamespaceName);

            // The path is relative to the document, so the root element must be configuration.
            // Only the first matching providers element is changed.
            var providers = doc.XPathSelectElement("x:configuration/x:system.webServer/x:security/x:authentication/x:windowsAuthentication/x:providers", xnm);
            if (providers != null)
            {
                var removes = new List<XElement>();
                var keeps = new List<XElement>();
                var clear = new XElement(ns + "clear");

                if (providers.HasElements)
                {
                    // Existing clear elements are gathered before the new one is added, so the
                    // fresh one at the front is not removed with them.
                    removes.AddRange(providers.Elements().Where(e => e.Name.LocalName == "clear"));
                    Log.Write("Found {0} clear nodes to remove", removes.Count());
                }

                providers.AddFirst(clear);
                Log.Write("Add back a new <clear /> node.");

                // Duplicates are found by an exact, case-sensitive match on the value attribute,
                // which every add element needs. Example: [add Negotiate, clear, add NTLM, add
                // Negotiate] ends as [clear, add Negotiate, add NTLM].
                foreach (var item in providers.Elements().Where(n => n.Name.LocalName == "add"))
                {
                    var value = item.Attribute("value").Value;
                    if (keeps.Any(p => p.Attribute("value").Value.Equals(value)))
                    {
                        removes.Add(item);
                        Log.Write("Add provider to remove list: {0}", value);
                    }
                    else
                    {
                        keeps.Add(item);
                        Log.Write("Add provider to keep list: {0}", value);
                    }
                }

                // Removal waits until the loop ends, because Elements() is enumerated lazily and
                // removing items during that walk would disturb it.
                foreach (var item in removes)
                {
                    item.Remove();
                    Log.Write("Removed element.");
                }
            }
            else
            {
                Log.Write("No provider section found. Skipping.");
            }

            Log.WriteUnindent("End FixConfigProviders");
            return doc;
        }
    }
}
