using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using System.Diagnostics.CodeAnalysis;

#region Global
[assembly: AssemblyProduct("Framework")]
[assembly: AssemblyCopyright("Copyright © Contoso Labs <http://www.vendor.example>.  All Rights Reserved.")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("4.0.0.0")]
[assembly: AssemblyFileVersion("4.0.30573.00")]
#endregion

#region ComVisible
#if BUILD_PACKAGE
[assembly: ComVisible(false)]
#else
[assembly: ComVisible(false)]
#endif
#endregion
