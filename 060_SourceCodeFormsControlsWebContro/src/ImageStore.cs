/*
 * Reads image records from a SmartObject list method, writes each valid image to a storage folder
 * on disk, and returns icon entries with an id value, a name and a relative path. One shared
 * instance from Instance keeps an in-memory list of CacheItem entries keyed by SmartObject id,
 * method and three property names. GetImages runs the list method through CreateNewCacheItem only
 * when no matching entry exists. SetPaths should come first, because CreateFile builds the disk
 * path from the storage path and the icon path from the relative path. Failures while loading come
 * back as an empty icon list, not an exception.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.ControlPack;
using System.Xml;
using System.Xml.Linq;
using System.Configuration;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// One cached result: the lookup key (Id, Method and the three property names) together with
    /// the images written for that key. TimeStamp holds the local time the entry was created.
    /// </summary>
    public class CacheItem
    {
        public CacheItem()
        {
            Images = new List<ImageInfo>();
            TimeStamp = DateTime.Now;
        }

        public DateTime TimeStamp { get; private set; }
        public string Id { get; set; }
        public string Method { get; set; }
        public string ImageProperty { get; set; }
        public string NameProperty { get; set; }
        public string IdProperty { get; set; }
        public List<ImageInfo> Images { get; private set; }
    }

    /// <summary>
    /// An Icon that also carries its absolute file path on disk. GetIcons leaves FullPath out when
    /// it copies entries into plain Icon objects.
    /// </summary>
    public class ImageInfo : Icon
    {
        public string FullPath { get; set; }
    }

    /// <summary>
    /// Stores binary data on disk if any files are required by a Tree.
    /// </summary>
    class ImageStore
    {
        /// <summary>
        /// Created lazily by the Instance getter.
        /// </summary>
        private static ImageStore _instance;
        /// <summary>
        /// Joined to file names with a forward slash to form each IconPath. Null until SetPaths is
        /// called.
        /// </summary>
        private string _relativePath;
        /// <summary>
        /// Joined to file names with a backslash to form the path where image bytes are written.
        /// </summary>
        private string _storagePath;
        /// <summary>
        /// Holds only entries that produced at least one image; see CreateNewCacheItem.
        /// </summary>
        private List<CacheItem> _imageCache;
        #region ConstructionProperitesMethods

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageStore"/> class.
        /// </summary>
        public ImageStore()
        {
            _imageCache = new List<CacheItem>();
        }


        /// <summary>
        /// Sets the paths.
        /// </summary>
        /// <param name="relativePath">The relative path.</param>
        /// <param name="storagePath">The storage path.</param>
        public void SetPaths(string relativePath, string storagePath)
        {
            _relativePath = relativePath;
            _storagePath = storagePath;
        }
        #endregion


        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="method">The method.</param>
        /// <param name="idProperty">The id property.</param>
        /// <param name="imageProperty">The image property.</param>
        /// <param name="nameProperty">The name property.</param>
        /// <returns></returns>
        public List<Icon> GetImages(string id, string method, string idProperty, string imageProperty, string nameProperty)
        {
            // A null or empty id never matches here. It then reaches CreateNewCacheItem, where
            // Guid.Parse throws, so the call returns an empty list.
            CacheItem item = GetCacheItem(id, method, idProperty, imageProperty, nameProperty);
            if (item == null)
            {
                item = CreateNewCacheItem(id, method, idProperty, imageProperty, nameProperty);
            }

            // CreateNewCacheItem returns null when anything throws, and GetIcons turns that into
            // an empty list.
            return GetIcons(item);
        }

        #region InternalMethods
        /// <summary>
        /// Determines whether this instance is runtime.
        /// </summary>
        private bool IsRuntime()
        {
            // An explicit app setting wins. It is lowercased so that values such as "True" pass
            // XmlConvert.ToBoolean, which accepts only true, false, 1 or 0.
            bool isRuntime = false;
            if (ConfigurationManager.AppSettings["Forms.IsRuntime"] != null)
            {
                isRuntime = XmlConvert.ToBoolean(ConfigurationManager.AppSettings["Forms.IsRuntime"].ToLowerInvariant());
            }
            else
            {
                // Without the setting, the app counts as runtime when there is no AppStudio folder
                // under the application root.
                isRuntime = !Directory.Exists(Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "AppStudio"));
            }

            return isRuntime;
        }

        private void ClearFiles(CacheItem item)
        {
            // Deletes the file of each image in the entry. A failed delete is ignored so the
            // remaining files are still tried. The cache list itself is not changed.
            foreach (var t in item.Images)
            {
                if (File.Exists(t.FullPath))
                {
                    try
                    {
                        File.Delete(t.FullPath);
                    }
                    catch (Exception) { }
                }
            }
        }

        private List<Icon> GetIcons(CacheItem item)
        {
            List<Icon> icons = new List<Icon>();
            if (item == null)
            {
                return icons;
            }
            foreach (var t in item.Images)
            {
                icons.Add(new Icon
                {
                    IdValue = t.IdValue,
                    Name = t.Name,
                    IconPath = t.IconPath,
                });
            }
            return icons;
        }


        private CacheItem CreateNewCacheItem(string id, string method, string idProperty, string imageProperty, string nameProperty)
        {
            try
            {
                // A non-GUID id makes Guid.Parse throw. The catch below then returns null for the
                // whole call.
                var client = ConnectionClass.GetSmartObjectClient();
                var so = client.GetSmartObject(Guid.Parse(id));
                so.MethodToExecute = method;
                SmartObjectList list = client.ExecuteList(so);

                CacheItem item = new CacheItem { Id = id, Method = method, IdProperty = idProperty, ImageProperty = imageProperty, NameProperty = nameProperty };

                foreach (SmartObject i in list.SmartObjectsList)
                {
                    string name = null, idProperty1 = null;
                    XElement image = null;

                    // Each property is read only when the indexer returns non-null; otherwise the
                    // local keeps its null.
                    if (i.Properties[nameProperty] != null)
                    {
                        name = i.Properties[nameProperty].Value;
                    }

                    Tuple<string, string> file;

                    if (i.Properties[imageProperty] != null)
                    {
                        string data = i.Properties[imageProperty].Value;
                        // Rows whose image value is empty are skipped entirely.
                        if (string.IsNullOrEmpty(data)) { continue; }
                        // The image value must be XML with name and content child elements.
                        // Malformed XML throws out of the loop and discards the whole result, not
                        // just this row.
                        image = XElement.Parse(data);
                    }

                    if (i.Properties[idProperty] != null)
                    {
                        idProperty1 = i.Properties[idProperty].Value;
                    }
                    // If the image property was missing, image is null. CreateFile then fails
                    // inside its own try and returns null paths, so the row is left out.
                    file = CreateFile(name, image);

                    if (!String.IsNullOrEmpty(file.Item1))
                        item.Images.Add(new ImageInfo { IdValue = idProperty1, Name = name, FullPath = file.Item1, IconPath = file.Item2 });
                }

                // Results with no images are not cached, so the next call with the same key runs
                // the list method again.
                if (item.Images.Count > 0)
                    _imageCache.Add(item);

                return item;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Ignores case using invariant culture rules, and two nulls count as equal.
        /// </summary>
        private bool StringCompare(string left, string right)
        {
            return string.Equals(left, right, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Matching ignores case. A null or empty id, or a null idProperty, never matches.
        /// </summary>
        private CacheItem GetCacheItem(string id, string method, string idProperty, string imageProperty, string nameProperty)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            foreach (var i in _imageCache)
            {
                if (i.Id.ToUpper() == id.ToUpper()
                    && StringCompare(i.Method, method)
                    && StringCompare(i.ImageProperty, imageProperty)
                    && StringCompare(i.NameProperty, nameProperty)
                    && idProperty != null && StringCompare(i.IdProperty, idProperty))
                {
                    return i;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the disk path and the relative icon path. It returns (null, null) when the
        /// extension is unsupported, the bytes fail validation, or any step throws.
        /// </summary>
        private Tuple<string, string> CreateFile(string name, XElement value)
        {
            Exception error = null;
            name = (name == null) ? "UNKNOWN" : name;
            try
            {
                // Only the extension of the name element is used. The stored file name is built
                // anew below.
                FileInfo fileInfo = new FileInfo(value.Element("name").Value);
                SupportedImageExtension extention = ImageValidator.GetImageSupport(fileInfo.Extension);
                if (extention != SupportedImageExtension.Unknown)
                {
                    // For example, name "My:Icon" with element name "pic.png" becomes
                    // "My_Icon_<new guid>.png". The GUID keeps rows with the same name from
                    // overwriting each other.
                    string fileName = string.Format("{0}_{1}{2}", ToFileNamePart(name), Guid.NewGuid().ToString(), fileInfo.Extension);
                    string filePath = string.Format("{0}\\{1}", _storagePath, fileName);
                    string iconPath = string.Format("{0}/{1}", _relativePath, fileName);

                    // Invalid base64 throws a FormatException, which is caught and logged below.
                    byte[] data = Convert.FromBase64String(value.Element("content").Value);

                    if (ImageValidator.ValidateImageData(data, extention))
                    {
                        // When the storage folder does not exist, nothing is written, yet the
                        // paths are still returned and the row is still listed.
                        if (Directory.Exists(_storagePath))
                        {
                            using (var stream = File.Create(filePath))
                            {
                                using (BinaryWriter writer = new BinaryWriter(stream))
                                {
                                    writer.Write(data, 0, data.Length);
                                }
                            }
                        }
                        return new Tuple<string, string>(filePath, iconPath);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }

            if (error != null)
            {
                try
                {
                    // The error is logged only when this folder already exists. Any failure while
                    // logging is swallowed.
                    string debugFolder = @"c:\debug";
                    string logFile = debugFolder + @"\TreeViewHandler_Errors.txt";
                    if (Directory.Exists(debugFolder))
                    {
                        FileStream fs = null;
                        if (!File.Exists(logFile))
                        {
                            fs = File.Create(logFile);
                        }
                        else
                        {
                            fs = File.OpenWrite(logFile);
                        }

                        using (StreamWriter writer = new StreamWriter(fs))
                        {
                            writer.WriteLine(string.Format("Exception: {0}\tMessage: {1}\tStackTrace: {2}", error.GetType().Name, error.Message, error.StackTrace.ToString()));
                        }
                        fs.Close();
                    }
                }
                catch (Exception) { }
            }

            return new Tuple<string, string>(null, null);
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports with an underscore and
        /// keeps the length unchanged; for example, "a/b" becomes "a_b".
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = value.ToCharArray();
            for (int c = 0; c < chars.Length; c++)
            {
                if (Array.IndexOf(invalid, chars[c]) >= 0)
                {
                    chars[c] = '_';
                }
            }
            return new string(chars);
        }
        #endregion

        #region Singelton
        /// <summary>
        /// Created on first access and reused afterwards, so every caller shares its cache and its
        /// paths.
        /// </summary>
        public static ImageStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ImageStore();
                }
                return _instance;
            }
        }
        #endregion
    }
}
