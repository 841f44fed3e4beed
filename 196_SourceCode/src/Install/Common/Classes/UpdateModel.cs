/*
 * Builds an update's description from one XML node. It reads the metadata text, then fills lists
 * of install files, scripts, prerequisites and services, each built by its own class from the
 * matching child elements. The lists are filled once, in document order, and the lookups are
 * case-sensitive XPath paths.
 */
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.Common.Helpers;

namespace SourceCode.Install.Common.Classes
{
   
    public class UpdateModel
    {
        /// <summary>
        /// readonly fixes only the list references; the lists themselves can still be changed after
        /// construction.
        /// </summary>
        public readonly List<ProductConfig.InstallFile> InstallFiles;
        public readonly List<Script> Scripts;
        public readonly List<Prerequisite> Prerequisites;
        public readonly List<Service> Services;

        public string Name;
        public string Description;
        public string ID;
        public UpdateModel(XmlNode node)
        {
            SC_Trace.WriteIndent("Loading model");
            // Name, Description and ID are required. A missing Metadata element throws a
            // NullReferenceException and stops loading.
            Name = node.SelectSingleNode("Metadata/Name").InnerText;
            Description = node.SelectSingleNode("Metadata/Description").InnerText;
            ID = node.SelectSingleNode("Metadata/ID").InnerText;

            InstallFiles = new List<ProductConfig.InstallFile>();
            // The section names differ in case (installfiles and scripts are lowercase;
            // Prerequisites and Services are capitalised) and must match exactly. A missing
            // section simply yields an empty list.
            foreach (XmlNode installfileendoe in node.SelectNodes("installfiles/file"))
            {
                InstallFiles.Add(new ProductConfig.InstallFile(installfileendoe));
            }

            Scripts = new List<Script>();
            foreach (XmlNode scriptendpoint in node.SelectNodes("scripts/script"))
            {
                Scripts.Add(new Script(scriptendpoint));
            }

            Prerequisites = new List<Prerequisite>();
            foreach (XmlNode prereqendpoint in node.SelectNodes("Prerequisites/Prerequisite"))
            {
                Prerequisites.Add(new Prerequisite(prereqendpoint));                
            }

            Services = new List<Service>();
            foreach (XmlNode servicesendpoint in node.SelectNodes("Services/Service"))
            {
                Services.Add(new Service(servicesendpoint));                
            }

            SC_Trace.WriteUnindent("Model loaded");
        }
    }
}
