/*
 * Serves SmartObject images to controls through one shared instance. GetImage returns the first
 * loaded image for a request, keeping it in a memory cache keyed by the request's string form.
 * GetImages turns loaded entries into results whose paths point at a file handler URL. It consults
 * a process-wide list of earlier request records so that entries already generated are not
 * generated again. Cache lifetime and size limits come from application settings read when the
 * instance is built.
 */
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Web.Script.Serialization;
using System.Web;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using System.Configuration;
using System.Runtime.Caching;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// An image entry loaded for a SmartObject row. GetGeneratedImage compares ContentsHash to
    /// decide whether an earlier result still fits the entry.
    /// </summary>
    public class SmartObjectImageItem
    {
        public String SmartObjectId { get; set; }

        public String Name { get; set; }

        public String Id { get; set; }

        public String FileName { get; set; }

        public byte[] FileContents { get; set; }

        public string ContentsHash { get; set; }

        public string PropertyValue { get; set; }

        public Int32 Size { get; set; }

        public Int32 Resolution { get; set; }

        public byte[] HoverFileContents { get; set; }

        public byte[] SelectedFileContent { get; set; }

        public bool IsExtended { get; set; }
    }

    /// <summary>
    /// Only Name, Id and Path are marked DataMember, so data-contract serialization leaves out
    /// SmartObjectId.
    /// </summary>
    [DataContract]
    public class SmartObjectImageResult
    {
        public string SmartObjectId { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public String Path { get; set; }
    }

    public class SmartObjectImageStore : SmartObjectImageStoreBase<List<SmartObjectImageResult>>
    {

        private SmartObjectImageStore()
        {
            _requestCache = new List<SmartObjectImageStoreCache>();
            // Expiration is given in minutes. Text that cannot be parsed sets it to 0, and a
            // missing key leaves the static field at its default of 0.
            string expiration = ConfigurationManager.AppSettings["ImageStore.DisplayCache.AbsoluteExpiration"];
            if( expiration != null )
            {
                if( !int.TryParse( expiration, out _imageCacheAbsoluteMinutes ) )
                    _imageCacheAbsoluteMinutes = 0;
            }
            // Maximum cached image size, in bytes. Text that cannot be parsed falls back to 1024 *
            // 1024 = 1,048,576. A missing key leaves the value at 0, and then only images with
            // empty contents get cached.
            string maxSize = ConfigurationManager.AppSettings["ImageStore.DisplayCache.MaxCachedSize"];
            if(maxSize != null )
            {
                if( !int.TryParse( maxSize, out _imageCacheByteMax ) )
                    _imageCacheByteMax = 1024 * 1024;
            }
            _imageCache = new MemoryCache("ControlPack.ImageCache");
        }

        private static SmartObjectImageStore _instance;
        /// <summary>
        /// Records of earlier GetImages requests and their results, searched by
        /// GetCachedRequestItem.
        /// </summary>
        private static List<SmartObjectImageStoreCache> _requestCache;

        private static System.Runtime.Caching.MemoryCache _imageCache;
        private static int _imageCacheAbsoluteMinutes;
        private static int _imageCacheByteMax;
        public static SmartObjectImageStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SmartObjectImageStore();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Get an image from the smartobject for a specific item.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public SmartObjectImageItem GetImage( HttpContext context, SmartObjectImageStoreRequest request )
        {
            // Two requests share a cache entry only when ToString gives the same text for both.
            string key = request.ToString();
            // First check to see if we have a cached version.
            if( _imageCache.Contains( key ) )
            {
                var cachedItem = _imageCache[key] as SmartObjectImageItem;
                // Make sure the file still exists!
                if( File.Exists( cachedItem.FileName ) )
                    return cachedItem;
                // .. otherwise - invalidate the remembered image
                _imageCache.Remove( key );
            }

            var imageItems = LoadImageEntries( request );
            // Only the first loaded entry is used. When nothing loads, null is returned and
            // nothing is cached.
            if( imageItems.Count > 0 )
            {
                SmartObjectImageItem imageItem = imageItems.First();
                // Don't cache entries that are too large.
                if( imageItem.FileContents.Length <= _imageCacheByteMax )
                    _imageCache.Add( key, imageItem, DateTimeOffset.Now.AddMinutes( _imageCacheAbsoluteMinutes ) );
                return imageItem;
            }
            else
                return null;
        }


        /// <summary>
        /// Gets images for an SmartObject
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override List<SmartObjectImageResult> GetImages( HttpContext context, SmartObjectImageStoreRequest request )
        {
            List<SmartObjectImageResult> result = new List<SmartObjectImageResult>();

            // Entries are always loaded first; the request cache only decides which of them get a
            // new result.
            List<SmartObjectImageItem> imageItems = LoadImageEntries( request );

            var cachedRequest = GetCachedRequestItem( request );
            // A new record starts with an empty ImageItemDictionary, so GetGeneratedImage finds
            // nothing and every loaded entry gets a new result.
            if( cachedRequest == null )
            {
                cachedRequest = new SmartObjectImageStoreCache() { MetaData = new SmartObjectImageRequestMetaData( request ) };
            }

            foreach( var imageItem in imageItems )
            {
                // The token from the caller's request header is URL-encoded and carried in the
                // query string of each generated URL.
                var token = HttpUtility.UrlEncode( context.Request.Headers["X-CALRELIO-Token"] );
                // Entries that already have a generated result are skipped, so the returned list
                // holds only new results. Each new result is also appended to the record's Result
                // list.
                if( GetGeneratedImage( cachedRequest, imageItem ) == null )
                {
                    // A null idProperty or nameProperty is left out. Dictionary.Add throws if
                    // idProperty or nameProperty equals the other or one of the fixed keys.
                    Dictionary<string, string> queryParams = new Dictionary<string, string>();
                    queryParams.Add( "_SOID", imageItem.SmartObjectId );
                    queryParams.Add( "_RETURNPROPERTY", request.imageProperty );
                    if( request.idProperty != null )
                        queryParams.Add( request.idProperty, imageItem.Id );
                    if( request.nameProperty != null )
                        queryParams.Add( request.nameProperty, imageItem.Name );
                    queryParams.Add( "X-CALRELIO-Token", token );

                    var imageResult = new SmartObjectImageResult
                    {
                        SmartObjectId = request.smartObjectId,

                        Name = imageItem.Name,

                        Id = imageItem.Id,

                        Path = GetFileHandlerUrl( context.Request.ApplicationPath, queryParams )
                    };
                    result.Add( imageResult );
                    cachedRequest.Result.Add( imageResult );
                }
            }

            return result;
        }

        /// <summary>
        /// The lookup key is Name when the original request has a blank idProperty, and Id
        /// otherwise. An earlier result is reused only if the metadata holds that key with the same
        /// ContentsHash and a cached result has both the same Id and the same Name.
        /// </summary>
        private SmartObjectImageResult GetGeneratedImage( SmartObjectImageStoreCache cachedItem, SmartObjectImageItem item )
        {
            var metaData = cachedItem.MetaData;
            String key;
            if( String.IsNullOrWhiteSpace( metaData.OriginalRequest.idProperty ) )
            {
                key = item.Name;
            }
            else
            {
                key = item.Id;
            }

            if( metaData.ImageItemDictionary.ContainsKey( key ) && metaData.ImageItemDictionary[key].ContentsHash == item.ContentsHash )
            {
                foreach( var cachedResult in cachedItem.Result )
                {
                    if( cachedResult.Id == item.Id && cachedResult.Name == item.Name )
                    {
                        return cachedResult;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first record whose metadata matches the request and whose result paths all
        /// pass File.Exists; a record with no results also passes. A matching record with a missing
        /// file is removed, and the search goes on.
        /// </summary>
        private SmartObjectImageStoreCache GetCachedRequestItem( SmartObjectImageStoreRequest request )
        {
            //check the filesystem for images that have already been generated.
            foreach( var cachedItem in _requestCache )
            {
                if( cachedItem.MetaData.Matches( request ) )
                {
                    //Now check if all the images created still exist - if not, remove cached item.
                    bool shouldRegenerate = true;
                    foreach( var result in cachedItem.Result )
                    {
                        shouldRegenerate &= File.Exists( result.Path );
                    }

                    if( shouldRegenerate )
                    {
                        return cachedItem;
                    }
                    else
                    {
                        _requestCache.Remove( cachedItem );
                    }
                }
            }
            return null;
        }
    }
}
