// Stand-in for SharePoint Server's Word Automation Services (see the project file): only the
// members the SharePoint web services call.
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Microsoft.Office.Word.Server.Conversions
{
    /// <summary>
    /// A batch of documents for a Word Automation Services application to convert: the files and
    /// folders with their targets. Starting it hands it to the farm's conversion timer job.
    /// </summary>
    public class ConversionJob
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public ConversionJob(string serviceApplicationName)
        {
            ServiceApplicationName = serviceApplicationName;
            Settings = new ConversionJobSettings();
        }

        public string ServiceApplicationName { get; private set; }

        public ConversionJobSettings Settings { get; private set; }

        public SPUserToken UserToken { get; set; }

        public void AddFile(string inputFile, string outputFile)
        {
            _items.Add(new KeyValuePair<string, string>(inputFile, outputFile));
        }

        public void AddFolder(SPFolder inputFolder, SPFolder outputFolder, bool recursive)
        {
            _items.Add(new KeyValuePair<string, string>(inputFolder.Url, outputFolder.Url));
        }

        public void Start()
        {
            throw new SPFarmNotAvailableException("The Word Automation Services conversion of " + _items.Count + " item(s)");
        }
    }
}
