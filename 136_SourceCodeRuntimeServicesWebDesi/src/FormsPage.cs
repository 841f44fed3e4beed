/*
 * Pairs a name with a guid; the constructor takes name before guid.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class FormsPage
    {
        public string Guid { get; set; }
        public string Name { get; set; }

        public FormsPage(string name, string guid)
        {
            Name = name;
            Guid = guid;
        }
    }
}
