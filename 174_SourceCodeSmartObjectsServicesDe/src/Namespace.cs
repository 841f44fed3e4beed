// The files of this service import these namespaces but use none of their types, and no assembly
// they reference declares them; these declarations give those using directives their namespaces.
namespace SourceCode.SmartObjects.Services.ServiceSDK.UI.ChangeConditions { }
namespace SourceCode.SmartObjects.Services.ServiceSDK.Exceptions { }
namespace SourceCode.SmartObjects.Services.ServiceSDK.Service { }
namespace SourceCode.ComponentModel.Validation { }
namespace SourceCode.Deployment.Services { }
namespace SourceCode.Deployment.Model { }
namespace SourceCode.Deployment.Management.Components.Names.SourceCode { }
namespace SourceCode.SmartObjects.Services.Deployment.Helpers { }
namespace SourceCode.SmartObjects.Services.Deployment.Data { }
namespace SourceCode.SmartObjects.Services.Deployment.Common.SM { }
namespace SourceCode.SmartObjects.Services.Deployment.Common.Modeler { }
namespace SourceCode.Projects.SmartObjects.Designers.DeploymentPackage.Service.Objects { }
namespace SourceCode.Projects.SmartObjects.Designers.DeploymentPackage.Resources { }
