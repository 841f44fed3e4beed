// Files of this assembly import these namespaces but use none of their types, and no assembly of
// the build holds a type in them (the ConverterExtensions and Association aliases are not used
// either). These declarations give those using directives their namespaces.
namespace SourceCode.ClientAPI
{
}

namespace SourceCode.Dependancy
{
}

namespace SourceCode.Hosting.Client.BaseAPI.Extensions
{
}

namespace SourceCode.SmartObjects.Authoring.PolicyCompilation
{
}

namespace SourceCode.SmartObjects.Authoring.SPBCompat
{
}

namespace SourceCode.SmartObjects.Runtime.Conversion.ConverterExtensions
{
}

namespace SourceCode.SmartObjects.Runtime.SmartBox.Management
{
}

namespace SourceCode.SmartObjects.Runtime.SmartObjects
{
}

namespace SourceCode.SmartObjects.ServiceBrokerStore.Association
{
}
