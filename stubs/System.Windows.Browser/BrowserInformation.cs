// Stand-in (see the project file): what the page knows of its browser.
namespace System.Windows.Browser
{
    public sealed class BrowserInformation
    {
        internal BrowserInformation()
        {
            Name = "Netscape";
            ProductName = "Mozilla";
            UserAgent = "Mozilla/5.0";
        }

        public string Name { get; internal set; }
        public string ProductName { get; internal set; }
        public string UserAgent { get; internal set; }
    }
}
