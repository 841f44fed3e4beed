/*
 * Declares a single request for clearing the forms cache.
 */
using SourceCode.Forms.Management;

namespace SourceCode.SmartObjects.Services.Translation.Cache
{
    public interface IFormsCacheManager
    {
        void RequestFormCacheClear();
    }
}
