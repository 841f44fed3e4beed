namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The unit of a table length: sized to content, in pixels, or a percentage of the table.
    /// </summary>
    public enum C1TableUnitType
    {
        Auto,
        Pixel,
        Percent,
    }
}
