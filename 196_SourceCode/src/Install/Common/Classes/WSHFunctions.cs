/*
 * Creates and edits Windows shortcut files. CreateShortcut first tries the Windows Script Host
 * shortcut object. If that throws, it falls back to a Shortcut wrapper around the shell's
 * IShellLinkW COM object, which is saved through IPersistFile. The other helpers open an existing
 * link through WSH and change its target, arguments or icon. They keep the link only when its
 * target file exists and delete it otherwise. NativeClasses declares the interop types the wrapper
 * calls, and the wrapper turns each failing HRESULT from the link into an exception.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using IWshRuntimeLibrary;
using File = System.IO.File;
#pragma warning disable 618
namespace SourceCode.Install.Common.Classes
{
	public partial class WSHFunctions
	{
        /// <summary>
        /// Passes an empty argument string and discards the failure detail, returning only the
        /// success flag.
        /// </summary>
        public static bool CreateShortcut(string sName, string sAppPath, string sIcon)
        {
            Exception exc;
            return CreateShortcut(sName, sAppPath, string.Empty, sIcon, out exc);
        }

        public static bool CreateShortcut(string sName, string sAppPath, string sArgs, string sIcon)
        {
            Exception exc;
            return CreateShortcut(sName, sAppPath, sArgs, sIcon, out exc);
        }

        /// <summary>
        /// Returns true as soon as either method saves the link, and false only when both throw.
        /// exc holds the last exception seen. exc can be non-null even on a true result, when the
        /// WSH attempt failed and the COM fallback succeeded.
        /// </summary>
        public static bool CreateShortcut(string sName, string sAppPath, string sArgs, string sIcon, out Exception exc)
        {
            exc = null;
            SC_Trace.Write("Create shortcut");
            SC_Trace.Write("Name: {0}", sName);
            SC_Trace.Write("AppPath: {0}", sAppPath);
            SC_Trace.Write("Args: {0}", sArgs);
            SC_Trace.Write("Icon: {0}", sIcon);
			// Any existing file at the link path is removed so the new link replaces it. The
			// parent folder is then created if it is absent.
			if(File.Exists(sName))
				File.Delete(sName);
			Directory.CreateDirectory(Path.GetDirectoryName(sName));

			// WSH method
			try
			{
				// WshShell.CreateShortcut returns an in-memory link object for the path; nothing
				// is written to disk until Save.
				IWshShortcut link = (IWshShortcut)new WshShell().CreateShortcut(sName);
				link.IconLocation = sIcon;
				link.TargetPath = sAppPath;
                link.Arguments = sArgs;
				link.Save(); 
                return true;
            }
            catch (Exception e)
            {
                // fall through to COM method
                SC_Trace.Write("Exception creating shortcut: {0}", e);
                exc = e;
            }

			// COM method
			try
			{
                // Unlike the WSH path, this fallback sets the working directory to the target's
                // folder, uses the link path as description and sets no icon. For example,
                // C:\Tools\app.exe gives working directory C:\Tools. GetFullPath resolves a
                // relative target against the process's current directory.
                Shortcut myShortCut = new Shortcut()
                    {
                        Path = sAppPath,
                        WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(sAppPath)),
                        Arguments = sArgs,
                        Description = sName
                    };

                myShortCut.Save(sName);
			    return true;
			}
			catch(Exception e)
			{
                SC_Trace.Write("Exception creating shortcut: {0}", e);
                exc = e;
				return false;
			}
		}

        /// <summary>
        /// Reapplies the icon to an existing link and saves it only when the link's target file
        /// exists; otherwise the link file is deleted. Any exception yields false.
        /// </summary>
        public static bool SetupExistingShortcut(string sName, string sIcon)
        {
            try
            {
                IWshShortcut link = (IWshShortcut)new WshShell().CreateShortcut(sName);
                link.IconLocation = sIcon; 
                if (File.Exists(link.TargetPath))
                {
                    link.Save();
                    return true;
                }
                else
                {
                    File.Delete(sName);
                    return false;
                }
			}
			catch 
			{
				return false;				
			}
		}

        /// <summary>
        /// Shared keep-or-delete rule: saves the link if its TargetPath exists, otherwise deletes
        /// the file at filename and returns false.
        /// </summary>
        public static bool SaveShortCut(string filename, IWshShortcut link)
        {
            if (File.Exists(link.TargetPath))
            {
                link.Save();
                return true;
            }
            
            File.Delete(filename);
            return false;
            

        }

        /// <summary>
        /// Retargets a link. If the new path does not exist, SaveShortCut deletes the link file
        /// instead of saving it.
        /// </summary>
        public static bool ChangeShortcutPath(string sName, string newPath, string arguments)
        {
            try
            {
                IWshShortcut link = (IWshShortcut)new WshShell().CreateShortcut(sName);
                link.TargetPath = newPath;
                link.Arguments = arguments;
                return SaveShortCut(sName, link);
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// When the icon file is missing, the method returns false without opening or touching the
        /// link.
        /// </summary>
        public static bool ChangeShortcutIcon(string sName, string iconFile)
        {
            SC_Trace.Write("Change icon for: {0} to {1}", sName, iconFile);
            try
            {
                if (File.Exists(iconFile))
                {
                    IWshShortcut link = (IWshShortcut)new WshShell().CreateShortcut(sName);
                    link.IconLocation = iconFile;
                    return SaveShortCut(sName, link);
                }
                else
                {
                    SC_Trace.Write("Cannot change icon for file {0}, to {1}, file does not exist.", sName, iconFile);
                }
            }
            catch
            {
                return false;
            }
            return false;
        }

       
		#region NativeClasses
		internal static partial class NativeClasses
		{
			#region shlink.h

			/// <summary>
			/// Flags for IShellLinkW.GetPath; the Path getter passes SLGP_UNCPRIORITY.
			/// </summary>
			internal const UInt32 SLGP_SHORTPATH = 0x1;
			internal const UInt32 SLGP_UNCPRIORITY = 0x2;
			internal const UInt32 SLGP_RAWPATH = 0x4;

			/// <summary>
			/// Flags for IShellLinkW.Resolve. The parameterless Shortcut.Resolve passes 1, which
			/// equals SLR_NO_UI here.
			/// </summary>
			[Flags]
			internal enum SLR_MODE : uint
			{
				SLR_INVOKE_MSI = 0x80,
				SLR_NOLINKINFO = 0x40,
				SLR_NO_UI = 0x1,
				SLR_NOUPDATE = 0x8,
				SLR_NOSEARCH = 0x10,
				SLR_NOTRACK = 0x20,
				SLR_UPDATE = 0x4,
				SLR_NO_UI_WITH_MSG_PUMP = 0x101
			}

			/// <summary>
			/// Storage mode flags of the kind IPersistFile.Load takes. Several members share the
			/// value 0, and Shortcut.Load passes 0, which equals STGM_READ.
			/// </summary>
			[Flags]
			internal enum STGM_ACCESS : uint
			{
				STGM_READ = 0x00000000,
				STGM_WRITE = 0x00000001,
				STGM_READWRITE = 0x00000002,

				STGM_SHARE_DENY_NONE = 0x00000040,
				STGM_SHARE_DENY_READ = 0x00000030,
				STGM_SHARE_DENY_WRITE = 0x00000020,
				STGM_SHARE_EXCLUSIVE = 0x00000010,

				STGM_PRIORITY = 0x00040000,

				STGM_CREATE = 0x00001000,
				STGM_CONVERT = 0x00020000,
				STGM_FAILIFTHERE = 0x00000000,
				STGM_DIRECT = 0x00000000,
				STGM_TRANSACTED = 0x00010000,
				STGM_NOSCRATCH = 0x00100000,
				STGM_NOSNAPSHOT = 0x00200000,

				STGM_SIMPLE = 0x08000000,
				STGM_DIRECT_SWMR = 0x00400000,
				STGM_DELETEONRELEASE = 0x04000000
			}

			/// <summary>
			/// Two 32-bit halves of a Windows FILETIME, kept in native order for marshaling.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 4)]
			internal struct _FILETIME
			{
				public UInt32 dwLowDateTime;
				public UInt32 dwHighDateTime;
			}

			/// <summary>
			/// Mirrors the native find-data structure that GetPath fills. The field order and the
			/// fixed string sizes must stay as declared for the marshaled layout to match.
			/// </summary>
			[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
			internal struct _WIN32_FIND_DATAW
			{
				public UInt32 dwFileAttributes;
				public _FILETIME ftCreationTime;
				public _FILETIME ftLastAccessTime;
				public _FILETIME ftLastWriteTime;
				public UInt32 nFileSizeHigh;
				public UInt32 nFileSizeLow;
				public UInt32 dwReserved0;
				public UInt32 dwReserved1;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
				public String cFileName;
				[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
				public String cAlternateFileName;
			}

			/// <summary>
			/// PreserveSig keeps the raw HRESULT return values so callers can pass them to
			/// Marshal.ThrowExceptionForHR. For a ComImport interface the declaration order defines
			/// the vtable slots, so members must not be reordered or removed.
			/// </summary>
			[ComImport]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			[Guid("0000010B-0000-0000-C000-000000000046")]
			internal interface IPersistFile
			{
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 GetClassID(out Guid pClassID);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 IsDirty();
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 Load([MarshalAs(UnmanagedType.LPWStr)] String pszFileName,
					UInt32 dwMode);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 Save([MarshalAs(UnmanagedType.LPWStr)] String pszFileName,
					[MarshalAs(UnmanagedType.Bool)] Boolean fRemember);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] String pszFileName);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 GetCurFile([Out][MarshalAs(UnmanagedType.LPWStr)]
					StringBuilder pszIconPath);
			}

			/// <summary>
			/// The same vtable-order rule as IPersistFile applies: each member maps to a native
			/// slot by position, including members the wrapper never calls.
			/// </summary>
			[ComImport]
			[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
			[Guid("000214F9-0000-0000-C000-000000000046")]
			internal interface IShellLinkW
			{
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 GetPath([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile,
					Int32 cchMaxPath, ref _WIN32_FIND_DATAW pfd, UInt32 fFlags);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 GetIDList(out IntPtr ppidl);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetIDList(IntPtr pidl);
				[MethodImpl(MethodImplOptions.PreserveSig)]
                Int32 GetDescription([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile,
					Int32 cchMaxName);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetDescription([MarshalAs(UnmanagedType.LPWStr)] String pszName);
				[MethodImpl(MethodImplOptions.PreserveSig)]
                Int32 GetWorkingDirectory([Out][MarshalAs(UnmanagedType.LPWStr)]
					StringBuilder pszDir, Int32 cchMaxPath);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] String pszDir);
				[MethodImpl(MethodImplOptions.PreserveSig)]
                Int32 GetArguments([Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs,
					Int32 cchMaxPath);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetArguments([MarshalAs(UnmanagedType.LPWStr)] String pszArgs);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 GetHotkey(out UInt16 pwHotkey);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetHotkey(UInt16 pwHotkey);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 GetShowCmd(out UInt32 piShowCmd);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetShowCmd(UInt32 piShowCmd);
				[MethodImpl(MethodImplOptions.PreserveSig)]
                Int32 GetIconLocation([Out][MarshalAs(UnmanagedType.LPWStr)]
					StringBuilder pszIconPath, Int32 cchIconPath, out Int32 piIcon);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] String pszIconPath,
					Int32 iIcon);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] String pszPathRel,
					UInt32 dwReserved);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 Resolve(IntPtr hWnd, UInt32 fFlags);
				[MethodImpl(MethodImplOptions.PreserveSig)]
				Int32 SetPath([MarshalAs(UnmanagedType.LPWStr)] String pszFile);
			}
			#endregion

			/// <summary>
			/// Create a .NET instance of <see cref="IShellLinkW"/>.
			/// </summary>
			internal static IShellLinkW CreateShellLink()
			{
				// Casting the runtime-callable wrapper to the interface performs a COM
				// QueryInterface for IShellLinkW.
				return (IShellLinkW)new CShellLink();
			}
		}
		#endregion

		/// <summary>
		/// Represents a Shell link (shortcut).
		/// </summary>
		public class Shortcut
		{
            /// <summary>
            /// Maximum description string length.
            /// </summary>
            private const Int32 MAX_DESCRIPTION_LENGTH = 512;
            /// <summary>
            /// Maximum path string length.
            /// </summary>
            private const Int32 MAX_PATH = 512;

			/// <summary>
			/// Actual Shortcut implementation.
			/// </summary>
			NativeClasses.IShellLinkW _link;

			/// <summary>
			/// Default constructor.
			/// </summary>
			public Shortcut()
			{
				_link = NativeClasses.CreateShellLink();
			}

			/// <summary>
			/// Opens a shortcut file on disk.
			/// </summary>
			public Shortcut(String path) : this()
			{
				// The argument goes to SetPath, so it becomes the link's target. No file is read
				// here; Load is the call that reads a link from disk.
				Marshal.ThrowExceptionForHR(_link.SetPath(path));
			}

			/// <summary>
			/// Gets or sets the file that the shortcut points to.
			/// </summary>
			public String Path
			{
				get
				{
					NativeClasses._WIN32_FIND_DATAW wfd = new NativeClasses._WIN32_FIND_DATAW();
					// Capacity and maximum capacity are both MAX_PATH, 512 here, and that maximum
					// is what the native call is told it may fill.
					StringBuilder sb = new StringBuilder(MAX_PATH, MAX_PATH);
					Marshal.ThrowExceptionForHR(_link.GetPath(sb, sb.MaxCapacity, ref wfd, NativeClasses.SLGP_UNCPRIORITY));

					return sb.ToString();
				}
				set
				{
					Marshal.ThrowExceptionForHR(_link.SetPath(value));
				}
			}

            /// <summary>
            /// Gets or sets the link description.
            /// </summary>
            public String Description
            {
                get
                {
                    StringBuilder sb = new StringBuilder(MAX_DESCRIPTION_LENGTH, MAX_DESCRIPTION_LENGTH);
                    Marshal.ThrowExceptionForHR(_link.GetDescription(sb, sb.MaxCapacity));

                    return sb.ToString();
                }
                set
                {
                    Marshal.ThrowExceptionForHR(_link.SetDescription(value));
                }
            }

			/// <summary>
			/// Gets or sets the path relative to the current directory 
			/// of the shortcut file.
			/// </summary>
			public String RelativePath
			{
				// Write-only property; 0 is passed for the reserved argument.
				set
				{
					Marshal.ThrowExceptionForHR(_link.SetRelativePath(value, 0));
				}
			}

			/// <summary>
			/// Gets or sets the initial working directory used when activating the shortcut.
			/// </summary>
			public String WorkingDirectory
			{
				get
				{
					StringBuilder sb = new StringBuilder(MAX_PATH, MAX_PATH);
					Marshal.ThrowExceptionForHR(_link.GetWorkingDirectory(sb, sb.MaxCapacity));

					return sb.ToString();
				}
				set
				{
					Marshal.ThrowExceptionForHR(_link.SetWorkingDirectory(value));
				}
			}

			/// <summary>
			/// Gets or sets the command-line arguments used when activating the shortcut.
			/// </summary>
			public String Arguments
			{
				get
				{
					StringBuilder sb = new StringBuilder(MAX_PATH, MAX_PATH);
					Marshal.ThrowExceptionForHR(_link.GetArguments(sb, sb.MaxCapacity));

					return sb.ToString();
				}
				set
				{
					Marshal.ThrowExceptionForHR(_link.SetArguments(value));
				}
			}

			/// <summary>
			/// Gets or sets the hot key.
			/// </summary>
			public UInt16 HotKey
			{
				get
				{
					UInt16 hotkey = 0;
					Marshal.ThrowExceptionForHR(_link.GetHotkey(out hotkey));
					return hotkey;
				}
				set
				{
					Marshal.ThrowExceptionForHR(_link.SetHotkey(value));
				}
			}

			/// <summary>
			/// Resolves a Shortcut.
			/// </summary>
			public void Resolve(IntPtr hwnd, uint flags)
			{
				// Every Resolve overload funnels into this one; flags take SLR_MODE values.
				Marshal.ThrowExceptionForHR(_link.Resolve(hwnd, flags));
			}

			/// <summary>
			/// Resolves a Shortcut.
			/// </summary>
			public void Resolve(IWin32Window window)
			{
				// Flags of 0 leave SLR_NO_UI unset, so resolving may show UI owned by the given
				// window.
				Resolve(window.Handle, 0);
			}

			/// <summary>
			/// Resolves a Shortcut.
			/// </summary>
			public void Resolve()
			{
				// SLR_NO_UI = 1
				Resolve(IntPtr.Zero, 1);
			}

			private NativeClasses.IPersistFile AsPersist
			{
				// The same COM object also implements IPersistFile, and the cast queries for that
				// interface on each access.
				get { return (NativeClasses.IPersistFile)_link; }
			}

			/// <summary>
			/// Saves a Shortcut to disk.
			/// </summary>
			/// <param name="fileName">The path to save the Shortcut to.</param>
			public void Save(String fileName)
			{
				// Passing true for fRemember makes the saved file the object's current file.
				Marshal.ThrowExceptionForHR(AsPersist.Save(fileName, true));
			}

			/// <summary>
			/// Loads a Shortcut from disk.
			/// </summary>
			/// <param name="fileName">The path to load the Shortcut from.</param>
			public void Load(String fileName)
			{
				// A mode of 0 equals STGM_READ in the enum above.
				Marshal.ThrowExceptionForHR(AsPersist.Load(fileName, 0));
			}
		}
	}


}
#pragma warning restore 618
