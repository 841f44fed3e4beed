// Names that Silverlight's System.Windows.Controls doesn't hold and WPF's does: in these designers
// they always mean the web designer's own types, which the files import beside System.Windows.Controls.
global using ContextMenuEventArgs = Sourcecode.WebDesigner.Designer.MVC.ContextMenuEventArgs;
global using ValidationErrorEventArgs = SourceCode.WebDesigner.Designer.ObjectModel.ValidationErrorEventArgs;
global using Page = Sourcecode.WebDesigner.Designer.Page;
global using Line = SourceCode.WebDesigner.Designer.ObjectModel.Line;
