/*
 * Contract to save state as a string, reload it, and report support.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IClientStateManager
    {
        bool SupportsClientState { get; }
        void LoadClientState(string clientState);
        string SaveClientState();
    }
}
