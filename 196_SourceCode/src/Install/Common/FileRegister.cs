/*
 * Installs assemblies into the global assembly cache by copying them straight into the folder tree
 * under the Windows directory's assembly folder, and removes cached assemblies through the Fusion
 * cache enumeration and Publish.GacRemove. GetCompileInfo picks the cache subfolder by running an
 * embedded disassembler over the file and reading which PE optional headers it reports, and the
 * GacAssembly overloads feed that folder name into the copy. The three removal methods share one
 * loop: enumerate cache entries, rebuild each AssemblyName with GetAssemblyName, turn its public
 * key token into hex with sByteToHex, and delete the matching file from whichever of the four
 * cache subfolders holds it. Each removal method returns one text line per file it removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.EnterpriseServices;
using System.Reflection;
using System.Runtime.InteropServices;
using SourceCode.Install.Common.Classes;
using AssemblyCache = SourceCode.Framework.Fusion;
using IAssemblyEnum = SourceCode.Framework.Fusion.IAssemblyEnum;
using IAssemblyName = SourceCode.Framework.Fusion.IAssemblyName;
using ASM_NAME = SourceCode.Framework.Fusion.ASM_NAME;

namespace SourceCode.Install.Common
{
    /// <summary>
    /// Holds only static members, so no state is shared between calls.
    /// </summary>
    public class FileRegister
    {
        /// <summary>
        /// Ignores sType and derives the cache subfolder from the file itself, never deleting the
        /// source afterwards; any failure is rethrown as InvalidOperationException carrying only
        /// the original message.
        /// </summary>
        public static void GacAssembly(string sPathToAssembly, string sVersion, string sPublicKeyToken, string sType)
        {
            try
            {
                GacAssembly(sPathToAssembly, sVersion, sPublicKeyToken, GetCompileInfo(sPathToAssembly), false);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(ex.Message);
            }
        }
        /// <summary>
        /// Reads the path, version and token from entries 0 to 2 and the delete flag from entry 4,
        /// so the array needs at least five entries; entry 3 is not read because the subfolder is
        /// recomputed from the file. Convert.ToBoolean accepts true or false in any case and throws
        /// FormatException on other text.
        /// </summary>
        public static void GacAssembly(string[] sPrams)
        {
            GacAssembly(sPrams[0]
                , sPrams[1], sPrams[2]
                , GetCompileInfo(sPrams[0])
                , Convert.ToBoolean(sPrams[4]));
        }

        /// <summary>
        /// A path that does not exist yields GAC without running the disassembler.
        /// </summary>
        public static string GetCompileInfo(string sFile)
        {
            if (File.Exists(sFile))
            {
                switch (iType(sFile))
                {
                    case 0:
                        return "GAC_MSIL";
                    case 1:
                        return "GAC_64";
                    case 2:
                        return "GAC_32";
                    case 3:
                    default:
                        return "GAC";
                }
            }
            return "GAC";
        }

        /// <summary>
        /// Writes the first manifest resource whose lower-cased name contains ildasm.exe to a file
        /// of the same name, runs it with /TEXT and /ALL on the target, and searches its output for
        /// the two header banners. Returns 0 for platform-neutral, 1 for 64-bit only, 2 for 32-bit
        /// and 3 when no banner appears or no resource matches.
        /// </summary>
        private static int iType(string sFile)
        {
            string s0 = @"----- PE Optional Header (64 bit):";
            string s1 = @"----- PE Optional Header (32 bit):";

            Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (string s in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                if (s.ToLower().Contains("ildasm.exe"))
                {
                    Stream manifestResourceStream = asm.GetManifestResourceStream(s);
                    BinaryReader binaryReader = new BinaryReader(manifestResourceStream);
                    // The relative path puts the extracted tool in the current directory, and
                    // FileMode.Create overwrites it on each call.
                    BinaryWriter binaryWriter = new BinaryWriter(new FileStream(s, FileMode.Create));
                    byte[] numArray = new byte[manifestResourceStream.Length];
                    manifestResourceStream.Read(numArray, 0, numArray.Length);
                    binaryWriter.Write(numArray);
                    binaryReader.Close();
                    binaryWriter.Close();

                    Process ilc = new Process()
                    {
                        StartInfo = new ProcessStartInfo()
                        {
                            FileName = s,
                            Arguments = @"/TEXT """ + sFile + @""" /ALL",
                            UseShellExecute = false,
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true,
                            RedirectStandardOutput = true
                        }
                    };
                    ilc.Start();
                    // Waits at most one second, then ReadToEnd blocks until the tool closes its
                    // standard output.
                    ilc.WaitForExit(1000);
                    string sRet = ilc.StandardOutput.ReadToEnd();
                    if (sRet.Contains(s0) && (sRet.Contains(s1)))
                        return 0;
                    else
                    {
                        // Only the 64-bit banner gives 1; only the 32-bit banner gives 2 unless
                        // the ILONLY check turns it into 0.
                        if (sRet.Contains(s0))
                            return 1;
                        else if (sRet.Contains(s1))
                        {
                            // A 32-bit header with the ILONLY flag and without 32BITREQUIRED is
                            // platform-neutral, so it is reported as MSIL rather than 32-bit.
                            if (sRet.Contains("ILONLY") && !sRet.Contains("32BITREQUIRED"))
                            {
                                return 0;
                            }
                            return 2;
                        }
                        else
                        {
                            return 3;
                        }
                    }
                }
            }
            // Reached only when no resource name matches, so the file is never inspected.
            return 3;
        }

        public static void GacAssembly(string sPathToAssembly, string sVersion, string sPublicKeyToken, string sType, bool bDeleteAfterGac)
        {
            string sFilename = string.Empty;

            try
            {
                // With no backslash in the path, LastIndexOf gives -1 and Substring throws, so the
                // catch treats the whole argument as a file name in the current directory.
                sFilename = sPathToAssembly.Substring(sPathToAssembly.LastIndexOf('\\'));
            }
            catch
            {
                sFilename = sPathToAssembly;
                sPathToAssembly = Path.Combine(Environment.CurrentDirectory, sFilename);
            }

            if (!File.Exists(sPathToAssembly))
            {
                return;
            }

            string sDir = sType + @"\" + sFilename.Substring(0, sFilename.LastIndexOf('.')) + @"\" + sVersion + "__" + sPublicKeyToken + @"\" + sFilename;
            string sGACDir = Path.Combine(Environment.GetEnvironmentVariable("windir"), "assembly");

            string[] sSubDir = sDir.Split('\\');
            sDir = Path.Combine(sGACDir, sDir);
            // Stops before the last segment so the file name itself is not created as a folder;
            // sGACDir grows by one segment per pass.
            for (int iCount = 0; iCount < sSubDir.Length - 1; iCount++)
            {
                sGACDir = sGACDir + @"\" + sSubDir[iCount];
                if (!Directory.Exists(sGACDir))
                {
                    Directory.CreateDirectory(sGACDir);
                }
            }

            // When a copy is already installed, the copy proceeds only if Dependency.CheckVersion
            // accepts the new file version against the installed one.
            if (File.Exists(sDir) && File.Exists(sPathToAssembly))
            {
                FileVersionInfo fvNew = FileVersionInfo.GetVersionInfo(sDir);
                FileVersionInfo fvToReg = FileVersionInfo.GetVersionInfo(sPathToAssembly);
                string sExistingVersion = fvNew.FileVersion;
                string sNewVersion = fvToReg.FileVersion;
                fvNew = null;

                if (!Dependency.CheckVersion(sNewVersion, sExistingVersion))
                {
                    return;
                }
            }
            if (File.Exists(sDir))
            {
                File.Delete(sDir);
            }
            File.Copy(sPathToAssembly, sDir, true);
            if (bDeleteAfterGac)
            {
                File.Delete(sPathToAssembly);
            }
        }

        /// <summary>
        /// Removes cached entries whose lower-cased name has the general prefix in the condition,
        /// except the two excluded prefixes and names containing forms. Exceptions, per entry or
        /// from the enumeration, are swallowed silently, so a failing entry is just skipped; the
        /// result is empty when nothing was removed.
        /// </summary>
        public static string RemoveGACFiles()
        {
            SC_Trace.WriteIndent("Cleaning up GAC...");

            IAssemblyEnum aNum = AssemblyCache.CreateGACEnum();
            IAssemblyName aName;
            AssemblyName assembly;

            string sEvent = string.Empty;

            try
            {
                while (AssemblyCache.GetNextAssembly(aNum, out aName) == 0)
                {
                    try
                    {
                        assembly = GetAssemblyName(aName);

                        // Token bytes become two upper-case hex characters each to match the
                        // version__token folder name: bytes 0x0A and 0xFF give 0AFF.
                        byte[] btArray = assembly.GetPublicKeyToken();
                        string sReferenceKey = "";
                        for (int iCount = 0; iCount < btArray.Length; iCount++)
                        {
                            sReferenceKey += sByteToHex(btArray[iCount]);
                        }

                        if (!assembly.Name.ToLower().StartsWith("sourcecode.solutions")
                            && !assembly.Name.ToLower().StartsWith("sourcecode.serviceobjectmodel")
                            && assembly.Name.ToLower().StartsWith("sourcecode.")
                            && !assembly.Name.ToLower().Contains("forms"))
                        {
                            // Tries the same name, version and token under all four subfolders
                            // GetCompileInfo can choose; each existing file is removed and logged,
                            // so one entry can add several lines.
                            string[] sFiles = new string[4];
                            string sWinDir = Environment.GetEnvironmentVariable("windir");
                            sFiles[0] = sWinDir + @"\assembly\GAC_MSIL\" + assembly.Name + @"\" + assembly.Version.ToString() + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[1] = sWinDir + @"\assembly\GAC_32\" + assembly.Name + @"\" + assembly.Version.ToString() + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[2] = sWinDir + @"\assembly\GAC_64\" + assembly.Name + @"\" + assembly.Version.ToString() + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[3] = sWinDir + @"\assembly\GAC\" + assembly.Name + @"\" + assembly.Version.ToString() + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            for (int iCount = 0; iCount < sFiles.Length; iCount++)
                            {
                                if (File.Exists(sFiles[iCount]))
                                {
                                    System.EnterpriseServices.Internal.Publish p = new System.EnterpriseServices.Internal.Publish();
                                    p.GacRemove(sFiles[iCount]);
                                    sEvent += assembly.Name + " - REMOVED FROM GAC\r\n";
                                    SC_Trace.Write("Removed from GAC: " + assembly.Name);
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
            catch
            {
            }
            SC_Trace.WriteUnindent(" Finished cleaning up GAC.");
            return sEvent;
        }

        /// <summary>
        /// Handles only the first enumerated entry whose simple name equals filename ignoring case,
        /// then stops, so other versions stay cached and filename must not include .dll. Per-entry
        /// exceptions are traced and the enumeration continues.
        /// </summary>
        public static string RemoveGACFiles(string filename)
        {
            SC_Trace.WriteIndent("Cleaning up GAC...");
            SC_Trace.Write("Remove file: {0}", filename);

            IAssemblyEnum aNum = AssemblyCache.CreateGACEnum();
            IAssemblyName aName;
            AssemblyName assembly;

            string sEvent = string.Empty;

            try
            {
                while (AssemblyCache.GetNextAssembly(aNum, out aName) == 0)
                {
                    try
                    {
                        assembly = GetAssemblyName(aName);

                        byte[] btArray = assembly.GetPublicKeyToken();
                        string sReferenceKey = "";
                        for (int iCount = 0; iCount < btArray.Length; iCount++)
                        {
                            sReferenceKey += sByteToHex(btArray[iCount]);
                        }

                        if (assembly.Name.Equals(filename, StringComparison.OrdinalIgnoreCase))
                        {
                            string[] sFiles = new string[4];
                            string sWinDir = Environment.GetEnvironmentVariable("windir");
                            sFiles[0] = sWinDir + @"\assembly\GAC_MSIL\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[1] = sWinDir + @"\assembly\GAC_32\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[2] = sWinDir + @"\assembly\GAC_64\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[3] = sWinDir + @"\assembly\GAC\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            for (int iCount = 0; iCount < sFiles.Length; iCount++)
                            {
                                if (File.Exists(sFiles[iCount]))
                                {
                                    System.EnterpriseServices.Internal.Publish p = new System.EnterpriseServices.Internal.Publish();
                                    p.GacRemove(sFiles[iCount]);
                                    sEvent += assembly.Name + " - REMOVED FROM GAC\r\n";
                                    SC_Trace.Write("Removed from GAC: " + assembly.Name);
                                }
                            }

                            SC_Trace.Write("Assembly found, stop searching");

                            // Stop gac enumeration.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Could not remove assembly: {0}", ex.ToString());
                    }
                }
            }
            catch { }
            SC_Trace.WriteUnindent(" Finished cleaning up GAC.");
            return sEvent;
        }

        /// <summary>
        /// Same loop as the parameterless RemoveGACFiles, but selecting only names with the forms
        /// prefix in the condition, a subset of what that method skips; failures are traced instead
        /// of swallowed silently.
        /// </summary>
        public static string RemoveSmartFormsGACFiles()
        {
            SC_Trace.WriteIndent("Cleaning up GAC...");
            IAssemblyEnum aAssemblyEnum = AssemblyCache.CreateGACEnum();
            string sEvent = string.Empty;
            try
            {
                IAssemblyName pName;
                while (AssemblyCache.GetNextAssembly(aAssemblyEnum, out pName) == 0)
                {
                    try
                    {
                        AssemblyName assembly = GetAssemblyName(pName);

                        byte[] btArray = assembly.GetPublicKeyToken();
                        string sReferenceKey = "";
                        for (int iCount = 0; iCount < btArray.Length; iCount++)
                        {
                            sReferenceKey += sByteToHex(btArray[iCount]);
                        }

                        if (assembly.Name.ToLower().StartsWith("sourcecode.forms"))
                        {
                            string[] sFiles = new string[4];
                            string sWinDir = Environment.GetEnvironmentVariable("windir");
                            sFiles[0] = sWinDir + @"\assembly\GAC_MSIL\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[1] = sWinDir + @"\assembly\GAC_32\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[2] = sWinDir + @"\assembly\GAC_64\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            sFiles[3] = sWinDir + @"\assembly\GAC\" + assembly.Name + @"\" + assembly.Version + "__" + sReferenceKey + @"\" + assembly.Name + ".dll";
                            for (int iCount = 0; iCount < sFiles.Length; iCount++)
                            {
                                if (File.Exists(sFiles[iCount]))
                                {
                                    System.EnterpriseServices.Internal.Publish p = new System.EnterpriseServices.Internal.Publish();
                                    p.GacRemove(sFiles[iCount]);
                                    sEvent += assembly.Name + " - REMOVED FROM GAC\r\n";
                                    SC_Trace.Write("Removed from GAC: " + assembly.Name);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SC_Trace.Write("Could not remvoe file: {0}", ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not remvoe file: {0}", ex.ToString());
            }
            SC_Trace.WriteUnindent(" Finished cleaning up GAC.");
            return sEvent;
        }

        /// <summary>
        /// Produces exactly two upper-case hex digits by taking the low digit with modulo 16 and
        /// dividing the rest down. For 31: low digit 15 gives F, 31-15=16, 16/16=1, then 1 is
        /// prepended for 1F. Under 16 the first branch never runs, so a 0 is prepended (5 gives
        /// 05); 0 skips the loop and becomes 00.
        /// </summary>
        private static string sByteToHex(byte b)
        {
            string sReturn = "";
            string[] sHexArray = new string[]{"0","1","2","3","4","5","6","7","8","9","A","B","C","D","E","F"};
            int iIntValue = Convert.ToInt32(b);

            bool isLessand16 = false;
            while (iIntValue > 0)
            {
                if (iIntValue >= 16)
                {
                    int i = iIntValue % 16;
                    isLessand16 = true;
                    sReturn = sHexArray[i].ToString() + sReturn;
                    iIntValue = iIntValue - i;
                    if (iIntValue >= 16)
                    {
                        iIntValue /= 16;
                    }
                }
                else
                {
                    if (!isLessand16)
                    {
                        sReturn = "0" + sHexArray[iIntValue].ToString();
                    }
                    else
                    {
                        sReturn = sHexArray[iIntValue].ToString() + sReturn;
                    }
                    iIntValue = 0;
                }
            }
            if (sReturn.Length == 0)
            {
                sReturn = "00";
            }
            return sReturn;
        }

        /// <summary>
        /// Each property is read in its own try so one failed lookup leaves only that property
        /// unset; a failed name lookup substitutes AssemblyNotFound, which the prefix filters
        /// reject.
        /// </summary>
        static AssemblyName GetAssemblyName(IAssemblyName nameRef)
        {
            AssemblyName assemblyName = new AssemblyName();
            try
            {
                assemblyName.Name = AssemblyCache.GetName(nameRef);
            }
            catch
            {
                assemblyName.Name = "AssemblyNotFound";
            }
            try
            {
                assemblyName.Version = AssemblyCache.GetVersion(nameRef);
            }
            catch { }
            try
            {
                assemblyName.CultureInfo = AssemblyCache.GetCulture(nameRef);
            }
            catch { }
            try
            {
                assemblyName.SetPublicKeyToken(AssemblyCache.GetPublicKeyToken(nameRef));
            }
            catch { }
            return assemblyName;
        }

        /// <summary>
        /// Get the Name property of the IAssemblyName
        /// </summary>
        /// <param name="name">IAssemblyName</param>
        /// <returns>Name string</returns>
        public static string GetName(IAssemblyName name)
        {
            // Fixed 255-character buffer; the length is passed by reference because the Fusion
            // call reports back the length it used or needs.
            uint pcchBuf = 255;
            System.Text.StringBuilder buffer = new System.Text.StringBuilder((int)pcchBuf);
            name.GetName(ref pcchBuf, buffer);
            return buffer.ToString();
        }

        /// <summary>
        /// Get the PublicKey of the IAssemblyName
        /// </summary>
        /// <param name="name">IAssemblyName</param>
        /// <returns>PublicKey byte array</returns>
        public static Byte[] GetPublicKey(IAssemblyName name)
        {
            // GetProperty updates pcbBuf to the number of bytes it wrote, so only that many bytes
            // are copied before the unmanaged buffer is freed.
            uint pcbBuf = 512;
            System.IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)pcbBuf);
            name.GetProperty(ASM_NAME.ASM_NAME_PUBLIC_KEY, ptr, ref pcbBuf);

            // copy unmanaged buffer into managed array
            byte[] buf = new byte[pcbBuf];
            for (int i = 0; i < (long)pcbBuf; i++)
                buf[i] =
                    System.Runtime.InteropServices.Marshal.ReadByte(ptr, i);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);
            return buf;
        }
    }
}
