namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// A size in single precision, as the text measuring caches it per unit of font size.
    /// </summary>
    internal struct Sizef
    {
        public float Width;
        public float Height;

        public Sizef(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }
}
