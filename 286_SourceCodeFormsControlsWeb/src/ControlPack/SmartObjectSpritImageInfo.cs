/*
 * A sealed type that adds no members to SmartObjectImageResult.
 */
using SourceCode.Forms.Controls.Web.SDK.Utilities;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Client;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Web;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    public sealed class SmartObjectSpritImageInfo : SmartObjectImageResult
    {
    }
}
