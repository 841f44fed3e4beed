/*
 * Builds one PNG sprite sheet from the images a SmartObject method returns, stores it through a
 * SmartObject, and returns its handler URL with the pixel offsets of every image. GetImages loads
 * entries through the base class. It first asks GetGeneratedResult for a cached result whose
 * request and image hashes still match. On a miss it decodes and optionally resizes each image,
 * then stacks them in one column, each followed by its hover and selected variants, and saves the
 * sheet with SaveSpriteSheet. Finished results go into a static cache that the single instance
 * searches on later requests.
 */
using Newtonsoft.Json;
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Only one store exists, reached through Instance, so every request shares the same result
    /// cache.
    /// </summary>
    public class SmartObjectImageSpriteStore : SmartObjectImageStoreBase<SmartObjectImageSpriteResult>
    {
        // ** Singleton pattern, retrieval of instance should be done using the Instance property **//

        //Singleton instance field
        private static SmartObjectImageSpriteStore _instance;

        /// <summary>
        /// Searched by GetGeneratedResult and appended to by GetImages. This class never removes
        /// entries: stale ones stay in the list with their metadata marked Invalid and their item
        /// dictionary emptied.
        /// </summary>
        private static List<SmartObjectImageSpriteResult> _resultCache;

        /// <summary>
        /// Singleton implementation for the sprite image store
        /// </summary>
        private SmartObjectImageSpriteStore()
        {
            // This runs only when Instance creates the first object, so the cache starts empty
            // once and is not reset by later requests.
            _resultCache = new List<SmartObjectImageSpriteResult>();
        }

        public static SmartObjectImageSpriteStore Instance
        {
            get
            {
                // The object is created on first access, and every later caller gets that same
                // object.
                if (_instance == null)
                {
                    _instance = new SmartObjectImageSpriteStore();
                }
                return _instance;
            }
        }

        /// <param name="request"></param>
        public override SmartObjectImageSpriteResult GetImages(HttpContext context, SmartObjectImageStoreRequest request)
        {
            // Both values stay null unless the request gives both a width and a height, and only
            // then are images scaled.
            int? desiredWidth = null;
            int? desiredHeight = null;

            string spriteSheetName = "spritesheet";
            // Override desired image width and height from the request
            if (request.desiredWidth != null && request.desiredHeight != null)
            {
                // Fractional sizes are rounded up. For example, 15.2 by 15.8 becomes 16 by 16, and
                // the sheet name becomes spritesheet_16_16.png. Without both sizes the name stays
                // "spritesheet" with no extension.
                desiredWidth = (int)Math.Ceiling(request.desiredWidth.Value);
                desiredHeight = (int)Math.Ceiling(request.desiredHeight.Value);
                spriteSheetName += string.Format("_{0}_{1}", desiredWidth.Value, desiredHeight.Value);
                spriteSheetName.Replace(".", "_");
                spriteSheetName += ".png";
            }

            // Each item arrives with its decoded bytes and an MD5 string of them, which the cache
            // lookup compares to detect changed images.
            List<SmartObjectImageItem> imageList = LoadImageEntries(request);

            //Search for already generated spritesheet
            var result = GetGeneratedResult(request, imageList);
            // A cache hit returns the earlier result object unchanged, so no decoding, drawing or
            // saving happens.
            if (result != null)
            {
                return result;
            }


            // Maps each item's key (Id or Name, the same rule CreateMetaData uses) to the image to
            // draw and its source item. The sheet is drawn in this dictionary's enumeration order.
            var imageDictionary = new Dictionary<string, Tuple<Image, SmartObjectImageItem>>();

            try
            {
                // The metadata is built from every loaded item, including any that the validity
                // filter below skips.
                var generatedData = CreateMetaData(request, imageList);
                // The width tracks the widest image, and the height is the running sum of all
                // stacked rows.
                Size spriteSize = new Size();
                //Generate desired image resolutions and filter images for validity
                foreach (var item in imageList)
                {
                    var imgExtension = ImageValidator.GetImageSupport(Path.GetExtension(item.FileName));
                    // An item is kept when its extension is not recognised as supported. It is
                    // also kept when its main bytes validate and, if it is extended, any non-empty
                    // hover and selected bytes validate for the same extension.
                    if (imgExtension == SupportedImageExtension.NotSupported
                        || (ImageValidator.ValidateImageData(item.FileContents, imgExtension)
                            && (!item.IsExtended || ((item.HoverFileContents == null || item.HoverFileContents.Length == 0)
                                                     || ImageValidator.ValidateImageData(item.HoverFileContents, imgExtension))
                                && ((item.SelectedFileContent == null || item.SelectedFileContent.Length == 0)
                                    || ImageValidator.ValidateImageData(item.SelectedFileContent, imgExtension)))))
                    {
                        // Items that share a key replace each other, so only the last one with a
                        // given key is drawn.
                        string k = string.IsNullOrWhiteSpace(request.idProperty) ? item.Name : item.Id;

                        // The replaced image is disposed, and its slot is set to null so the
                        // finally block does not dispose it again if decoding below throws.
                        if (imageDictionary.ContainsKey(k) && imageDictionary[k] != null)
                        {
                            imageDictionary[k].Item1.Dispose();
                            imageDictionary[k] = null;
                        }
                        using (var ms = new MemoryStream(item.FileContents))
                        {
                            // Clearing the item's byte field leaves the stream untouched, because
                            // the stream already wraps the array.
                            item.FileContents = null;
                            // The two flags turn on embedded colour management and image data
                            // validation. Corrupt data makes this call throw, and the exception
                            // escapes after the finally block disposes the images.
                            var img = Image.FromStream(ms, true, true);
                            if (desiredWidth.HasValue && desiredHeight.HasValue)
                            {
                                // The image is stretched to exactly the desired size without
                                // keeping its aspect ratio. For example, a 32x16 source drawn into
                                // 16x16 is squashed horizontally.
                                var tempImg = new Bitmap(desiredWidth.Value, desiredHeight.Value);
                                using (var g = Graphics.FromImage(tempImg))
                                {
                                    g.CompositingQuality = CompositingQuality.HighQuality;
                                    g.SmoothingMode = SmoothingMode.AntiAlias;
                                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                    g.DrawImage(img,
                                        new Rectangle(0, 0, tempImg.Width, tempImg.Height),
                                        new Rectangle(0, 0, img.Width, img.Height), GraphicsUnit.Pixel);
                                }
                                imageDictionary[k] = new Tuple<Image, SmartObjectImageItem>(tempImg, item);

                                // Extra height is reserved for each non-empty variant, because the
                                // variants are drawn below the main image.
                                if (item.SelectedFileContent != null && item.SelectedFileContent.Length != 0)
                                {
                                    spriteSize.Height += img.Height;
                                }
                                if (item.HoverFileContents != null && item.HoverFileContents.Length != 0)
                                {
                                    spriteSize.Height += img.Height;
                                }

                                // In the scaling path the original is disposed here because only
                                // the scaled copy is kept. In the other path the original itself
                                // is stored and is disposed in the finally block.
                                img.Dispose();
                            }
                            else
                            {
                                imageDictionary[k] = new Tuple<Image, SmartObjectImageItem>(img, item);
                            }
                            // Example: two kept images of 16x16 and 24x20 with no variants give a
                            // 24x36 sheet.
                            spriteSize.Width = Math.Max(imageDictionary[k].Item1.Width, spriteSize.Width);
                            spriteSize.Height += imageDictionary[k].Item1.Height;
                        }
                    }
                }
                result = new SmartObjectImageSpriteResult();
                using (var ms = new MemoryStream())
                {
                    // If no image survives the filter, the size is 0x0 and the Bitmap constructor
                    // throws an ArgumentException.
                    using (var bitmap = new Bitmap(spriteSize.Width, spriteSize.Height))
                    {
                        // Every image uses column x = 0, and only y advances, so the sheet is a
                        // single vertical strip.
                        var x = 0;
                        int y = 0;
                        using (var g = Graphics.FromImage(bitmap))
                        {
                            g.CompositingQuality = CompositingQuality.HighSpeed;
                            g.SmoothingMode = SmoothingMode.AntiAlias;
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            foreach (var key in imageDictionary.Keys)
                            {
                                //Draw the Image
                                var imgPair = imageDictionary[key];
                                // The image is drawn at its own size, so any scaling has already
                                // happened above.
                                g.DrawImage(imgPair.Item1, x, y, imgPair.Item1.Width, imgPair.Item1.Height);

                                //Reference for css:
                                var details = new SmartObjectImageSpriteDetail
                                {
                                    ID = key,
                                    Value = imgPair.Item2.PropertyValue,
                                    X = x,
                                    Y = y,
                                    Width = imgPair.Item1.Width,
                                    Height = imgPair.Item1.Height,
                                    Name = imgPair.Item2.Name,
                                    Res = imgPair.Item2.Resolution

                                };
                                // Moving y past the main image places its hover variant directly
                                // underneath.
                                y += imgPair.Item1.Height;

                                // Get the hover image:
                                if (imgPair.Item2.HoverFileContents != null)
                                {
                                    // The hover bytes are decoded again here and drawn into the
                                    // main image's width and height. Their top-left corner is
                                    // recorded in details.Hover.
                                    using (MemoryStream imgMs = new MemoryStream(imgPair.Item2.HoverFileContents))
                                    {
                                        using (var imgPngInstance = Image.FromStream(imgMs))
                                        {
                                            g.DrawImage(imgPngInstance, x, y, imgPair.Item1.Width, imgPair.Item1.Height);
                                            details.Hover = new SpritesheetPosition()
                                            {
                                                X = x,
                                                Y = y
                                            };
                                            // Example: a 16px-high main image at y = 0 puts its
                                            // hover at y = 16 and its selected image at y = 32,
                                            // and the next item starts at y = 48.
                                            y += imgPair.Item1.Height;
                                        }
                                    }
                                }

                                // Get the selected image:
                                if (imgPair.Item2.SelectedFileContent != null)
                                {
                                    // The selected variant is drawn the same way as the hover
                                    // variant, below it when a hover variant exists, and its
                                    // position is recorded in details.Selected.
                                    using (MemoryStream imgMs = new MemoryStream(imgPair.Item2.SelectedFileContent))
                                    {
                                        using (var imgPngInstance = Image.FromStream(imgMs))
                                        {
                                            g.DrawImage(imgPngInstance, x, y, imgPair.Item1.Width, imgPair.Item1.Height);
                                            details.Selected = new SpritesheetPosition()
                                            {
                                                X = x,
                                                Y = y
                                            };
                                            y += imgPair.Item1.Height;
                                        }
                                    }
                                }

                                // One detail per key, in drawing order, so the client can map each
                                // ID or Value to its offsets.
                                result.ItemDetails.Add(details);
                            }
                        }
                        bitmap.Save(ms, ImageFormat.Png);
                        var finalPngData = ms.ToArray();
                        // The token header is URL-encoded because it ends up as a query-string
                        // value in the returned URL.
                        var anonymousAccessToken = HttpUtility.UrlEncode(context.Request.Headers["X-CALRELIO-Token"]);
                        // The PNG is passed as base64 text. The returned URL points at the file
                        // handler, with the stored record's ID as a parameter.
                        var url = SaveSpriteSheet(spriteSheetName, Convert.ToBase64String(finalPngData), context.Request.ApplicationPath, anonymousAccessToken);

                        // Top Level Sprite Sheet Meta Data:
                        result.MetaData = generatedData;
                        result.FilePath = url;

                        // A result is cached only after the sheet has been saved, so a failed
                        // generation leaves nothing to reuse.
                        _resultCache.Add(result);
                    }
                }
            }
            finally
            {
                // The decoded images are disposed whether generation succeeded or threw. Null
                // slots are ones that were already disposed when an image was replaced.
                foreach (var key in imageDictionary.Keys)
                {
                    if (imageDictionary[key] != null)
                    {
                        imageDictionary[key].Item1.Dispose();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Save the spriteSheet to the CALRELIO server
        /// </summary>
        /// <param name="spriteSheetName"></param>
        /// <param name="spriteSheetBase64"></param>
        internal string SaveSpriteSheet(string spriteSheetName, string spriteSheetBase64, string applicationpath, string anonymousAccessToken)
        {

            // Every key added to parameters becomes a query-string pair of the returned URL, in
            // the order added: _SOID, _RETURNPROPERTY, Name, the token, then ID. Pairs with an
            // empty value are dropped by GetFileHandlerUrl.
            var connectionString = ConnectionClass.GetSmartObjectClient();
            var smo = connectionString.GetSmartObject("SourceCode_Forms_SFSpriteImages");
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("_SOID", smo.Guid.ToString());
            parameters.Add("_RETURNPROPERTY", "Image");
            parameters.Add("Name", spriteSheetName);
            parameters.Add("X-CALRELIO-Token", anonymousAccessToken);

            // This is the same name/content XML shape that GetImageInfoFromSmartObject parses when
            // images are read back.
            var imageXml = string.Format("<image><name>{0}</name><content>{1}</content></image>", spriteSheetName, spriteSheetBase64);

            // The first list method, filtered by name, is searched for a record whose stored XML
            // equals the new XML exactly. A sheet with identical bytes therefore reuses that
            // record's ID instead of being stored again.
            if (smo.ListMethods.Count > 0)
            {
                var listMethod = smo.ListMethods[0];
                listMethod.InputProperties["Name"].Value = spriteSheetName;
                smo.MethodToExecute = listMethod.Name;

                var listRes = connectionString.ExecuteList(smo);
                foreach (SmartObject listItem in listRes.SmartObjectsList)
                {

                   
                    if ((listItem.Properties["Name"].Value == spriteSheetName) && (listItem.Properties["Image"].Value == imageXml))
                    {
                        parameters.Add("ID", listItem.Properties["ID"].Value);
                        break;
                    }
                }
            }
            // When no identical record exists, the first create method found is used, and its
            // scalar result supplies the new record's ID.
            if (!parameters.ContainsKey("ID"))
            {
                foreach (SmartMethod method in smo.Methods)
                {
                    if (method.Type == MethodType.create)
                    {
                        smo.MethodToExecute = method.Name;
                        break;
                    }
                }
                smo.Methods[smo.MethodToExecute].InputProperties["Name"].Value = spriteSheetName;
                smo.Methods[smo.MethodToExecute].InputProperties["Image"].Value = imageXml;

                var res = connectionString.ExecuteScalar(smo);
                parameters.Add("ID", res.Properties["ID"].Value);

            }
            return GetFileHandlerUrl(applicationpath, parameters); ;
        }

        /// <summary>
        /// Maps the key of each loaded item (Id when idProperty is set, otherwise Name) to that
        /// item, with the last item winning on duplicates. GetGeneratedResult later compares this
        /// dictionary's count, keys and hashes against a fresh load.
        /// </summary>
        private SmartObjectImageRequestMetaData CreateMetaData(SmartObjectImageStoreRequest request, List<SmartObjectImageItem> imageList)
        {
            var generatedData = new SmartObjectImageRequestMetaData(request);
            foreach (var item in imageList)
            {
                string key;
                if (request.idProperty != null && !string.IsNullOrWhiteSpace(request.idProperty))
                {
                    key = item.Id;
                }
                else
                {
                    key = item.Name;
                }
                generatedData.ImageItemDictionary[key] = item;
            }
            return generatedData;
        }

        /// <summary>
        /// Searches the cached results for one matching the request. Returns null if no hit was found
        /// </summary>
        /// <param name="request"></param>
        private SmartObjectImageSpriteResult GetGeneratedResult(SmartObjectImageStoreRequest request, List<SmartObjectImageItem> imageList)
        {
            // result holds the matching cache entry. recreate stays true until a match passes
            // every check, and a found-but-stale entry is invalidated at the end.
            SmartObjectImageSpriteResult result = null;
            var recreate = true;
            foreach (var generatedItem in SmartObjectImageSpriteStore._resultCache)
            {
                var gmd = generatedItem.MetaData;
                if (gmd != null && gmd.Invalid == false && gmd.Matches(request))
                {
                    result = generatedItem;
                    // A different count means images were added or removed. The loop stops with
                    // recreate still true, so this entry is discarded.
                    if (gmd.ImageItemDictionary.Count != imageList.Count)
                    {
                        break;
                    }
                    var allMatch = true;
                    foreach (var item in imageList)
                    {
                        string key;
                        if (request.idProperty != null && !string.IsNullOrWhiteSpace(request.idProperty))
                        {
                            key = item.Id;
                        }
                        else
                        {
                            key = item.Name;
                        }
                        if (!generatedItem.MetaData.ImageItemDictionary.ContainsKey(key))
                        {
                            allMatch = false;
                            break;
                        }
                        // Equal MD5 strings mean unchanged bytes. A changed image, or one whose
                        // bytes failed to decode on one side only, ends the check.
                        var s = gmd.ImageItemDictionary[key].ContentsHash;
                        if (item.ContentsHash != s)
                        {
                            allMatch = false;
                            break;
                        }
                    }
                    if (!allMatch)
                    {
                        break;
                    }
                    recreate = false;
                }
            }
            // Example: the cached sheet had 3 images and a fresh load returns 4, or one hash
            // differs. The old entry is marked Invalid and emptied so later searches skip it, and
            // null forces GetImages to build a new sheet.
            if (recreate && result != null)
            {
                result.MetaData.Invalid = true;
                result.MetaData.ImageItemDictionary.Clear();
                result = null;

            }
            return result;
        }
    }
}
