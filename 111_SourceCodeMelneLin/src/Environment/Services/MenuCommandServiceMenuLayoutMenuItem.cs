namespace SourceCode.MelneLin.Environment.Services
{
    /// <summary>
    /// An entry of the menu layout that opens a sub menu: its command ID, text and image resource.
    /// </summary>
    public class MenuCommandServiceMenuLayoutMenuItem
    {
        public int Id { get; set; }

        public string Text { get; set; }

        public string ImageResourceName { get; set; }
    }
}
