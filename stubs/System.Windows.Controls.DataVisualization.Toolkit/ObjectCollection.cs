// Stand-in (see the project file): the toolkit's collection of objects, for XAML and bindings.
using System.Collections.ObjectModel;

namespace System.Windows.Controls
{
    public class ObjectCollection : Collection<object>
    {
    }
}
