/*
 * Builds the installer's dialog lists from an XML configuration. It produces a master map of
 * dialog name to type string, and for each component type a map of panel type to SC_Dialog with
 * its levels. Both parsing constructors run Load on the document root, which reads the master
 * list, reorders it when the machine is not in a domain, then reads each component's dialogs.
 * AddComponentDialogs later merges further dialogs through setPanelInfo, which combines levels
 * position by position, with HIDE taking precedence and otherwise the larger level winning.
 */
namespace SourceCode.Install.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    public class SC_Dialogs
    {
        // MASTER LIST:
        // Holds a Master list of Dialogs and their required
        // Types (ie: Setup, Configuration, etc...)
        public Dictionary<string, string> MasterDialogList = new Dictionary<string, string>();
        // Dictionary KEY = component type (k2server, beltatia, etc...)
        // Dictionary VALUE = a Dictionary... KEY = dialog panel name, VALUE = Dialog Class (See above)
        public Dictionary<string, SC_DialogList> ComponentDialogList = new Dictionary<string, SC_DialogList>();

        public SC_Dialogs()
        {
        }

        // Use a full path to the product.config file.
        public SC_Dialogs(string sConfig)
        {
            // A missing file raises an Exception naming the path instead of letting
            // XmlDocument.Load fail.
            if (File.Exists(sConfig))
            {
                XmlDocument xDoc = new XmlDocument();
                // A null resolver keeps the loader from fetching external DTDs or entities
                // referenced by the file.
                xDoc.XmlResolver = null;
                xDoc.Load(sConfig);

                Load(xDoc.DocumentElement);
            }
            else
                throw new Exception(string.Format("Config file not found: {0}", sConfig));
        }

        public SC_Dialogs(XmlDocument xDoc)
        {
            Load(xDoc.DocumentElement);
        }

        private void Load(XmlNode nRoot)
        {
            // Master Dialog List
            XmlNode nMstr = nRoot.SelectSingleNode("dialogs");
            MasterDialogList.Clear();
            // Every non-comment child of dialogs becomes an entry keyed by its element name; a
            // repeated name makes Add throw, a child without a type attribute throws
            // NullReferenceException, and a missing dialogs node makes this loop throw.
            foreach (XmlNode n in nMstr)
            {
                if (n.GetType().ToString() != "System.Xml.XmlComment")
                    MasterDialogList.Add(n.Name, n.Attributes.GetNamedItem("type").Value.ToString());
            }

            // Outside a domain, DATABASECONFIG is moved to directly after COMPONENTS, so A,
            // DATABASECONFIG, COMPONENTS, B becomes A, COMPONENTS, DATABASECONFIG, B; if
            // COMPONENTS exists without DATABASECONFIG the indexer throws KeyNotFoundException.
            if (!Common.Classes.Network.IsInDomain())
            {
                Dictionary<string, string> lHold = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> kv in MasterDialogList)
                {
                    if (kv.Key.Equals("COMPONENTS"))
                    {
                        lHold.Add(kv.Key, kv.Value);
                        lHold.Add("DATABASECONFIG", MasterDialogList["DATABASECONFIG"]);
                    }
                    else if (kv.Key.Equals("DATABASECONFIG"))
                        continue;
                    else
                        lHold.Add(kv.Key, kv.Value);
                }

                MasterDialogList.Clear();
                // Replaces the field with a new instance, so any other reference to the old
                // dictionary now sees it empty.
                MasterDialogList = lHold;
            }

            // Load Products Specific UI
            // Component Specific UI
            // for each Component... for each dialog
            foreach (XmlNode n in nRoot.SelectNodes("product/components/component"))
            {
                // Becomes the key in ComponentDialogList; two components with the same type make
                // the final Add throw.
                string sType = n.Attributes.GetNamedItem("type").Value.ToString();
                XmlNodeList nDialogs = n.SelectNodes("current/release/dialogs/dialog");

                SC_DialogList dList = new SC_DialogList();

                foreach (XmlNode nd in nDialogs)
                {
                    // The value attribute is the level digit string; it is parsed into DialogLevel
                    // and also stored as InitDialogLevel so ResetDialogLevel can restore it.
                    SC_Dialog SC_d = getPanelInfo(nd.Attributes.GetNamedItem("type").Value.ToString(), nd.Attributes.GetNamedItem("value").Value.ToString());
                    SC_d.SetInitDialogLevel(nd.Attributes.GetNamedItem("value").Value.ToString());

                    // Panel types must be unique within one component; a repeat throws here rather
                    // than being merged as setPanelInfo would merge it.
                    dList.DialogList.Add(nd.Attributes.GetNamedItem("type").Value.ToString(), SC_d);

                    // set the FlagS optional flag
                    try
                    {
                        // A missing flag attribute makes GetNamedItem return null and this Value
                        // access throw, which the catch turns into an empty FlagS.
                        string sFlagS = nd.Attributes.GetNamedItem("flag").Value.ToString();
                        SC_d.FlagS = sFlagS;
                    }
                    catch
                    {
                        SC_d.FlagS = string.Empty;
                    }
                }
                ComponentDialogList.Add(sType, dList);
            }
        }

        /// <summary>
        /// Adds a loaded component's dialogs (panel type and levels) to its type's list, merged as
        /// setPanelInfo merges them.
        /// </summary>
        public void AddComponentDialogs(string componentType, Dictionary<string, string> dialogs)
        {
            // Creates the component's list on first use, so later calls for the same type merge
            // into the same list.
            if (!ComponentDialogList.TryGetValue(componentType, out SC_DialogList dList))
            {
                dList = new SC_DialogList();
                ComponentDialogList.Add(componentType, dList);
            }
            foreach (KeyValuePair<string, string> dialog in dialogs)
            {
                setPanelInfo(dList, dialog.Key, dialog.Value);
            }
        }

        /// <summary>
        /// sPanel is used as the type string, so the dialog is SETUP or CONFIG only when it is
        /// exactly "1" or "2"; levels come from GetFlags on sFlags.
        /// </summary>
        public static SC_Dialog getPanelInfo(string sPanel, string sFlags)
        {
            UILEVEL[] ul = new UILEVEL[sFlags.Length];
            SC_Dialog sc = new SC_Dialog();

            ul = sc.GetFlags(sFlags);
            SC_Dialog p = new SC_Dialog(sPanel);

            p.DialogLevel = ul;

            return p;
        }

        /// <summary>
        /// Adds the panel if it is new; otherwise merges the incoming levels into the existing
        /// dialog's array in place.
        /// </summary>
        public static void setPanelInfo(SC_DialogList sList, string sPanel, string sFlags)
        {
            UILEVEL[] ul = new UILEVEL[sFlags.Length];
            SC_Dialog sc = new SC_Dialog();

            ul = sc.GetFlags(sFlags);

            SC_Dialog hold = null;
            if (sList.DialogList.TryGetValue(sPanel, out hold))
            {
                // The panel exists... now we need to compare the flag for both
                try
                {

                    // Runs over the existing array's length, so a shorter incoming string throws
                    // IndexOutOfRangeException, reported as a flag mismatch, and extra incoming
                    // positions are ignored.
                    for (int x = 0; x < hold.DialogLevel.Length; x++)
                    {
                        // HIDE on either side wins; otherwise the larger value is kept, so merging
                        // level 1 into an existing 2 keeps 2 and merging 2 into 1 raises it to 2.
                        if (ul[x] == UILEVEL.HIDE || hold.DialogLevel[x] == UILEVEL.HIDE)
                        {
                            hold.DialogLevel[x] = UILEVEL.HIDE;
                            continue;
                        }

                        if (ul[x] > hold.DialogLevel[x])
                            hold.DialogLevel[x] = ul[x];
                    }
                }
                catch(Exception ex)
                {
                    throw new Exception("Panel flag missmatch in product.config", ex);
                }
            }
            else
            {
                hold = new SC_Dialog(sPanel);
                // InitDialogLevel is not set on this path, so it must be set before
                // ResetDialogLevel is called on this dialog.
                hold.DialogLevel = ul;
                sList.DialogList.Add(sPanel, hold);
            }
        }
    }
}
