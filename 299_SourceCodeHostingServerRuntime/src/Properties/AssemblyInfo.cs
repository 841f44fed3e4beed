using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SourceCode.Hosting.Tests")]
[assembly: InternalsVisibleTo("SourceCode.ServiceObjectModel.Server.Runtime.Service")]
