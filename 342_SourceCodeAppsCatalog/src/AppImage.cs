/*
 * Data contract for one app image, with its key and three image fields bound from the JSON keys in
 * the attributes.
 */
using System;
using Newtonsoft.Json;

namespace SourceCode.Apps.Catalog
{
    [JsonObject(Id = "appImage")]
    public sealed class AppImage
    {
        [JsonProperty("id")]
        public Guid ID { get; set; }

        /// <summary>
        /// A missing key leaves Guid.Empty here, as it does for ID.
        /// </summary>
        [JsonProperty("appDetailID")]
        public Guid AppDetailID { get; set; }

        [JsonProperty("imageThumb")]
        public string ImageThumb { get; set; }

        [JsonProperty("imageLarge")]
        public string ImageLarge { get; set; }

        [JsonProperty("imageMax")]
        public string ImageMax { get; set; }
    }
}
