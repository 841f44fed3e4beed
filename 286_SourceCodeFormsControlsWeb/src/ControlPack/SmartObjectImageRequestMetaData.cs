/*
 * Records the request a set of generated image results came from, in a form that later requests
 * can be compared against. It also holds a concurrent dictionary of image items and an Invalid
 * flag that starts false.
 */
using System.Collections.Concurrent;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public class SmartObjectImageRequestMetaData
    {
        public SmartObjectImageRequestMetaData( SmartObjectImageStoreRequest request )
        {
            OriginalRequest = request;
            ImageItemDictionary = new ConcurrentDictionary<string, SmartObjectImageItem>();
            Invalid = false;
        }

        public SmartObjectImageStoreRequest OriginalRequest { get; set; }

        public ConcurrentDictionary<string, SmartObjectImageItem> ImageItemDictionary { get; set; }

        public bool Invalid { get; set; }

        /// <summary>
        /// Compares the stored request with the new one field by field. A null desired height or
        /// width counts as 0, so a null height matches an explicit 0.
        /// </summary>
        public bool Matches( SmartObjectImageStoreRequest request )
        {
            return
                request.smartObjectId == OriginalRequest.smartObjectId &&
                request.smartObjectMethod == OriginalRequest.smartObjectMethod &&
                request.idProperty == OriginalRequest.idProperty &&
                request.nameProperty == OriginalRequest.nameProperty &&
                request.imageProperty == OriginalRequest.imageProperty &&
                ( request.desiredHeight ?? 0 ) == ( OriginalRequest.desiredHeight ?? 0 ) &&
                ( request.desiredWidth ?? 0 ) == ( OriginalRequest.desiredWidth ?? 0 );
        }
    }
}
