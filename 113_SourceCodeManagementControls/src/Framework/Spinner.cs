using System.Windows.Forms.Integration;

namespace SourceCode.Management.Controls.Framework
{
    /// <summary>
    /// A wait spinner on a Windows Forms surface: it hosts the WPF spinner given as its child and
    /// keeps the text and state its host shows it with.
    /// </summary>
    public class Spinner : ElementHost, ISpinnerHost
    {
        public string SpinnerText { get; set; }

        public bool SpinnerActive { get; set; }
    }
}
