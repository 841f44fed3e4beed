using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Configuration.Authoring;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.Common.Classes.ProductConfig;

namespace SourceCode.Database.Configuration
{
    /// <summary>
    /// Configures the product's databases: the scripts of the product's data model, for its chosen
    /// structure, run against each database with the configuration variables put into them.
    /// </summary>
    public class ConfigureDBs : ConfigureBase
    {
        public SC_Product ProductConfig { get; set; }

        /// <summary>
        /// The folder the script files are read from; the Scripts folder of the install folder when
        /// it is not set.
        /// </summary>
        public string OverrideScriptsDirectory { get; set; }

        /// <summary>
        /// Runs, release by release, the scripts of each database that are newer than its version: an
        /// install on a database without a version, an upgrade otherwise. A script that is not run
        /// once runs again with every release.
        /// </summary>
        public void DoWork()
        {
            SC_Trace.WriteIndent("Start configure databases");
            CfgDataStructure structure = ProductConfig.DataModel.DataStructures[ProductConfig.DataStructureType];
            string scriptsDirectory = OverrideScriptsDirectory ?? Path.Combine(ProductConfig.InstallDir, "Scripts");

            foreach (CfgDatabaseInfo database in structure.Databases)
            {
                string connectionString;
                if (!VarArray.TryGetValue(database.MainConnection.ConnectionStringToken ?? string.Empty, out connectionString))
                    connectionString = database.MainConnection.RuntimeDbInfo.ConnectionString;

                Version dbVersion = DatabaseFunctions.GetDbVersion(connectionString, "VERSION");
                ExecuteOnScenario scenario = dbVersion == new Version(0, 0, 0, 0) ? ExecuteOnScenario.install : ExecuteOnScenario.upgrade;
                SC_Trace.Write("Database {0} at version {1}: {2}", database.Name, dbVersion, scenario);

                foreach (KeyValuePair<Version, List<CfgScriptInfo>> release in database.Scripts)
                {
                    foreach (CfgScriptInfo script in release.Value)
                    {
                        if ((script.ExecuteOn & scenario) == 0 || (script.Runonce && release.Key <= dbVersion))
                            continue;

                        SC_Trace.Write("Run script {0} of release {1}", script.File, release.Key);
                        List<string> sections = DBQuery.GetScriptSectionsFromFile(Path.Combine(scriptsDirectory, script.File));
                        for (int i = 0; i < sections.Count; i++)
                            sections[i] = Helper.ReplaceVars(sections[i], VarArray);

                        DBQuery.RunQuery(sections, connectionString, true);
                    }
                }
            }
            SC_Trace.WriteUnindent("End configure databases");
        }
    }
}
