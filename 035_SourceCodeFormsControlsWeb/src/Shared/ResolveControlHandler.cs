/*
 * Declares the delegate for handlers that take a sender and ResolveControlEventArgs.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    public delegate void ResolveControlEventHandler(object sender, ResolveControlEventArgs e);
}
