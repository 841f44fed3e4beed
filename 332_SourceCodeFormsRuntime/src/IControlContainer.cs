/*
 * Gives read-only access to the controls an implementing object holds.
 */
namespace SourceCode.Forms.Runtime
{
    internal interface IControlContainer
    {
        ControlCollection Controls { get; }
    }
}
