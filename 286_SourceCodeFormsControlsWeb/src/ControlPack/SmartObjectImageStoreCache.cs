// REV: 4.0.0.0
using System.Collections.Generic;
using SourceCode.SmartObjects.Client;
using SourceCode.Forms.Client;
 
namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// Holds the image request metadata together with a list of image results for it.
    /// </summary>
    public class SmartObjectImageStoreCache
    {
        public SmartObjectImageStoreCache()
        {
            // Result starts as an empty list, not null, so results can be added straight after
            // construction.
            Result = new List<SmartObjectImageResult>();
        }

        public SmartObjectImageRequestMetaData MetaData
        {
            get;
            set;
        }

        public List<SmartObjectImageResult> Result
        {
            get;
            set;
        }
    }
}
