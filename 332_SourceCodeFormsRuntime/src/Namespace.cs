// Files of the forms runtime import these namespaces but use none of their types; these
// declarations give those using directives their namespaces.
namespace SourceCode.Client.BackgroundTasks {}
namespace SourceCode.Data.Exceptions {}
namespace SourceCode.Forms.Runtime.Helpers {}
namespace SourceCode.Forms.Runtime.Expressions {}
namespace SourceCode.Forms.Runtime.Extensions {}
namespace SourceCode.Forms.Runtime.Design {}
namespace SourceCode.Forms.Runtime.Security {}
namespace SourceCode.Forms.Client.StyleEngine {}
namespace SourceCode.Forms.V2.Contracts.Runtime {}
namespace SourceCode.Forms.Runtime.Filters.Properties {}
namespace SourceCode.Helpers {}
namespace SourceCode.Forms.Data {}
namespace SourceCode.HostClientAPI {}
