/*
 * Stores and reads string values by key in an XML file under the user's local application data
 * folder. The file has a SharePointObjects root holding Stream elements, each with a StreamKey and
 * a StreamValue. LoadCachedObject scans the file read-only through an XPathDocument.
 * SaveToCacheFile loads the file into an XmlDocument, updates or appends the entry and rewrites
 * the whole file. Both methods share the path from CacheFilePath.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
    public class SharePointBrowserCacheManager
    {
        #region Private variables
        /// <summary>
        /// Static, so the path is computed once per process and shared by every instance and both
        /// methods.
        /// </summary>
        private static string fileName; 
        private const string FILE_NAME = "SharePointBrowser.config";
        private const string FOLDER_NAME = "SharePointBrowser";
        #endregion

        #region Constructors
        static SharePointBrowserCacheManager()
        { 
        }

        public SharePointBrowserCacheManager()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Built lazily on first use as LocalApplicationDataPath, then the SharePointBrowser
        /// folder, then SharePointBrowser.config; only the path is built, no folder is created
        /// here.
        /// </summary>
        internal static string CacheFilePath
        {
            get
            {
                if (String.IsNullOrEmpty(fileName))
                {
                    fileName = Path.Combine(Path.Combine(BrowserHelper.LocalApplicationDataPath(), FOLDER_NAME), FILE_NAME);
                }
                return fileName;
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Returns the StreamValue whose StreamKey equals the key by case-sensitive ordinal
        /// comparison, or an empty string when nothing matches. Every node is visited, so if
        /// several Stream elements share a key the last one wins. Parse errors and other exceptions
        /// reach the caller.
        /// </summary>
        private static string LoadCachedObject(string SerializedObjectKey)
        {
            try
            {
                string serializedObject = string.Empty;

                // A missing or zero-length file holds no keys.
                if (!File.Exists(CacheFilePath) || new FileInfo(CacheFilePath).Length == 0)
                {
                    return serializedObject;
                }
                using (FileStream file = new FileStream(CacheFilePath, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    using (XmlReader xmlreader = XmlReader.Create(file))
                    {                        
                        XPathDocument doc = new XPathDocument(xmlreader);
                        XPathNodeIterator nodeList = doc.CreateNavigator().Select("SharePointObjects/Stream");

                        foreach (XPathNavigator singleNode in nodeList)
                        {
                            if (SerializedObjectKey.Equals(singleNode.SelectSingleNode("StreamKey").Value))
                            {
                                serializedObject = singleNode.SelectSingleNode("StreamValue").Value;
                            }
                        }
                    }
                }
                return serializedObject;
            }
            catch
            {
                throw;
            }            
        }

        /// <summary>
        /// Every Stream with a matching key gets the new value, so duplicate keys all change
        /// together; if none matched, one new Stream is appended at the end of the root. Returns
        /// true once the file has been written.
        /// </summary>
        private Boolean SaveToCacheFile(string SerializedObjectKey, string SerializedObject)
        {
            try
            {
				Boolean isSaved = false;
				// The file is read whole, changed in memory and written back from the start.
				using (FileStream file = new FileStream(CacheFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    XmlDocument doc = new XmlDocument();
                    // A zero-length file, such as one just made by OpenOrCreate, is not parsed.
                    // Loading zero bytes would fail, so the root element is created below instead.
                    if (file.Length > 0)
                    {
                        // XmlReader.Create leaves the input stream open by default, so disposing
                        // the reader keeps the FileStream usable for the write below.
                        using (XmlReader xmlreader = XmlReader.Create(file))
                        {
                            doc.Load(xmlreader);
                        }
                    }
                    if (doc.DocumentElement == null)
                    {
                        doc.AppendChild(doc.CreateElement("SharePointObjects"));
                    }
                    XPathNodeIterator nodeList = doc.CreateNavigator().Select("SharePointObjects/Stream");

                    foreach (XPathNavigator singleNode in nodeList)
                    {
                        if (SerializedObjectKey.Equals(singleNode.SelectSingleNode("StreamKey").Value))
                        {
                            singleNode.SelectSingleNode("StreamValue").SetValue(SerializedObject);
                            isSaved = true;
                        }                            
                    }
                    if (!isSaved)
                    { 
                        // Write a new node.
                        using (XmlWriter xmlwriter = doc.CreateNavigator().SelectSingleNode("SharePointObjects").AppendChild())
                        {
                            xmlwriter.WriteStartElement("Stream");
                            xmlwriter.WriteStartElement("StreamKey");
                            xmlwriter.WriteString(SerializedObjectKey);
                            xmlwriter.WriteEndElement();
                            xmlwriter.WriteStartElement("StreamValue");
                            xmlwriter.WriteString(SerializedObject);
                            xmlwriter.WriteEndElement();
                            xmlwriter.WriteEndElement();
                        }
                        isSaved = true;
                    }
                    // Truncating also moves the position back to zero, so the document is written
                    // from the start and a shorter document leaves no old bytes behind.
                    file.SetLength(0);
                    doc.Save(file);
                }

				return isSaved;
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
        #endregion
    }
}
