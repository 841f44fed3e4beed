/*
 * A plain data holder pairing a numeric identifier with a name.
 */
namespace SourceCode.Categories.Runtime
{
    public class CategorySystem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
