// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The files of a folder.
    /// </summary>
    public class SPFileCollection : IEnumerable
    {
        readonly string _folderUrl;
        readonly List<SPFile> _files = new List<SPFile>();

        internal SPFileCollection(string folderUrl)
        {
            _folderUrl = folderUrl;
        }

        public int Count
        {
            get { return _files.Count; }
        }

        public SPFile Add(string urlOfFile, byte[] file, Hashtable properties, bool overwrite)
        {
            SPFile added = new SPFile(_folderUrl.TrimEnd('/') + "/" + urlOfFile.Trim('/'), file, properties);
            _files.RemoveAll(f => f.Url == added.Url);
            _files.Add(added);
            return added;
        }

        public IEnumerator GetEnumerator()
        {
            return new List<SPFile>(_files).GetEnumerator();
        }
    }
}
