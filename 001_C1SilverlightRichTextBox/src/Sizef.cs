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

        public static bool operator ==(Sizef left, Sizef right)
        {
            return left.Width == right.Width && left.Height == right.Height;
        }

        public static bool operator !=(Sizef left, Sizef right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return obj is Sizef && this == (Sizef)obj;
        }

        public override int GetHashCode()
        {
            return Width.GetHashCode() ^ Height.GetHashCode();
        }
    }
}
