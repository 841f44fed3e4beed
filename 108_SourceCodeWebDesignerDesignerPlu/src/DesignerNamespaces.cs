// Namespaces some of these files import hold nothing the files use, and no part holds a file of
// them (designer namespaces of another version, this plug-in's Services and Converters, the C1
// box's resources, a Silverlight toolkit's internals): they are declared here, without types, so
// the imports resolve. Nothing is compiled from this file.
namespace Sourcecode.WebDesigner.Designer.MVC.IREvents { }
namespace Sourcecode.WebDesigner.Designer.Rules { }
namespace Sourcecode.WebDesigner.Designer.MVC.ExpressionBuilding { }
namespace Sourcecode.WebDesigner.Designer.Services { }
namespace Sourcecode.WebDesigner.Designer.Threading { }
namespace Sourcecode.WebDesigner.Designer.SolutionExplorer { }
namespace Sourcecode.WebDesigner.Designer.Common { }
namespace Sourcecode.WebDesigner.Designer.SmartObjectService { }
namespace SourceCode.WebDesigner.General { }
namespace SourceCode.WebDesigner.DesignerPlugin.General.Services { }
namespace SourceCode.WebDesigner.DesignerPlugin.General.Client.Converters { }
namespace C1.Silverlight.Resources { }
namespace System.Windows.Controls.Internal { }
