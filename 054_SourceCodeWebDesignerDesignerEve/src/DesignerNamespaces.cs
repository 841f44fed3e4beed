// Namespaces some of these files import hold nothing the files use, and no part holds a file of
// them (designer namespaces of another version, Silverlight's System.Net.Browser): they are declared here, without types, so the
// imports resolve. Nothing is compiled from this file.
namespace SourceCode.WebDesigner.Designer.Events.Exchange.Properties { }
namespace Sourcecode.WebDesigner.Designer.Plugin { }
namespace Sourcecode.WebDesigner.Designer.WizardInterfaces { }
namespace System.Net.Browser { }
namespace Sourcecode.WebDesigner.Designer.Events.Exchange { }
namespace Sourcecode.WebDesigner.DesignerPlugin.General.Expressions { }
namespace Sourcecode.WebDesigner.Designer.ObjectModel.ObjectTypes { }
