/*
 * Contract exposing a control's unique and client IDs, and a settable control ID.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    public interface IControlInternal
    {
        string UniqueID { get; }
        string ClientID { get; }
        string ControlID { get; set; }
    }
}
