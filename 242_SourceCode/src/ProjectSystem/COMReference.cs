namespace SourceCode.ProjectSystem
{
	using System;
	using System.Runtime.InteropServices;
	using System.IO;
	using Microsoft.Win32;
	using System.Runtime.InteropServices.ComTypes;
	using System.Reflection;
	using System.Reflection.Emit;
	using SourceCode.Framework;
	using Microsoft.Build.Evaluation;

	/// <summary>
	/// This class represents a COM Reference.
	/// </summary>
	public class COMReference :
		Reference
	{
		/// <summary>
		/// Retrieves the path of a registered type library.
		/// </summary>
		/// <param name="guid"></param>
		/// <param name="majorVer"></param>
		/// <param name="minorVer"></param>
		/// <param name="lcid"></param>
		/// <param name="path"></param>
		[DllImport("oleaut32.dll", PreserveSig = false)]
		private static extern void QueryPathOfRegTypeLib(
			ref Guid guid,
			ushort majorVer,
			ushort minorVer,
			uint lcid,
			[MarshalAs(UnmanagedType.BStr)]out string path);


		[DllImport("oleaut32.dll", PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		internal static extern Object LoadRegTypeLib(
			[In] ref Guid clsid,
			[In] short majorVersion,
			[In] short minorVersion,
			[In] int lcid);

		private enum RegKind 
		{
			RegKind_Default = 0,
			RegKind_Register = 1,
			RegKind_None = 2,
		};

		[DllImport("oleaut32.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
		private static extern void LoadTypeLibEx(string strTypeLibName, RegKind regKind,
			[MarshalAs(UnmanagedType.Interface)] out object typeLib);

		/// <summary>
		/// WindowsFormsHost uses a particular guid to store the name
		/// of the managed interop file as cust data so that it can
		/// generate a typelib when the control is hosted in an Office application
		/// </summary>
		internal static Guid GUID_TYPELIB_NAMESPACE = new Guid("{0F21F359-AB84-41E8-9A78-36D110E6D2F9}");

		/// <summary>
		/// Returns the path unchanged when it is null, empty or names an existing file. Otherwise
		/// it returns the path with an all-digit final segment removed, or an empty string when no
		/// such existing file is left. For example "C:\x\a.tlb\3" becomes "C:\x\a.tlb" if that file
		/// exists.
		/// </summary>
		internal static string StripTypeLibNumberFromPath(string typeLibPath)
		{
			// Sometimes the RegisterTypeLibForUser for the WindowsFormsHost will add
			// a the typelib number to the path at the end of the file path.  It adds it
			// on using \n at the end of the filename.  We need to strip this off, otherwise
			// the Marshal method will fail. Also does the same thing on Win9x if necessary.
			if (typeLibPath != null && typeLibPath.Length > 0 && !File.Exists(typeLibPath))
			{
				// Only a backslash counts as a separator, so a path that is missing and has no
				// backslash is cleared to an empty string.
				int ibPos = typeLibPath.LastIndexOf('\\');
				if (ibPos == -1)
				{
					typeLibPath = "";
				}
				else
				{
					// Check the rest of the string, if it's all numeric
					// then, chop off the numeric part at the end.
					bool isAllNumeric = true;
					// An empty final segment, as in a trailing backslash, also counts as all
					// digits, so the trailing backslash is cut off.
					for (int i = ibPos + 1; i < typeLibPath.Length; i++)
					{
						if (!Char.IsDigit(typeLibPath[i]))
						{
							isAllNumeric = false;
							break;
						}
					}

					if (isAllNumeric)
					{
						// Strip off the typelib number.
						typeLibPath = typeLibPath.Substring(0, ibPos);
						// Dropping the number only helps if the remaining path names a real file.
						// Otherwise the caller gets an empty string rather than a path known to be
						// missing.
						if (!File.Exists(typeLibPath)) 
						{ 
							typeLibPath = "";
						}
					}
					else 
					{
						// ?, probably corrupted file
						typeLibPath = "";
					}
				}
			}
			return typeLibPath;
		}

		/// <summary>
		/// Every path through this method returns true. The typeLibId argument is not read, so the
		/// result depends only on typeLib.
		/// </summary>
		internal static bool GetTypeLibNameForITypeLib(ITypeLib typeLib, string typeLibId,
			out string typeLibName)
		{
			typeLibName = "";
			// Custom data is only available through ITypeLib2. A plain ITypeLib falls straight
			// back to the library name.
			if (typeLib is ITypeLib2)
			{
				ITypeLib2 typeLib2 = (ITypeLib2)typeLib;
				try
				{
					object o = null;
					typeLib2.GetCustData(ref GUID_TYPELIB_NAMESPACE, out o);
					// Only a string value is accepted from the custom data. Any other value type
					// falls back to the name reported by Marshal.GetTypeLibName.
					if (o != null && String.Compare(o.GetType().ToString(), "system.string", StringComparison.OrdinalIgnoreCase) == 0)
					{
						typeLibName = (string)o;
						// get rid of the trailing ".dll" - this will fail internally if we don't do this
						if (typeLibName.Length >= (".dll").Length
							&& string.Compare(typeLibName.Substring(typeLibName.Length - 4), ".dll", StringComparison.OrdinalIgnoreCase) == 0)
						{
							// Removes exactly four characters, so "Foo.DLL" becomes "Foo". A name
							// that is exactly ".dll" becomes an empty string.
							typeLibName = typeLibName.Substring(0, typeLibName.Length - 4);
						}
					}
					else
					{
						typeLibName = Marshal.GetTypeLibName(typeLib);
						return true;
					}
				}
				catch (COMException)
				{
					// doing GetCustData on an unsupporting typelib barfs:
					// System.Runtime.InteropServices.COMException (0x80029C4A): TYPE_E_CANTLOADLIBRARY
					typeLibName = Marshal.GetTypeLibName(typeLib);
					return true;
				}
			}
			else
			{
				typeLibName = Marshal.GetTypeLibName(typeLib);
				return true;
			}
			return true;
		}


		#region Build Item Constants

		/// <summary>
		/// The name of the COM Reference Build Item
		/// </summary>
		internal const string MSBuildItemName = "COMReference";

		/// <summary>
		/// The name of the MSBuild Target that resolves all
		/// COMReferences
		/// </summary>
		internal const string ResolveMSBuildTarget = "ResolveComReferences";

		/// <summary>
		/// The name of the metadata stored as the path to
		/// the PIA
		/// </summary>
		internal const string MSBuildReferenceWrappers = "ComReferenceWrappers";

		/// <summary>
		/// The name of the Version Major Metadata
		/// </summary>
		internal const string MSBuildMetadataVersionMajor = "VersionMajor";

		/// <summary>
		/// The name of the Version Minor Metadata
		/// </summary>
		internal const string MSBuildMetadataVersionMinor = "VersionMinor";

		/// <summary>
		/// The name of the LCID Metadata
		/// </summary>
		internal const string MSBuildMetadataLcid = "Lcid";

		/// <summary>
		/// The name of the Class ID Metadata
		/// </summary>
		internal const string MSBuildMetadataGuid = "Guid";

		/// <summary>
		/// The name of the Isolated Metadata
		/// </summary>
		internal const string MSBuildMetadataIsolated = "Isolated";

		/// <summary>
		/// The name of the Wrapper Tool Metadata
		/// </summary>
		internal const string MSBuildMetadataWrapperTool = "WrapperTool";

		#endregion

		#region Private Data Members

		/// <summary>
		/// The description of the type
		/// </summary>
		private string _typeDescription;

		/// <summary>
		/// The Class Id of the COM Class
		/// </summary>
		private Guid _typeGuid;

		/// <summary>
		/// The friendly name of this reference
		/// </summary>
		private string _name;

		/// <summary>
		/// The calculated file path of the interop
		/// assembly
		/// </summary>
		private string _filePathToGeneratedDll;

		/// <summary>
		/// The file path of the type library
		/// file path
		/// </summary>
		private string _installedFilePath;

		/// <summary>
		/// The minor version number of this type library
		/// </summary>
		private int _minorVersionNumber;

		/// <summary>
		/// The major version number of this tylelib
		/// </summary>
		private int _majorVersionNumber;

		/// <summary>
		/// The Local Code Id
		/// </summary>
		private int _lcid;

		/// <summary>
		/// Flag determining if the tool should be run
		/// in the isolated appdomain
		/// </summary>
		private bool _isolated;

		/// <summary>
		/// Flag is used to determine what tool was used to generate
		/// the PIA
		/// </summary>
		/// <remarks>
		/// If TLBIMP then it is possible that regeneration is possible.
		/// if there is a primary tool used to generate the pia, then
		/// the interface generation status is unknown
		/// </remarks>
		private WrapperToolAttributeValue _wrapperTool;

		/// <summary>
		/// The assembly name of the wrapper after being resolved
		/// </summary>
		private AssemblyName _resolvedAssemblyName;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="COMReference"/> class.
		/// </summary>
		public COMReference()
		{
			// Goes through the ItemName setter, which throws for any name other than the COM item
			// name. That keeps every COMReference tied to the COMReference build item.
			this.ItemName = COMReference.MSBuildItemName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="COMReference"/> class.
		/// </summary>
		/// <param name="buildItem">The build item.</param>
		// Called by the Project to create a COMREference item based on an existing MSBuild item.
		public COMReference(ProjectItem buildItem)
			: base(buildItem)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="COMReference"/> class.
		/// </summary>
		/// <param name="typeGuid">The type GUID.</param>
		/// <param name="majorVersionNumber">The major version number.</param>
		/// <param name="minorVersionNumber">The minor version number.</param>
		/// <param name="lcid">The LCID.</param>
		public COMReference(Guid typeGuid, int majorVersionNumber, int minorVersionNumber, int lcid)
			: this(String.Empty, typeGuid, majorVersionNumber, minorVersionNumber, lcid)
		{
			// Resolving here means constructing with a registered GUID loads the type library and
			// may write an interop assembly to disk. An empty GUID skips all of that.
			this.ResolveFromRegistry();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="COMReference"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="typeGuid">The type GUID.</param>
		/// <param name="majorVersionNumber">The major version number.</param>
		/// <param name="minorVersionNumber">The minor version number.</param>
		/// <param name="lcid">The LCID.</param>
		public COMReference(string name, Guid typeGuid, int majorVersionNumber, int minorVersionNumber, int lcid)
			: this()
		{
			this._name = name;
			// ItemInclude starts as the supplied name. When resolution runs with TlbImp as the
			// wrapper tool, it is replaced by the type library's own name.
			this.ItemInclude = this._name;
			this._majorVersionNumber = majorVersionNumber;
			this._minorVersionNumber = minorVersionNumber;
			this._lcid = lcid;
			this._typeGuid = typeGuid;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="COMReference"/> class.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="typeGuid">The type GUID.</param>
		/// <param name="majorVersionNumber">The major version number.</param>
		/// <param name="minorVersionNumber">The minor version number.</param>
		/// <param name="lcid">The LCID.</param>
		/// <param name="isolated">if set to <c>true</c> [isolated].</param>
		/// <param name="wrapperTool">The wrapper tool.</param>
		public COMReference(string name, Guid typeGuid, int majorVersionNumber, int minorVersionNumber, int lcid,
			bool isolated, WrapperToolAttributeValue wrapperTool)
			: this(name, typeGuid, majorVersionNumber, minorVersionNumber, lcid)
		{
			this._isolated = isolated;
			this._wrapperTool = wrapperTool;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// The assembly name is read from the generated file once and cached. It is cleared on
		/// Dispose. When the reference is unresolved or the file is missing, the base full name is
		/// used.
		/// </summary>
		public override string FullName
		{
			get
			{
				if (this.Resolved)
				{
					if (this._resolvedAssemblyName == null && File.Exists(this._filePathToGeneratedDll))
					{
						this._resolvedAssemblyName = AssemblyName.GetAssemblyName(this._filePathToGeneratedDll);
					}
					if (this._resolvedAssemblyName != null)
					{
						return this._resolvedAssemblyName.FullName;
					}
				}
				return base.FullName;
			}
		}
		/// <summary>
		/// Gets the item name.
		/// </summary>
		/// <value>The item name.</value>
		protected internal override string ItemName
		{
			get
			{
				return base.ItemName;
			}
			set
			{
				// The comparison ignores case under the current culture, so "comreference" is
				// accepted and stored as given.
				if (String.Compare(value, COMReference.MSBuildItemName, StringComparison.CurrentCultureIgnoreCase) != 0)
				{
					throw new InvalidOperationException(Resources.ErrorInvalidBuildItemName);
				}
				base.ItemName = value;
			}
		}

		/// <summary>
		/// Called when [build item loaded].
		/// </summary>
		protected override void OnBuildItemLoaded()
		{
			base.OnBuildItemLoaded();

			// After the build item has been loaded we should
			// resolve some of the fields from the registry.
			this.ResolveFromRegistry();
		}

		/// <summary>
		/// Called when [populate from build item].
		/// </summary>
		protected override void OnPopulateFromBuildItem()
		{
			base.OnPopulateFromBuildItem();

			// Each metadata value is parsed only if present, so missing entries keep their earlier
			// values. A malformed number, GUID, boolean or enum name throws a format or argument
			// exception from the parser.
			if (this.BuildItem.HasMetadata(COMReference.MSBuildMetadataVersionMajor))
			{
				this._majorVersionNumber = Int32.Parse(this.BuildItem.GetMetadataValue(COMReference.MSBuildMetadataVersionMajor));
			}
			if (this.BuildItem.HasMetadata(COMReference.MSBuildMetadataVersionMinor))
			{
				this._minorVersionNumber = Int32.Parse(this.BuildItem.GetMetadataValue(COMReference.MSBuildMetadataVersionMinor));
			}
			if (this.BuildItem.HasMetadata(COMReference.MSBuildMetadataLcid))
			{
				this._lcid = Int32.Parse(this.BuildItem.GetMetadataValue(COMReference.MSBuildMetadataLcid));
			}
			if (this.BuildItem.HasMetadata(COMReference.MSBuildMetadataGuid))
			{
				this._typeGuid = new Guid(this.BuildItem.GetMetadataValue(COMReference.MSBuildMetadataGuid));
			}
			if (this.BuildItem.HasMetadata(COMReference.MSBuildMetadataIsolated))
			{
				this._isolated = Boolean.Parse(this.BuildItem.GetMetadataValue(COMReference.MSBuildMetadataIsolated));
			}
			// When the WrapperTool metadata is absent, the wrapper tool is reset to TlbImp rather
			// than keeping an earlier value. Enum parsing ignores case.
			this._wrapperTool = WrapperToolAttributeValue.TlbImp;
			if (this.BuildItem.HasMetadata(COMReference.MSBuildMetadataWrapperTool))
			{
				this._wrapperTool = (WrapperToolAttributeValue)Enum.Parse(typeof(WrapperToolAttributeValue),
					this.BuildItem.GetMetadataValue(COMReference.MSBuildMetadataWrapperTool), true);
			}

			this._name = this.ItemInclude;
		}

		/// <summary>
		/// Called when [update build item].
		/// </summary>
		protected override void OnUpdateBuildItem()
		{
			base.OnUpdateBuildItem();

			// We cannot specify private as a attribute to a COMReference
			// type library.  This is because it is not a simple assembly.
			if (this.BuildItem.HasMetadata("Private"))
			{
				this.BuildItem.RemoveMetadata("Private");
			}

			// The "B" format writes the GUID in braces, e.g.
			// "{0F21F359-AB84-41E8-9A78-36D110E6D2F9}". The Guid constructor in
			// OnPopulateFromBuildItem accepts that form back.
			this.BuildItem.SetMetadataValue(COMReference.MSBuildMetadataGuid, this.TypeGuid.ToString("B"));
			this.BuildItem.SetMetadataValue(COMReference.MSBuildMetadataVersionMajor, this.MajorVersionNumber.ToString());
			this.BuildItem.SetMetadataValue(COMReference.MSBuildMetadataVersionMinor, this.MinorVersionNumber.ToString());
			this.BuildItem.SetMetadataValue(COMReference.MSBuildMetadataLcid, this.LCID.ToString());
			// The enum member name is stored, which OnPopulateFromBuildItem parses back with case
			// ignored.
			this.BuildItem.SetMetadataValue(COMReference.MSBuildMetadataWrapperTool, Enum.GetName(typeof(WrapperToolAttributeValue), this._wrapperTool));
			this.BuildItem.SetMetadataValue(COMReference.MSBuildMetadataIsolated, this.Isolated.ToString());
		}

		/// <summary>
		/// Gets the tool used to generate the PIA.
		/// </summary>
		/// <value>The wrapper tool.</value>
		public WrapperToolAttributeValue WrapperTool
		{
			get { return this._wrapperTool; }
			internal set { this._wrapperTool = value; }
		}

		/// <summary>
		/// Gets the LCID.
		/// </summary>
		/// <value>The LCID.</value>
		public int LCID
		{
			get { return this._lcid; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="COMReference"/> is isolated.
		/// </summary>
		/// <value><c>true</c> if isolated; otherwise, <c>false</c>.</value>
		public bool Isolated
		{
			get { return this._isolated; }
		}

		/// <summary>
		/// Gets the major version number.
		/// </summary>
		/// <value>The major version number.</value>
		public int MajorVersionNumber
		{
			get { return this._majorVersionNumber; }
		}

		/// <summary>
		/// Gets the minor version number.
		/// </summary>
		/// <value>The minor version number.</value>
		public int MinorVersionNumber
		{
			get { return this._minorVersionNumber; }
		}

		/// <summary>
		/// Gets the installed path.
		/// </summary>
		/// <value>The installed path.</value>
		public string InstalledPath
		{
			get { return this._installedFilePath; }
		}

		/// <summary>
		/// Gets the path.
		/// </summary>
		/// <value>The path.</value>
		public override string Path
		{
			get { return this._filePathToGeneratedDll; }
			protected internal set { this._filePathToGeneratedDll = value; }
		}

		/// <summary>
		/// Gets the type GUID.
		/// </summary>
		/// <value>The type GUID.</value>
		public Guid TypeGuid
		{
			get { return this._typeGuid; }
		}

		public override T Clone<T>()
		{
			COMReference retval = base.Clone<COMReference>();

			retval._name = this._name;
			// The clone's name is copied first so that an empty ItemInclude can take that name.
			if (String.IsNullOrEmpty(this.ItemInclude))
			{
				retval.ItemInclude = retval._name;
			}
			retval._installedFilePath = this._installedFilePath;
			retval._lcid = this._lcid;
			retval._typeDescription = this._typeDescription;
			retval._majorVersionNumber = this._majorVersionNumber;
			retval._minorVersionNumber = this._minorVersionNumber;
			retval._filePathToGeneratedDll = this._filePathToGeneratedDll;
			retval._typeGuid = this._typeGuid;
			retval._isolated = this._isolated;
			retval._wrapperTool = this._wrapperTool;

			return retval as T;
		}

		protected override void Dispose(bool disposing)
		{
			// Dropping the cached assembly name makes FullName read it again from disk if it is
			// asked for after disposal.
			this._resolvedAssemblyName = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is global assembly cache.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is global assembly cache; otherwise, <c>false</c>.
		/// </value>
		public override bool GlobalAssemblyCache
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is strong name.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is strong name; otherwise, <c>false</c>.
		/// </value>
		public override bool StrongName
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the short name of the assembly. This is
		/// the name of the referenced component.
		/// </summary>
		/// <value>The name.</value>
		public override string Name
		{
			get { return this._name; }
		}

		/// <summary>
		/// Gets the description.
		/// </summary>
		/// <value>The description.</value>
		public string Description
		{
			get { return this._typeDescription; }
		}

		/// <summary>
		/// Resolves the name from registry.
		/// </summary>
		private void ResolveFromRegistry()
		{
			// If there is no type guid, then there
			// is no point in trying to resolve from a registry
			// guid.
			if (Guid.Empty.Equals(this._typeGuid))
			{
				return;
			}

			TypeLibConverter typeLibConverter = new TypeLibConverter();
			string typeLibrary;
			string notifySink;

			//defaults to TLBIMP
			if (typeLibConverter.GetPrimaryInteropAssembly(this.TypeGuid, this.MajorVersionNumber, this.MinorVersionNumber,
				this.LCID, out typeLibrary, out notifySink))
			{
				// We have found the primary interop assembly
				this.WrapperTool = WrapperToolAttributeValue.Primary;
				if (!String.IsNullOrEmpty(typeLibrary))
				{
					// The PIA is located through the assembly name returned by the converter. If
					// that name is empty, the earlier generated path is kept.
					this._filePathToGeneratedDll = Fusion.GetAssemblyPathFromAssemblyName(new AssemblyName(typeLibrary));
				}
			}
			else
			{
				this.WrapperTool = WrapperToolAttributeValue.TlbImp;
				this.CopyLocal = true;
			}
			// We need to determine the friendly name off the type library.  We also
			// need to determine the description option.
			QueryPathOfRegTypeLib(ref this._typeGuid, (ushort)this.MajorVersionNumber,
				(ushort)this.MinorVersionNumber, (uint)this.LCID, out this._installedFilePath);

			// LoadRegTypeLib sits outside the try block, so if it throws there is nothing to
			// release. Once it succeeds, the finally block always releases the COM object.
			object typeLib = LoadRegTypeLib(ref this._typeGuid, (short)MajorVersionNumber, (short)MinorVersionNumber, this.LCID);
			try
			{
				// NOTE: We ignore the return value of GetTypeLibName

				string ignore;
				GetTypeLibNameForITypeLib((ITypeLib)typeLib, this._installedFilePath, out ignore);

				ITypeLib typeLibrayInterface = typeLib as ITypeLib;

				// The native path may end in a null character, which is removed so the value can
				// be used as a normal file path.
				if (this._installedFilePath != null && this._installedFilePath.EndsWith("\0", StringComparison.OrdinalIgnoreCase))
				{
					this._installedFilePath = this._installedFilePath.Substring(0, this._installedFilePath.Length - 1);
				}

				StripTypeLibNumberFromPath(this._installedFilePath);
				int id;
				string helpFile;

				// Index -1 asks for the library's own documentation. This overwrites _name and
				// _typeDescription with the registered name and doc string.
				typeLibrayInterface.GetDocumentation(-1, out this._name, out this._typeDescription, out id, out helpFile);

				if (this.WrapperTool == WrapperToolAttributeValue.TlbImp)
				{
					// Default to TLBIMP
					string interopAssemblyName = String.Format("Interop.{0}.dll", this._name);
					this.ItemInclude = this._name;
					// This folder is relative to the project folder. Without a project it is
					// relative to the process's current directory, and GetFullPath below makes it
					// absolute.
					string interopAssemblyFolder = "obj\\debug";
					if (this.Project != null)
					{
						interopAssemblyFolder = System.IO.Path.Combine(this.Project.FolderPath, interopAssemblyFolder);
					}
					this._filePathToGeneratedDll = System.IO.Path.Combine(interopAssemblyFolder, interopAssemblyName);
					if (!Directory.Exists(_filePathToGeneratedDll))
					{
						Directory.CreateDirectory(interopAssemblyFolder);
					}
					ConversionEventHandler eventHandler = new ConversionEventHandler();
					if (!System.IO.Path.IsPathRooted(this._filePathToGeneratedDll))
					{
						this._filePathToGeneratedDll = System.IO.Path.GetFullPath(this._filePathToGeneratedDll);
					}
					// The library name is used as the assembly namespace. The event handler
					// ignores every importer event and resolves no nested references.
					AssemblyBuilder assemblyBuilder = typeLibConverter.ConvertTypeLibToAssembly(typeLib, this._filePathToGeneratedDll, TypeLibImporterFlags.None, eventHandler, null, null, this._name, null);
					// Save is given only the file name. The full path passed to
					// ConvertTypeLibToAssembly decides where the file is written.
					assemblyBuilder.Save(interopAssemblyName);

					eventHandler = null;
				}
			}
			finally
			{
				Marshal.ReleaseComObject(typeLib);
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is resolved.
		/// </summary>
		/// <value><c>true</c> if resolved; otherwise, <c>false</c>.</value>
		public override bool Resolved
		{
			// A path that has been set is not enough. The file must exist on disk at the moment of
			// asking, so deleting the interop assembly makes the reference unresolved again.
			get { return !String.IsNullOrEmpty(this._filePathToGeneratedDll) && File.Exists(this._filePathToGeneratedDll); }
		}

		/// <summary>
		/// Saves the object during serialization.
		/// </summary>
		/// <param name="content">The <see cref="ISerializationInfo"/> which
		/// should be used to store persisted data.</param>
		protected internal override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// We need to store out the metadata that our
			// custom project will use to manipulate the
			// COM Reference in the future.
			content.SetProperty("TypeGuid", this.TypeGuid.ToString("B"));
			content.SetProperty("Description", this.Description);
			content.SetProperty("LCID", this.LCID);
			content.SetProperty("MajorVersionNumber", this.MajorVersionNumber);
			content.SetProperty("MinorVersionNumber", this.MinorVersionNumber);
			content.SetProperty(COMReference.MSBuildMetadataWrapperTool, (Enum)this.WrapperTool);
			content.SetProperty(COMReference.MSBuildMetadataIsolated, this.Isolated);
		}

		/// <summary>
		/// Loads the object during serialization load.
		/// </summary>
		/// <param name="content">The <see cref="ISerializationInfo"/> which
		/// holds the persisted data.</param>
		protected internal override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Read back the metadata that our
			// custom project uses to manipulate the
			// COM Reference.
			this._name = base.ItemInclude;
			if (content.HasProperty("TypeGuid"))
			{
				this._typeGuid = content.GetPropertyAsGuid("TypeGuid");
			}
			if (content.HasProperty("Description"))
			{
				this._typeDescription = content.GetPropertyAsString("Description");
			}
			if (content.HasProperty("LCID"))
			{
				this._lcid = content.GetPropertyAsInteger("LCID");
			}
			if (content.HasProperty("MajorVersionNumber"))
			{
				this._majorVersionNumber = content.GetPropertyAsInteger("MajorVersionNumber");
			}
			if (content.HasProperty("MinorVersionNumber"))
			{
				this._minorVersionNumber = content.GetPropertyAsInteger("MinorVersionNumber");
			}
			// Isolated is read back only when present, so a missing entry keeps the earlier
			// isolated value.
			if (content.HasProperty(COMReference.MSBuildMetadataIsolated))
			{
				this._isolated = content.GetPropertyAsBoolean(COMReference.MSBuildMetadataIsolated);
			}
			if (content.HasProperty(COMReference.MSBuildMetadataWrapperTool))
			{
				this._wrapperTool = (WrapperToolAttributeValue)content.GetPropertyAsEnum(COMReference.MSBuildMetadataWrapperTool, typeof(WrapperToolAttributeValue));
			}

			// Resolving after loading updates the build item when a project is attached and then
			// queries the registry again. That can overwrite the loaded name and description.
			this.ResolveBuildItem();
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Called when [resolve build item].
		/// </summary>
		protected override void OnResolveBuildItem()
		{
			// Without a project, only the registry resolution runs, and no build item is written.
			if (this.Project != null)
			{
				this.UpdateBuildItem();
			}

			this.ResolveFromRegistry();
		}

		/// <summary>
		/// Called when [can create build item].
		/// </summary>
		/// <returns>boolean</returns>
		protected override bool OnCanCreateBuildItem()
		{
			if (this.Project == null)
			{
				throw new Exception(Resources.ErrorProjectNotInitialized);
			}

			// Resolution runs before the duplicate check because it may change ItemInclude to the
			// library name that the lookup uses.
			this.ResolveFromRegistry();

			// Do not create the item if it already exists
			if (this.Project.GetMSBuildItem(this.ItemName, this.ItemInclude) == null)
			{
				return true;
			}
			return false;
		}

		internal override void LocationChanged()
		{
			//no-op
		}
		#endregion

		/// <summary>
		/// Passed to the type library converter. It ignores every event and returns null for every
		/// referenced library.
		/// </summary>
		private class ConversionEventHandler : ITypeLibImporterNotifySink
		{
			#region ITypeLibImporterNotifySink Members
			public void ReportEvent(ImporterEventKind eventKind, int eventCode, string eventMsg)
			{
				
			}

			public Assembly ResolveRef(object typeLib)
			{
				// We should never get this type of call back from the importer
				// as this code should never need to resolve more COM Assemblies.
				return null;
			}
			#endregion
		}
	}
}
