/*
 * Declares the COM service provider, so managed code can request a service by GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.ProjectSystem
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6d5140c1-7436-11ce-8034-00aa006009fa")]
    interface IOleServiceProvider
    {
        [PreserveSig]
        int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject);
    }
}
