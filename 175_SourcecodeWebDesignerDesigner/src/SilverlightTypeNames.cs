// Names that Silverlight's System.Windows.Controls doesn't hold and WPF's does: in this designer
// they always mean its own types, which the files import beside System.Windows.Controls.
global using ContextMenuEventArgs = Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs;
global using ValidationErrorEventArgs = SourceCode.WebDesigner.Designer.ObjectModel.ValidationErrorEventArgs;
