// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Collections;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A file of a web, by its URL, with its content and properties. A file the web does not hold
    /// does not exist.
    /// </summary>
    public class SPFile
    {
        internal SPFile(string url)
        {
            Url = url;
            Properties = new Hashtable();
        }

        internal SPFile(string url, byte[] content, Hashtable properties)
        {
            Url = url;
            Content = content;
            Properties = properties ?? new Hashtable();
            Exists = true;
        }

        public string Url { get; private set; }

        public string Name
        {
            get { return Url.Substring(Url.LastIndexOf('/') + 1); }
        }

        public bool Exists { get; private set; }

        /// <summary>
        /// The library item of the file.
        /// </summary>
        public SPListItem Item { get; internal set; }

        /// <summary>
        /// The icon for the file's extension.
        /// </summary>
        public string IconUrl
        {
            get { return "/_layouts/images/ic" + System.IO.Path.GetExtension(Name).TrimStart('.').ToLowerInvariant() + ".gif"; }
        }

        public Hashtable Properties { get; private set; }

        internal byte[] Content { get; private set; }

        /// <summary>
        /// Whether and how the file is checked out.
        /// </summary>
        public enum SPCheckOutStatus
        {
            None,
            Online,
            Offline,
            ShortTerm,
            LongTerm
        }

        public SPCheckOutStatus CheckOutStatus
        {
            get { return SPCheckOutStatus.None; }
        }

        /// <summary>
        /// The library of a file with a library item; null for other files.
        /// </summary>
        public SPList DocumentLibrary
        {
            get { return Item == null ? null : Item.ParentList; }
        }

        public SPFolder ParentFolder
        {
            get { return new SPFolder(Url.Substring(0, System.Math.Max(0, Url.LastIndexOf('/')))); }
        }

        public byte[] OpenBinary()
        {
            return Content;
        }

        /// <summary>
        /// Deletes the file and its library item.
        /// </summary>
        public void Delete()
        {
            if (Item != null)
                Item.Delete();
            Exists = false;
        }
    }
}
