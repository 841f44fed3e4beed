/*
 * Base class for the view models here; it raises PropertyChanged with the given name, defaulting
 * to the caller's member name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SourceCode.Management.Controls
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
