/*
 * The two possible results of a copy-or-move choice: Copy or Move.
 */
namespace Sourcecode.WebDesigner.Designer
{
    public enum CopyMoveResults
    {
        Copy,
        Move
    }
}
