/*
 * Builds and writes a side-by-side report of two builds. The constructor labels each side and
 * passes each build's installed files, database and secured items to the matching sub-report. Save
 * then serializes the whole object graph as indented UTF-8 XML.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.Install.IO;

namespace SourceCode.Install.System
{
    [Serializable]
    public class ComparisonReport
    {
        /// <summary>
        /// XmlSerializer requires a parameterless constructor on the type; this one leaves every
        /// part null.
        /// </summary>
        public ComparisonReport()
        { }

        public ComparisonReport(Build leftBuild, Build rightBuild)
        {
            // Each label joins build number, machine name and ID with spaces, so both builds must
            // be non-null here.
            Left = $"{leftBuild.BuildNumber} {leftBuild.MachineName} {leftBuild.ID}";
            Right = $"{rightBuild.BuildNumber} {rightBuild.MachineName} {rightBuild.ID}";
            FileReport = new FileReport(leftBuild.InstalledFiles, rightBuild.InstalledFiles);
            DatabaseReport = new DatabaseReport(leftBuild.Database, rightBuild.Database);
            SecurityReport = new SecurityReport(leftBuild.SecuredItems, rightBuild.SecuredItems);
        }

        public FileReport FileReport { get; set; }
        public DatabaseReport DatabaseReport { get; set; }
        public SecurityReport SecurityReport { get; set; }
       
        public string Right { get; set; }
        public string Left { get; set; }

        public void Save(string path)
        {
            IOHelper.DeleteFile(path, false, true);
            using var tw = new XmlTextWriter(path, Encoding.UTF8)
            {
                Formatting = Formatting.Indented
            };
            // GetType() makes the serializer use the runtime type, so a subclass would write its
            // own members as well.
            var fileSerializer = new XmlSerializer(GetType());
            fileSerializer.Serialize(tw, this);
            tw.Flush();
        }
    }
}
