/*
 * Holds process-wide static state for a configuration checklist: a dictionary of boolean flags,
 * configuration variables read from a SQL table, and the database connection string. Assigning
 * SC_Product drives the loading: persisted flags from an XML file under common application data,
 * then flag strings carried by each product component, then the connection string from
 * Configuration.config in the setup directory. RefreshFlags follows, which inserts any missing
 * required variables, reads the Configuration table, derives the DISTRIBUTED, SHOWMSDTC and
 * CHECKLOOPBACK flags and writes every flag back to the XML file. Most stages swallow their
 * exceptions, so a failed stage leaves the values from earlier stages in place.
 */
using System;
using System.Collections.Generic;
using SourceCode.Install.Common;
using System.IO;
using System.Xml;
using SourceCode.Configuration.Authoring;
using System.Data;
using System.Data.SqlClient;
using SourceCode.Hosting.Client;
using System.Linq;
using System.Text;

namespace SourceCode.Configuration.Checklist
{
    /// <summary>
    /// Provides shared variables.
    /// </summary>
    public class Instances
    {
        /// <summary>
        /// Is someone else configuring right now.
        /// </summary>
        public static bool BusyConfiguring = false;
        /// <summary>
        /// Each entry is a token and the value it gets when inserted;
        /// EnsureRequiredConfigurationVariablesExist inserts a row only where the token is not
        /// already in the Configuration table.
        /// </summary>
        private static List<string[]> requiredConfigurationVariables = new List<string[]>
        {
            new string[]{"[EXCHANGEPASS]",""},
        };

        public static bool ToolOnly = false;

        #region SC_Product

        /// <summary>
        /// Backing field for SC_Product. The setter builds a product from Product.config in the
        /// current directory when given null, then loads flags and the connection string (failures
        /// ignored) before RefreshFlags, which needs DatabaseConnectionString to reach the
        /// database.
        /// </summary>
        static private SC_Product sc_Product;
        /// <summary>
        /// Gets or sets the SC_Product for the installation.
        /// </summary>
        public static SC_Product SC_Product { get { return sc_Product; } set { sc_Product = value; if (sc_Product == null) sc_Product = new SC_Product(Path.Combine(Environment.CurrentDirectory, "Product.config")); try { LoadFlags(); } catch { } try { GetDatabaseConnectionString(); } catch { }; RefreshFlags(); } }

        /// <summary>
        /// If LoadConfigVariables fails, ConfigVariables keeps its previous dictionary (empty at
        /// start), so DISTRIBUTED then falls to false.
        /// </summary>
        public static void RefreshFlags()
        {
            try
            {
                LoadConfigVariables();
            }
            catch { }

            try
            {
                // DISTRIBUTED is false when the token is missing or empty; a value that
                // Convert.ToBoolean cannot read throws, and the catch then also skips SHOWMSDTC
                // and CHECKLOOPBACK.
                if (ConfigVariables.ContainsKey("[DISTRIBUTED]") && !ConfigVariables["[DISTRIBUTED]"].Equals(String.Empty))
                    SetFlag("DISTRIBUTED", Convert.ToBoolean(ConfigVariables["[DISTRIBUTED]"]));
                else
                    SetFlag("DISTRIBUTED", false);

                // Unlike DISTRIBUTED, SHOWMSDTC is left as loaded from the file or components when
                // the token is absent.
                if (ConfigVariables.ContainsKey("[SHOWMSDTC]") && !ConfigVariables["[SHOWMSDTC]"].Equals(String.Empty))
                    SetFlag("SHOWMSDTC", Convert.ToBoolean(ConfigVariables["[SHOWMSDTC]"]));

                // True only when SERVER is installed together with at least one of RWS, WSS, MOSS,
                // MOSS2010 or WORKSPACE.
                SetFlag("CHECKLOOPBACK", sc_Product.GetComponent("SERVER").ComponentInstalled && (sc_Product.GetComponent("RWS").ComponentInstalled || sc_Product.GetComponent("WSS").ComponentInstalled || sc_Product.GetComponent("MOSS").ComponentInstalled || sc_Product.GetComponent("MOSS2010").ComponentInstalled || sc_Product.GetComponent("WORKSPACE").ComponentInstalled));
            }
            catch { }

            // Sits outside any try, so a file error while saving reaches the caller, including the
            // SC_Product setter.
            SaveFlags();
        }

        /// <summary>
        /// Adds the key or overwrites its value, so a key is never added twice.
        /// </summary>
        private static void SetFlag(string name, bool value)
        {
            if (Flags.ContainsKey(name))
                Flags[name] = value;
            else
                Flags.Add(name, value);
        }

