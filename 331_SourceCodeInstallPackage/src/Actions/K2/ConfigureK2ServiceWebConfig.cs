/*
 * Rewrites the services web.config under the install directory so that its WCF bindings, service
 * endpoints, metadata flags and host base addresses match the HTTP and HTTPS URLs bound to the
 * site named by [K2SITENAME]. Execute runs FixService and then UpdateService, and each of them
 * loads and saves the file on its own. UpdateService works out two flags from the site's URLs,
 * then passes one XmlDocument through UpdateServiceModel, UpdateServiceMetadata and UpdateBindings
 * before a single save. Elements that are not needed are turned into XML comments that hold their
 * own markup, and GetNode parses them back later, so a later run can switch them on again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Web;

namespace SourceCode.Install.Package.Actions.K2
{
    // ReSharper disable once InconsistentNaming
    public class ConfigureK2ServiceWebConfig : ActionBase
    {
        /// <summary>
        /// Executes the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <returns><c>true</c> if successful, otherwise <c>false</c>.</returns>
        public override bool Execute(Target target)
        {
            // Execute returns false only when UpdateService throws, because FixService catches and
            // logs its own exceptions and then lets UpdateService run.
            Log.Write("Start Update K2 Services");
            bool retVal = true;

            try
            {
                FixService();
                UpdateService();
            }
            catch (Exception ex)
            {
                Log.WriteError($"Unable to update K2 services file. Exception: {ex}");

                retVal = false;
            }

            Log.Write($"End Update K2 Services. Success: {retVal}");

            return retVal;

        }

        private void FixService()
        {
            Log.WriteIndent("Start fix service.");

            try
            {
                // These are the defaults for a site without SSL: security mode
                // TransportCredentialOnly, with any httpsGetEnabled attribute renamed to
                // httpGetEnabled. An SSL site swaps all three values.
                string transportCred = "TransportCredentialOnly";
                string getEnabled = "httpGetEnabled";
                string getDisabled = "httpsGetEnabled";

                if (Website.IsSsl(Store.GetVariable("[K2SITENAME]")))
                {
                    transportCred = "Transport";
                    getEnabled = "httpsGetEnabled";
                    getDisabled = "httpGetEnabled";
                }

                string xpath = Path.Combine(Store.GetVariable("INSTALLDIR"), @"WebServices\K2Services\Web.config");

                XmlDocument k2XmlDocument = new XmlDocument();
                k2XmlDocument.Load(xpath);

                // Matches security elements under any binding, so every binding is set to the same
                // mode here, whatever its name suffix; UpdateService later refines this per
                // binding.
                XmlNodeList bindingNodes = k2XmlDocument.SelectNodes("//bindings//binding/security");

                if (bindingNodes != null)
                {
                    foreach (XmlNode node in bindingNodes)
                    {
                        Log.Write("Set binding node");
                        // A security element without a mode attribute throws here, and the catch
                        // below then skips the Save, so the file stays as it was loaded.
                        node.Attributes["mode"].Value = transportCred;
                    }
                }

                XmlNodeList behaviorNodes = k2XmlDocument.SelectNodes("//behaviors//serviceMetadata");

                if (behaviorNodes != null)
                {
                    foreach (XmlNode node in behaviorNodes)
                    {
                        // Moves the value from the wrong scheme's attribute to the right one. For
                        // a site without SSL, httpsGetEnabled="true" becomes
                        // httpGetEnabled="true". If the target attribute already exists, the
                        // source attribute is still removed and the existing target keeps its
                        // value.
                        if (node.Attributes[getDisabled] != null)
                        {
                            string getEnabledValue = node.Attributes[getDisabled].Value;

                            node.Attributes.RemoveNamedItem(getDisabled);

                            if (node.Attributes[getEnabled] == null)
                            {
                                Log.Write("Set metadata node");
                                node.Attributes.Append(k2XmlDocument.CreateAttribute(getEnabled));
                                node.Attributes[getEnabled].Value = getEnabledValue;
                            }

                        }
                    }
                }

                // The file is saved only when every edit above succeeded; any exception jumps past
                // this line.
                k2XmlDocument.Save(xpath);
            }
            catch (Exception ex)
            {
                Log.Write("Exception: {0}", ex.ToString());
            }

            Log.WriteUnindent("End fix service.");
        }

        private void UpdateService()
        {
            string file = Path.Combine(Store.GetVariable("[INSTALLDIR]"), @"WebServices\K2Services\web.config");
            string siteName = Store.GetVariable("[K2SITENAME]");

            // The file is saved only after all three update passes have run on the same document,
            // so an exception in any of them leaves the file unsaved and makes Execute return
            // false.
            Log.Write("file: {0}", file);
            Log.Write("siteName: {0}", siteName);

            var doc = new XmlDocument();
            doc.Load(file);

            Log.Write("Document loaded");

            var siteUrls = Website.GetSiteUrls(siteName);
            Log.Write("Found {0} urls for site {1}", siteUrls.Count, siteName);
            var foundHttp = siteUrls.Count(url => url.StartsWith("http:")) > 0;
            var foundHttps = siteUrls.Count(url => url.StartsWith("https:")) > 0;

            Log.Write("Http Binding Found: {0}", foundHttp);
            Log.Write("Https Binding Found: {0}", foundHttps);

            // UpdateServiceModel runs first because it also rewrites the host base addresses from
            // siteUrls; the later passes use only the two flags.
            UpdateServiceModel(doc, foundHttp, foundHttps, siteUrls, siteName);
            UpdateServiceMetadata(doc, foundHttp, foundHttps);
            UpdateBindings(doc, foundHttp, foundHttps);

            Log.Write("Update complete, saving.");
            doc.Save(file);
        }

        private void UpdateBindings(XmlDocument doc, bool foundHttp, bool foundHttps)
        {
            // Takes the children of the first webHttpBinding and the first basicHttpBinding, and
            // throws if either is missing. They are copied into a list because the loop removes
            // and re-appends children, which would disturb a live ChildNodes enumeration.
            var nodesToUpdate = new List<XmlNode>(doc.SelectSingleNode("//webHttpBinding").ChildNodes.Cast<XmlNode>());
            nodesToUpdate.AddRange(new List<XmlNode>(doc.SelectSingleNode("//basicHttpBinding").ChildNodes.Cast<XmlNode>()));
            Log.Write("Found {0} binding nodes to update", nodesToUpdate.Count);

            foreach (var node in nodesToUpdate)
            {
                var changeNode = node;
                if (node.NodeType != XmlNodeType.Comment)
                {
                    Log.Write("Found node, updating");
                    // UpdateSecurity edits the binding in place and returns the same node. The
                    // second argument is true only for a site that has HTTPS and no HTTP.
                    changeNode = UpdateSecurity(node, !foundHttp & foundHttps);
                    // Example: a binding named "Svc+HTTP" on a site with no HTTP URL, or
                    // "Svc+HTTPS" on a site with no HTTPS URL, is replaced by a comment that holds
                    // its updated markup.
                    if (((node.Attributes["name"].Value.EndsWith("+HTTP") && !foundHttp) ||
                        (node.Attributes["name"].Value.EndsWith("+HTTPS") && !foundHttps))
                        )
                    {
                        changeNode = doc.CreateComment(changeNode.OuterXml);
                        Log.Write("Node no longer required, commenting out");
                    }
                }
                else if (node.InnerText.Contains("<binding "))
                {
                    // The comment text is parsed into a separate document. It is brought back only
                    // when its suffix matches a scheme the site has; otherwise the comment is
                    // re-appended unchanged.
                    Log.Write("Found commented node to check");
                    var commentNode = GetNode(node.InnerText);

                    if ((commentNode.Attributes["name"].Value.EndsWith("+HTTP") & foundHttp) ||
                        (commentNode.Attributes["name"].Value.EndsWith("+HTTPS") & foundHttps))
                    {
                        Log.Write("Node required, uncommenting");
                        changeNode = commentNode;
                    }
                }

                // The "+HTTPS" suffix also ends in "S", not "+HTTP", so this block touches only
                // the plain +HTTP bindings. Their mode is Transport only when HTTPS exists and
                // HTTP is not bound.
                if ((changeNode.NodeType != XmlNodeType.Comment) && changeNode.Attributes["name"].Value.EndsWith("+HTTP"))
                {
                    // This assumes that the first child of the binding is its security element and
                    // that it holds a transport child.
                    var clientCredentialType = changeNode.ChildNodes[0].Attributes["mode"];
                    if (foundHttp)
                    {
                        clientCredentialType.Value = "TransportCredentialOnly";
                        changeNode.ChildNodes[0].SelectSingleNode("transport").Attributes["clientCredentialType"].Value = "Windows";
                    }
                    if (foundHttps && !foundHttp)
                    {
                        clientCredentialType.Value = "Transport";
                    }

                    Log.Write("Set clientCredentialType to: {0}", clientCredentialType.Value);
                }


                Log.Write("Commit updated node");
                // Each processed node is appended to the end of its parent and the original is
                // removed. Because the list is walked in order, the relative order is kept.
                // ImportNode is needed because nodes parsed by GetNode belong to another
                // XmlDocument.
                node.ParentNode.AppendChild(doc.ImportNode(changeNode, true));
                node.ParentNode.RemoveChild(node);
            }

        }

        /// <summary>
        /// The default rule follows the names: +HTTPS bindings get Transport and all others get
        /// TransportCredentialOnly. An HTTPS binding is also Transport when the site is HTTPS only.
        /// </summary>
        private static XmlNode UpdateSecurity(XmlNode securityNode, bool httpsOnly)
        {
            Log.Write("Update security node: {0}", securityNode.Name);
            Log.Write("Https Only: {0}", httpsOnly);
            // securityNode is the binding element, so secNode.ParentNode is that binding and its
            // name suffix decides the mode.
            var secNode = securityNode.SelectSingleNode("security");
            var httpsNode = secNode.ParentNode.Attributes["name"].Value.EndsWith("+HTTPS");
            Log.Write("Updating HTTPS node: {0}", httpsNode);
            secNode.Attributes["mode"].Value = httpsNode
                                                   ? "Transport"
                                                   : "TransportCredentialOnly";
            if (httpsOnly & httpsNode)
            {
                secNode.Attributes["mode"].Value = "Transport";
            }

            var transportNode = secNode.SelectSingleNode("transport");
            // Example: a "Svc+HTTPS" binding gets mode Transport and clientCredentialType None,
            // and any other binding gets TransportCredentialOnly with Windows.
            transportNode.Attributes["clientCredentialType"].Value = secNode.Attributes["mode"].Value == "Transport"
                                                                         ? "None"
                                                                         : "Windows";

            return securityNode;
        }

        private void UpdateServiceMetadata(XmlDocument doc, bool foundHttp, bool foundHttps)
        {
            Log.Write("Update service metada");
            // Every serviceMetadata under a service behavior gets httpGetEnabled set from
            // foundHttp and httpsGetEnabled set from foundHttps. This overrides whatever
            // FixService left in those attributes.
            var serviceMetadataNodes = doc.SelectNodes("//serviceBehaviors/behavior/serviceMetadata");

            foreach (XmlNode node in serviceMetadataNodes)
            {
                UpdateAttribute(node, foundHttp, doc, "httpGetEnabled");
                UpdateAttribute(node, foundHttps, doc, "httpsGetEnabled");
            }

        }

        private static void UpdateAttribute(XmlNode node, bool foundHttp, XmlDocument doc, string attName)
        {
            Log.Write("Attempt to update attribute: {0}", attName);
            if (node.Attributes[attName] != null)
            {
                Log.Write("Update attribute: {0} to {1}", attName, foundHttp.ToString());
                // bool.ToString gives "True" or "False"; lowering it writes "true" or "false" into
                // the config.
                node.Attributes[attName].Value = foundHttp.ToString().ToLower();
                return;
            }

            node.Attributes.Append(doc.CreateAttribute(attName));
            // Append places the new attribute last, so index Count-1 addresses it.
            node.Attributes[node.Attributes.Count-1].Value = foundHttp.ToString().ToLower();
            
            Log.Write("Created attribute: {0} value: {1}", attName, foundHttp.ToString());
        }

        private void UpdateServiceModel(XmlDocument doc, bool foundHttp, bool foundHttps,
            List<string> siteUrls, string siteName)
        {

            Log.Write("Update service model nodes");
            // Only these four service elements are visited. Missing any of them makes
            // servicesParent null and throws on the next use.
            var serviceNames = new List<string>();
            serviceNames.Add("SourceCode.Services.Rest");
            serviceNames.Add("SourceCode.Services.Wcf");
            serviceNames.Add("SourceCode.Services.SyncRest");
            serviceNames.Add("SourceCode.Services.SyncWcf");

            foreach (var serviceName in serviceNames)
            {
                Log.Write("Checking service: {0}", serviceName);
                var servicesParent =
                    doc.DocumentElement?.SelectSingleNode($"//system.serviceModel/services/service[@name='{serviceName}']");
                var childNodes = new List<XmlNode>(servicesParent.ChildNodes.Cast<XmlNode>());
                Log.Write("Found {0} child nodes to update", childNodes.Count);
                foreach (var childNode in childNodes)
                {
                    // The "Binding+HTTP" substring also matches comments for +HTTPS bindings, so
                    // both kinds are checked here.
                    if ((childNode.NodeType == XmlNodeType.Comment) &&
                        childNode.InnerText.Contains(serviceName + "Binding+HTTP"))
                    {
                        Log.Write("Found potential node to uncomment");
                        // The closing quote tells the suffixes apart: +HTTP" does not occur inside
                        // +HTTPS". For example, a commented endpoint with bindingConfiguration
                        // ending "+HTTPS" is restored when foundHttps is true.
                        if ((childNode.InnerText.Contains("+HTTP\"") & foundHttp) |
                            (childNode.InnerText.Contains("+HTTPS\"") & foundHttps))
                        {
                            Log.Write("Node required, uncomment");
                            childNode.ParentNode?.AppendChild(doc.ImportNode(GetNode(childNode.InnerText), true));
                            childNode.ParentNode?.RemoveChild(childNode);
                        }

                        // A comment that is not needed is left where it is. Unlike other children,
                        // it is not moved to the end.
                        continue;
                    }

                    var changeNode = childNode;
                    // The child is detached and then re-appended at the end, possibly as a
                    // comment. This keeps the original order, as in UpdateBindings.
                    servicesParent.RemoveChild(childNode);
                    if (changeNode.NodeType != XmlNodeType.Comment)
                    {
                        if ((changeNode.OuterXml.Contains("+HTTP\"") && !foundHttp) ||
                            (changeNode.OuterXml.Contains("+HTTPS\"") && !foundHttps))
                        {
                            Log.Write("Found node to comment out");
                            changeNode = doc.CreateComment(childNode.OuterXml);
                        }
                    }

                    // The host element is edited in place before it is imported, so the copy
                    // appended below carries the rewritten base addresses.
                    if (childNode.Name == "host")
                    {
                        Log.Write("Update Hosts");
                        UpdateHosts(doc, siteUrls, siteName, childNode, serviceName);
                    }

                    servicesParent.AppendChild(doc.ImportNode(changeNode, true));
                }

            }
        }

        private void UpdateHosts(XmlDocument doc, List<string> siteUrls, string siteName, XmlNode childNode, string serviceName)
        {
            Log.Write("Update hosts for {0}", serviceName);
            // Existing base addresses come first in the rebuilt list, and each site URL plus the
            // service path is added after them unless the exact string is already present.
            var addressesList = new List<string>();
            var hostNode = childNode.SelectSingleNode("/baseAddresses");
            if (hostNode?.SelectNodes("add") != null)
            {
                foreach (XmlNode addNode in hostNode.SelectNodes("add"))
                {
                    addressesList.Add(addNode.Attributes["baseAddress"].Value);
                    Log.Write("Added existing address: {0}", addressesList.Last());
                }
            }

            var serviceSplit = serviceName.Split('.');
            // Example: "SourceCode.Services.SyncRest" gives the last segment "SyncRest", which
            // becomes "SYNCREST" and then "SyncREST", so the path is "/K2Services/SyncREST.svc".
            // "SourceCode.Services.Wcf" gives "/K2Services/WCF.svc".
            var localPath = $"/K2Services/{serviceSplit[serviceSplit.Length - 1].ToUpper().Replace("SYNC", "Sync")}.svc";

            Log.Write("URL localPath determined as: {0}", localPath);
            Log.Write("Check all site bindings");
            foreach (var siteUrl in siteUrls)
            {
                var newUrl = siteUrl;
                try
                {
                    // If reading the certificate or building the full URL throws, the raw site URL
                    // is kept and the loop goes on.
                    newUrl = Helper.GetFullUrl(Bindings.GetCertificateHash(siteName), new Uri(siteUrl));
                }
                catch (Exception ex)
                {
                    Log.Write($"Could not get full url, no cert data could be retrieved. Exception {ex.Message}");
                }

                newUrl += localPath;
                Log.Write("Found URL: {0}", newUrl);
                // List.Contains compares whole strings exactly, including case, so addresses that
                // differ only in case are both kept.
                if (addressesList.Contains(newUrl) == false)
                {
                    addressesList.Add(newUrl);
                    Log.Write("Added URL");
                }
            }

            // RemoveAll clears the child elements and the attributes of hostNode before the list
            // is written back.
            hostNode.RemoveAll();

            foreach (var url in addressesList)
            {
                // Any address containing "localhost" is dropped, including ones that were already
                // in the file.
                if (url.Contains("localhost"))
                {
                    Log.Write("Skipped address: {0}", url);
                    continue;
                }

                Log.Write("Adding adress: {0}", url);
                var xmlNode = doc.CreateElement("add");
                xmlNode.Attributes.Append(doc.CreateAttribute("baseAddress"));
                xmlNode.Attributes[0].Value = url;
                hostNode.AppendChild(xmlNode);
            }
        }

        private XmlNode GetNode(string xml)
        {
            // The XML text must be a single well-formed element; otherwise LoadXml throws an
            // XmlException. The returned root belongs to a new document, so callers must import it
            // before they insert it.
            Log.Write($"Load node from XML blob: {xml}");

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            return xmlDoc.DocumentElement;
        }
    }
}
