using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SourceCode.Hosting.Servers.SecurityManagement")]