        /// <summary>
        /// Merges the flags into the existing file so other content is kept; a missing or
        /// unreadable file starts from an empty configuration element.
        /// </summary>
        private static void SaveFlags()
        {
            string filename = GetFilename();
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(filename);
            }
            catch
            {
                doc.LoadXml("<configuration/>");
            }

            XmlElement root = (XmlElement)doc.SelectSingleNode("configuration");

            if (root == null)
            {
                root = doc.CreateElement("configuration");
                doc.AppendChild(root);
            }

            foreach (KeyValuePair<string, bool> pair in Flags)
            {
                // Looks up the element for this key so each key is stored once and updated in
                // place on later saves.
                XmlElement elem = (XmlElement)root.SelectSingleNode("flag[@key='" + pair.Key + "']");

                if (elem == null)
                {
                    elem = doc.CreateElement("flag");
                    root.AppendChild(elem);
                }

                elem.SetAttribute("key", pair.Key);
                // Booleans serialize as "True" or "False", which LoadFlags reads back with
                // Boolean.Parse.
                elem.InnerText = pair.Value.ToString();
            }

            // Replaces the whole file with the merged document.
            StreamWriter sw = new StreamWriter(filename);
            sw.Write(doc.InnerXml);
            sw.Close();
        }

        /// <summary>
        /// Two layers: flags saved in the file first, then component flag strings, which replace
        /// any saved value with the same key.
        /// </summary>
        private static void LoadFlags()
        {
            try
            {
                // OpenOrCreate leaves an empty file on first run; the length check then skips
                // parsing.
                using (Stream stream = LoadPersist(FileMode.OpenOrCreate))
                {
                    if (stream.Length > 0)
                    {
                        XmlDocument flagList = new XmlDocument();
                        flagList.Load(stream);

                        foreach (XmlElement elem in flagList.SelectNodes("/configuration/flag"))
                        {
                            string key = elem.GetAttribute("key");

                            if (Flags.ContainsKey(key))
                                Flags.Remove(key);

                            // Boolean.Parse throws on text other than true or false; the catch
                            // below ends the file read, keeping the flags read before it.
                            Flags.Add(key, Boolean.Parse(elem.InnerText));
                        }
                    }
                }
            }
            catch
            {
                // ignore errors, missing file, etc..
            }

            // A parse failure in one component's string discards every flag of that component,
            // because GetFlagList builds the whole dictionary before any is copied.
            foreach (SC_Component component in SC_Product.Components)
            {
                try
                {
                    foreach (KeyValuePair<string, bool> pair in GetFlagList(component.Flags))
                    {
                        if (Flags.ContainsKey(pair.Key))
                            Flags.Remove(pair.Key);

                        Flags.Add(pair.Key, pair.Value);
                    }
                }
                catch
                {
                    // ignore failed flags
                }
            }
        }

        private static Stream LoadPersist(FileMode mode)
        {
            return new FileStream(GetFilename(), mode);
        }

        /// <summary>
        /// Both loading and saving use this path; the folder under common application data is
        /// created on first use.
        /// </summary>
        private static string GetFilename()
        {
            string appPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            appPath = Path.Combine(appPath, "CALRELIO");

            if (!Directory.Exists(appPath))
                Directory.CreateDirectory(appPath);

            appPath = Path.Combine(appPath, "installPersist.xml");
            return appPath;
        }

        /// <summary>
        /// Parses strings such as A=1;B="0": quotes are stripped, the number is read as an integer
        /// and any nonzero value means true, giving A true and B false. A pair without '=' or a
        /// repeated key throws.
        /// </summary>
        private static Dictionary<string, bool> GetFlagList(string sFlags)
        {
            Dictionary<string, bool> flags = new Dictionary<string, bool>();

            foreach (string sFlag in sFlags.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] flagInfo = sFlag.Split(new char[] { '=' });
                flags.Add(flagInfo[0], Convert.ToBoolean(Convert.ToInt32(flagInfo[1].Replace("\"", String.Empty).Trim())));
            }

