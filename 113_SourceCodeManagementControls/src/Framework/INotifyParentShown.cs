/*
 * Callback that tells an implementer its parent has been shown.
 */
namespace SourceCode.Management.Controls.Framework
{
    public interface INotifyParentShown
    {
        void ParentShown();
    }
}
