using System.Reflection;
using System.Runtime.CompilerServices;

#region Assembly Attributes

[assembly: AssemblyCompany("SourceCode")]
[assembly: AssemblyConfiguration("SourceCode")]
[assembly: AssemblyProduct("SourceCode")]
[assembly: AssemblyTrademark("SourceCode")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyVersion("4.0.0.0")]

#endregion Assembly Attributes

#region Assembly Access Modifiers

[assembly: InternalsVisibleTo("Deployment.Management.ProjectExtensions, PublicKey=0024000004800000940000000602000000240000525341310004000001000100d7cd094ce6adbdcbb2295038fb5ba3a268bf95bc36dd0a28aa6bb74083c893fec0bb6a80a5c3abcc65d93935d0766c76cb922caae3eea7a73ce365d45e695205e0b8e47817a07e0b981f099d161155fb52163ca29dcf29b513068f3c4ceb4e9a929d06858b46f393637a968c9b69e6cec04f72318c068796cf221448f6b09f")]
[assembly: InternalsVisibleTo("SourceCode.Deployment.Runtime")]
#endregion Assembly Access Modifiers
