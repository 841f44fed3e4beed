namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// This is not [Flags], and 3 equals Method | Form, so members cannot be combined.
    /// </summary>
    public enum TargetType
    {
        Object = 0,
        Method = 1,
        Form = 2,
        View = 3,
        ControlType = 4,
        Event = 5,
        Listener = 6,
        ProcessFolder = 7,
        Process = 8,
        Activity = 9,
        ActivityEvent = 10,
        // The tree view handler's name for a SmartObject (Object).
        SmartObject = Object,
        // The publishers ask for the items an item stands on, and the items a server (source) holds.
        Item = 11,
        Server = 12
    }
}