            return flags;
        }

        #endregion

        /// <summary>
        /// Gets a dictionary of configuration flags.
        /// </summary>
        public static readonly Dictionary<string, bool> Flags = new Dictionary<string, bool>();

        /// <summary>
        /// Replaced as a whole by LoadConfigVariables rather than edited, so a reader gets either
        /// the old or the new dictionary.
        /// </summary>
        private static Dictionary<string, string> _configVariables = new Dictionary<string, string>();
        /// <summary>
        /// Gets a thread-safe iteration of a List of Configuration Variables.
        /// </summary>
        public static Dictionary<string, string> ConfigVariables
        {
            get
            {
                // Exchange writes the field back onto itself and returns what it held, so the
                // getter returns the dictionary most recently published.
                return System.Threading.Interlocked.Exchange(ref _configVariables, _configVariables);
            }
        }

        /// <summary>
        /// Null until GetDatabaseConnectionString succeeds.
        /// </summary>
        public static string DatabaseConnectionString;
        /// <summary>
        /// Reads the value attribute of the add element keyed connectionString under
        /// configuration/configurationdatabase; throws when the file or that node is missing.
        /// </summary>
        private static void GetDatabaseConnectionString()
        {
            string filename = Path.Combine(SC_Product.SetupDir, "Configuration.config");

            if (!File.Exists(filename))
                throw new FileNotFoundException(SourceCode.Configuration.Checklist.Properties.Resources.Ex_ConfigNotFound);

            XmlDocument configXml = new XmlDocument();
            configXml.Load(filename);

            XmlNode connectionStringNode = configXml.SelectSingleNode("configuration/configurationdatabase/add[@key=\"connectionString\"]/@value");

            if (connectionStringNode == null)
                throw new Exception(SourceCode.Configuration.Checklist.Properties.Resources.Ex_DatabaseStringNotFound);

            DatabaseConnectionString = connectionStringNode.Value;

        }

        /// <summary>
        /// Required variables are inserted first so they show up in the read that follows.
        /// </summary>
        private static void LoadConfigVariables()
        {
            EnsureRequiredConfigurationVariablesExist();

            Dictionary<string, string> cConfigVariables = new Dictionary<string, string>();
            var sqlString = "SELECT [VariableToken],[VariableValue] FROM [Configuration]";

            using (SqlConnection cn = new SqlConnection(DatabaseConnectionString))
            {
                cn.Open();
                SqlCommand cmd = cn.CreateCommand();
                cmd.Connection = cn;
                cmd.CommandText = sqlString;

                SqlDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    string name = dr.GetString(0);
                    // GetString throws on a NULL column, which aborts the whole load and leaves
                    // the previous dictionary in place.
                    string value = dr.GetString(1);

                    // When a token appears in several rows, the last row read wins.
                    if (cConfigVariables.ContainsKey(name))
                        cConfigVariables[name] = value;
                    else
                        cConfigVariables.Add(name, value);
                }

                cn.Close();
            }

            // Make sure it's thread-safe.
            System.Threading.Interlocked.Exchange(ref _configVariables, cConfigVariables);
        }

        /// <summary>
        /// Builds one batch: a table variable holds the required pairs, and only pairs whose token
        /// has no matching Configuration row are inserted, with NEWID() as the first column.
        /// </summary>
        private static void EnsureRequiredConfigurationVariablesExist()
        {
            // Returning on an empty list also keeps the Remove below from getting a negative
            // index.
            if (requiredConfigurationVariables.Count == 0) return;

            var inserts = requiredConfigurationVariables.Aggregate(
                new StringBuilder(),
                (list, variable) => list.AppendLine(string.Format("('{0}', '{1}'),", variable[0], variable[1])));

            // Removes the trailing comma of the last row. With one entry the text is
            // "('[EXCHANGEPASS]', ''),\r\n"; Length - 3 points at the comma before the
            // two-character newline, leaving a valid VALUES list.
            inserts.Remove(inserts.Length - 3, 1);

            var sqlString = string.Format(
                "\r\nDECLARE @RequiredConfiguration TABLE\r\n" +
                "(\r\n" +
                "   [VariableToken] NVARCHAR(MAX),\r\n" +
                "   [VariableValue] NVARCHAR(MAX)\r\n" +
                ")\r\n" +
                "INSERT INTO @RequiredConfiguration VALUES\r\n" +
                "{0}\r\n" +
                "\r\n" +
                "INSERT INTO [CALRELIO].[HostServer].[Configuration]\r\n" +
                "SELECT \r\n" +
                "\tNEWID(), RequiredConfig.VariableToken, RequiredConfig.VariableValue \r\n" +
                "FROM \r\n" +
                "\t@RequiredConfiguration AS RequiredConfig\r\n" +
                "\tLEFT JOIN\r\n" +
                "\t[CALRELIO].[HostServer].[Configuration]\r\n" +
                "\tON [Configuration].VariableToken = RequiredConfig.VariableToken\r\n" +
                "WHERE [Configuration].VariableToken IS NULL",
                inserts.ToString());

            try
            {
                using (SqlConnection cn = new SqlConnection(DatabaseConnectionString))
                {
                    using (SqlCommand cmd = cn.CreateCommand())
                    {
                        cmd.Connection = cn;
                        cmd.CommandText = sqlString;

                        cn.Open();
                        cmd.ExecuteNonQuery();
                        cn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // The new exception carries only the message; the original exception type and
                // stack trace are not kept.
                throw new Exception(e.Message);
            }

        }
    }
}
