namespace SourceCode.SmartObjects.VisualDesigners
{
    /// <summary>
    /// The side of a SmartObject button canvas that an icon is placed on.
    /// </summary>
    public enum SmartObjectButtonIconLocations
    {
        Left,
        Right
    }
}
