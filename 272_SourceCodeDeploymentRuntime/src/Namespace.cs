// ServerSession.cs imports SourceCode.ComponentModel.Originators, SourceCode.Data.SmartObjects.Client,
// SourceCode.SecureStore.Client and SourceCode.Utilities, and SessionManager.cs imports
// SourceCode.ComponentModel.Services.Extensions, but they use none of their types; these
// declarations give those using directives their namespaces.
namespace SourceCode.ComponentModel.Originators
{
}

namespace SourceCode.Data.SmartObjects.Client
{
}

namespace SourceCode.SecureStore.Client
{
}

namespace SourceCode.Utilities
{
}

namespace SourceCode.ComponentModel.Services.Extensions
{
}
