using System.Reflection;
using System.Runtime.InteropServices;
using System.Resources;

// Information about this assembly is defined by the following attributes.

[assembly: Guid("76AE12F2-8BA2-4B51-9852-E747599C2203")]
[assembly: AssemblyVersion("4.0.0.0")]
