/*
 * Creates a new Property with the same name and value as the source.
 */
namespace SourceCode.Forms.Authoring
{
    public static class PropertyExtionsions
    {
        public static Property NewProperty(this Property property)
        {
            return new Property(property.Name, property.Value);
        }
    }
}
