// Stand-in (see the project file): Silverlight's save dialog, which opens the chosen file for the
// caller to write; it hands on to WPF's own dialog.
using System.IO;

namespace System.Windows.Controls
{
    public sealed class SaveFileDialog
    {
        private readonly Microsoft.Win32.SaveFileDialog _dialog = new Microsoft.Win32.SaveFileDialog();

        public string Filter
        {
            get { return _dialog.Filter; }
            set { _dialog.Filter = value; }
        }

        public string DefaultExt
        {
            get { return _dialog.DefaultExt; }
            set { _dialog.DefaultExt = value; }
        }

        public string SafeFileName
        {
            get { return _dialog.SafeFileName; }
        }

        public bool? ShowDialog()
        {
            return _dialog.ShowDialog();
        }

        public Stream OpenFile()
        {
            return _dialog.OpenFile();
        }
    }
}
