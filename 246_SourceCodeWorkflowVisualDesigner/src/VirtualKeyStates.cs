namespace SourceCode.Workflow.VisualDesigners
{
    /// <summary>
    /// Win32 virtual-key codes passed to GetKeyState.
    /// </summary>
    internal enum VirtualKeyStates : int
    {
        VK_CONTROL = 0x11
    }
}
