/*
 * Data returned to the client as JSON: the sprite sheet's URL plus, for each image, its pixel
 * offsets and those of its hover and selected variants. MetaData and LocalFilePath are excluded
 * from serialisation.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack
{

    public class SmartObjectImageSpriteDetail
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Width and Height are those of the drawn main image, and the hover and selected variants
        /// reuse them.
        /// </summary>
        public int Width { get; set; }
        public int Height { get; set; }
        public int Res { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>
        /// Null when the item has no such variant, so only the image's own position applies.
        /// </summary>
        public SpritesheetPosition Hover { get; set; }
        public SpritesheetPosition Selected { get; set; }
    }
    public class SpritesheetPosition
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
    public class SmartObjectImageSpriteResult
    {
        public SmartObjectImageSpriteResult()
        {
            ItemDetails = new List<SmartObjectImageSpriteDetail>();
        }

        /// <summary>
        /// Kept only on the server so the cache lookup can compare requests and image hashes.
        /// </summary>
        [JsonIgnore]
        public SmartObjectImageRequestMetaData MetaData { get; set; }
        [JsonIgnore]
        public string LocalFilePath { get; set; }
        public string FilePath { get; set; }
        public List<SmartObjectImageSpriteDetail> ItemDetails { get; set; }
    }
}
