using System;
using System.Runtime.InteropServices;
using SourceCode.Install.Windows.Classes;

namespace SourceCode.Install.Common.Classes
{
    public class GetAssemblyInfo
    {
        public GetAssemblyInfo()
        {

        }

        [ComImport,
         Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"),
         InterfaceType (ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IAssemblyCache
        {
            Int32 Dummy1();

            [PreserveSig]
            IntPtr QueryAssemblyInfo(int flags,
                                     [MarshalAs(UnmanagedType.LPWStr)] string 
                                      assemblyName,
                                     ref ASSEMBLY_INFO assemblyInfo);

            Int32 Dummy2();

            Int32 Dummy3();

            Int32 Dummy4();
        }
        
        [StructLayout(LayoutKind.Sequential, 
                      CharSet = CharSet.Auto)]
        internal struct ASSEMBLY_INFO
        {
            public int cbAssemblyInfo;
            public int assemblyFlags;
            public long assemblySizeInKB;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string currentAssemblyPath;
            public int cchBuf;
        }
      
        internal class GacApi
        {
            [DllImport("fusion.dll")]     
            internal static extern IntPtr CreateAssemblyCache(
                                       out IAssemblyCache ppAsmCache,
                                      int reserved);
        }
        
        public bool QueryAssemblyInfo(String assemblyName)
        {
            try
            {
                var asmInfo = new ASSEMBLY_INFO { cchBuf = 512 };
                asmInfo.currentAssemblyPath = new string('\0', asmInfo.cchBuf);
            
                IAssemblyCache ac = null;
                if (GacApi.CreateAssemblyCache(out ac, 0) == IntPtr.Zero)
                {
                    if (ac.QueryAssemblyInfo(1, assemblyName, ref asmInfo) != IntPtr.Zero)
                    {
                        SC_Trace.Write("QueryAssemblyInfo()- The assembly was not found ");
                        return false;
                    }
                }
                else
                {
                    SC_Trace.Write("QueryAssemblyInfo()- The assembly was not found ");
                    return false;
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                SC_Trace.Write("QueryAssemblyInfo()-Error: {0} ", ex.Message.ToString());
                return false;
            }
            SC_Trace.Write("QueryAssemblyInfo()- The assembly was  found ");
            return true;
        }
    }
}
