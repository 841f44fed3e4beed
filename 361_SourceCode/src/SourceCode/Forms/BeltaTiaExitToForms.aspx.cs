using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms
{
    public partial class BeltaTiaExitToForms : System.Web.UI.Page
    {
    }
}
