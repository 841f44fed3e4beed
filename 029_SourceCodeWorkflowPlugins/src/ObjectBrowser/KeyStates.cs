/*
 * Each member is a distinct single bit, 0x0001 through 0x0020, so values can be combined bitwise.
 */
namespace SourceCode.Workflow.Plugins.ObjectBrowser
{
    public enum KeyStates
    {
        LeftMouse = 0x0001,
        RightMouse = 0x0002,
        ShiftKey = 0x0004,
        CtrlKey = 0x0008,
        MiddleMouse = 0x0010,
        AltKey = 0x0020
    }
}
