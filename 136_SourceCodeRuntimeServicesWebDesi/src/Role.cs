/*
 * Wraps a single role name, settable after construction.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class Role
    {
        public string Name { get; set; }

        public Role(string name)
        {
            Name = name;
        }
    }
}
