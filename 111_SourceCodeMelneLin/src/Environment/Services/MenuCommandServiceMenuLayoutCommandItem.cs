using System.ComponentModel.Design;

namespace SourceCode.MelneLin.Environment.Services
{
    /// <summary>
    /// An entry of the menu layout that runs a command: its text, image resource and the command registered for its
    /// ID (null where none is).
    /// </summary>
    public class MenuCommandServiceMenuLayoutCommandItem
    {
        public int Id { get; set; }

        public string Text { get; set; }

        public string ImageResourceName { get; set; }

        public MenuCommand Command { get; set; }
    }
}
