namespace SourceCode.Forms.Authoring
{
    public static class PropertyExtionsions
    {
        /// <summary>
        /// returns a new proeprty instance from the passed in property instance
        /// </summary>
        public static Property NewProperty(this Property property)
        {
            // Only Name and Value are carried over to the new instance.
            return new Property(property.Name, property.Value);
        }

    }
}
