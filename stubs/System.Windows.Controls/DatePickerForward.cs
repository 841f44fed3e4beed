// Stand-in (see the project file): Silverlight's SDK assembly held DatePicker; on WPF it is the
// framework's own, so XAML that names this assembly finds it through a type forward.
using System.Runtime.CompilerServices;

[assembly: TypeForwardedTo(typeof(System.Windows.Controls.DatePicker))]
