// Files of the SmartObject wizards import these namespaces but use none of their types; these
// declarations give those using directives their namespaces.
namespace SourceCode.SmartObjects.Authoring.MethodService {}
namespace SourceCode.SmartObjects.Management.Server {}
namespace SourceCode.SmartObjects.Wizards.XmlHelpers {}
