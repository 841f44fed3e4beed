// Stand-in (see the project file): Silverlight's open dialog, which hands back the chosen files as
// FileInfo; it hands on to WPF's own dialog.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Windows.Controls
{
    public sealed class OpenFileDialog
    {
        private readonly Microsoft.Win32.OpenFileDialog _dialog = new Microsoft.Win32.OpenFileDialog();

        public string Filter
        {
            get { return _dialog.Filter; }
            set { _dialog.Filter = value; }
        }

        public bool Multiselect
        {
            get { return _dialog.Multiselect; }
            set { _dialog.Multiselect = value; }
        }

        public FileInfo File
        {
            get { return string.IsNullOrEmpty(_dialog.FileName) ? null : new FileInfo(_dialog.FileName); }
        }

        public IEnumerable<FileInfo> Files
        {
            get { return _dialog.FileNames.Select(name => new FileInfo(name)); }
        }

        public bool? ShowDialog()
        {
            return _dialog.ShowDialog();
        }
    }
}
