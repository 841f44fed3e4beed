/*
 * Models a file inside a component model and the references that point at method and list types. A
 * FileItem derives a stable relative URI from its name and a SHA-1 hash of its namespace, and uses
 * that URI to create, read, write, remove or test stored content through its Model. Writes go
 * through FileItemStreamWriter, which backs up the existing content when it is constructed and
 * tells the model's change manager service once when the stream closes. MethodRef and
 * ListOfTypeRef carry typed references that are cloned deeply, compared by value and serialized by
 * key. The alignment visitor walks references and swaps an old object name for a new one inside
 * matching namespaces.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using SourceCode.ComponentModel.Design;

#endregion

namespace SourceCode.ComponentModel {

	/// <summary>
	/// File entry of a model whose content is stored by the model under the relative URI in
	/// FileName; it carries a content hash string that takes part in equality and hashing.
	/// </summary>
	[Serializable]
	[XmlRoot( ElementName = "fi", Namespace = "urn:SourceCode/ComponentModel" )]
	[DebuggerDisplay( "{DebuggerDisplay}" )]
	public sealed class FileItem : MemberItemBase, IFileItem, IReferableItem<FileItemRef> {

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private String _contentSHAValue;

		/// <summary>
		/// Adds the content hash to the base display text only when a hash is set.
		/// </summary>
		internal override String DebuggerDisplay {
			get {
				if (!String.IsNullOrEmpty(_contentSHAValue)) {
					return String.Format("{0} with hash {1}", base.DebuggerDisplay, _contentSHAValue);
				}
				return base.DebuggerDisplay;
			}
		}

		/// <summary>
		/// Leaves FileName and the hash unset; only the public constructor derives a file name.
		/// </summary>
		internal FileItem() {
			this.Association = AssociationType.Declaration;
		}

		/// <summary>
		/// The base constructor must assign Name and Namespace first, because GetSafeFileName reads
		/// both to build FileName.
		/// </summary>
		public FileItem(String name, String ns, String hash)
			: base(name, ns) {
			_contentSHAValue = hash;
			this.FileName = this.GetSafeFileName();
			this.Association = AssociationType.Declaration;
		}

		/// <summary>
		/// Reads the stored FileName back rather than recomputing it, so a name that contains a
		/// random directory keeps the same URI after a round trip.
		/// </summary>
		private FileItem(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			_contentSHAValue = info.GetString("ContentSHA");
			this.FileName = info.GetString("FileName");
		}

		protected override Object OnClone() {
			FileItem cloneItem = (FileItem) base.OnClone();
			cloneItem.FileName = this.FileName;
			cloneItem._contentSHAValue = _contentSHAValue;

			return cloneItem;
		}

		public String ContentSHA {
			get {
				return _contentSHAValue;
			}
			internal set {
				this.ChangeProperty("ContentSHA", ref _contentSHAValue, value, AssociationType.None);
			}
		}

		public String FileName { get; set; }

		/// <summary>
		/// Create, Remove and OpenRead throw InvalidOperationException with the item name when the
		/// item has no Model.
		/// </summary>
		public Stream Create() {
			if (this.Model != null) {
				return new FileItemStreamWriter(this, this.Model.CreateFileStream(this.GetUri()), false);
			}
			throw new InvalidOperationException(String.Format(SourceCode.ComponentModel.Resources.ErrorItemNotPartOfModel, this.Name));
		}

		public Boolean Remove() {
			if (this.Model != null) {
				return this.Model.RemoveFileStream(this.GetUri());
			}
			throw new InvalidOperationException(String.Format(SourceCode.ComponentModel.Resources.ErrorItemNotPartOfModel, this.Name));
		}

		public Stream OpenRead() {
			if (this.Model != null) {
				return new FileItemStreamReader(this, this.Model.ReadFileStream(this.GetUri()), false);
			}
			throw new InvalidOperationException(String.Format(SourceCode.ComponentModel.Resources.ErrorItemNotPartOfModel, this.Name));
		}

		/// <summary>
		/// False rather than an exception when the item is detached from a model.
		/// </summary>
		public Boolean HasContent {
			get {
				return this.Model != null && this.Model.ContainsFileStream(this.GetUri());
			}
		}

		/// <summary>
		/// Sibling URI used by FileItemStreamWriter for the pre-write backup, e.g. "src/Foo_abc.cs"
		/// gives "src/Foo_abc.cs.bac".
		/// </summary>
		public Uri GetBackupUri() {
			return new Uri(this.FileName + ".bac", UriKind.Relative);
		}

		public Uri GetUri() {
			return new Uri(this.FileName, UriKind.Relative);
		}

		/// <summary>
		/// Example: Name "src\Foo.cs" gives directory "src", basename "Foo" and suffix ".cs", so
		/// the result is "src/Foo_&lt;hash&gt;.cs", where the hash is the Base64 SHA-1 of the
		/// namespace with '=' trimmed and invalid file name chars such as '/' replaced by '_'.
		/// </summary>
		private String GetSafeFileName() {
			String hash = null;
			String name = this.RemoveInvalidCharsFromName(this.Name, Path.GetInvalidPathChars());
			String sanitized = Regex.Replace(name, ":|;", "");
			String directory = String.Empty;
			// Names of 260 chars or more skip Path.GetDirectoryName; if they contain a backslash
			// they get a new 32-hex-digit GUID directory instead, so two FileItems built from the
			// same long name get different file names.
			if (sanitized.Length >= 260) {
				if (sanitized.Contains("\\")) {
					directory = Guid.NewGuid().ToString("N");
				}
			}
			else {
				directory = Path.GetDirectoryName(sanitized);
			}

			String basename = this.RemoveInvalidCharsFromName(Path.GetFileNameWithoutExtension(name), Path.GetInvalidFileNameChars());
			String suffix = Path.GetExtension(name);
			// Encoding.UTF8.GetBytes throws ArgumentNullException when Namespace is null.
			using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider()) {
				Byte[] hashValue = sha1.ComputeHash(Encoding.UTF8.GetBytes(this.Namespace));
				hash = this.RemoveInvalidCharsFromName(Convert.ToBase64String(hashValue).Trim(new Char[] { '=' }), Path.GetInvalidFileNameChars());
			}

			// Backslashes become forward slashes so the result works as a relative URI.
			return String.Format("{0}_{1}{2}", Path.Combine(directory, basename), hash, suffix).Replace(@"\", "/");
		}

		public static implicit operator FileItemRef( FileItem item ) {
			if (item != null) {
				return item.GetReference();
			}
			return null;
		}

		/// <summary>
		/// Replaces each char found in pathChars with '_', keeping the length unchanged; null or
		/// empty input is returned as is.
		/// </summary>
		private String RemoveInvalidCharsFromName(String source, Char[] pathChars) {
			if (String.IsNullOrEmpty(source)) {
				return source;
			}

			StringBuilder sb = new StringBuilder(source.Length);
			foreach (Char c in source) {
				if (pathChars.Contains(c)) {
					sb.Append("_");
				}
				else {
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Unlike Create, this opens the model's write stream for the URI; the writer's constructor
		/// first backs up the current content.
		/// </summary>
		public Stream OpenWrite() {
			return new FileItemStreamWriter(this, this.Model.WriteFileStream(this.GetUri()), false);
		}

		public override ItemTypes ItemType {
			get {
				return ItemTypes.File;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("ContentSHA", _contentSHAValue);
			info.AddValue("FileName", FileName);
		}

		protected override void OnAccept(IVisitor visitor) {
		}

		public FileItemRef GetReference() {
			return new FileItemRef(this);
		}

		/// <summary>
		/// Mixes FileName and the hash into the base hash, matching the fields Equals compares.
		/// </summary>
		public override int GetHashCode() {
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), this.FileName, this._contentSHAValue);
		}

		public override Boolean Equals(Object obj) {

			FileItem fileItem = obj as FileItem;
			return fileItem != null &&
				   base.Equals(fileItem) &&
				   fileItem.FileName.IsEqual(this.FileName) &&
				   fileItem.ContentSHA.IsEqual(this.ContentSHA);
		}

		protected override TypedItemRefBase OnGetReference() {
			return this.GetReference();
		}
	}

	/// <summary>
	/// Reference to a method by target, name, return type and an ordered parameter set.
	/// </summary>
	[Serializable]
	[XmlRoot( ElementName = "mref", Namespace = "urn:SourceCode/ComponentModel" )]
	[DebuggerDisplay( "{DebuggerDisplay}" )]
	public class MethodRef : MemberRefBase {

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private TypeRef _returnType;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private Collections.ModelItemSet<ParameterRef> _parameters;

		/// <summary>
		/// Shows the base name followed by the parameter count, e.g. "Run(2)".
		/// </summary>
		internal override String DebuggerName {
			get {
				StringBuilder sb = new StringBuilder();
				sb.AppendFormat("{0}", base.DebuggerName);
				sb.AppendFormat("({0})", _parameters.Count);
				return sb.ToString();
			}
		}

		internal MethodRef()
			: base() {
			this.Parameters = new Collections.ModelItemSet<ParameterRef>("Parameters", AssociationType.Parameter);
		}

		/// <summary>
		/// The namespace is inferred from the target and ns; each supplied parameter is cloned so
		/// the new reference shares no ParameterRef with the caller, and a null array leaves the
		/// set empty.
		/// </summary>
		public MethodRef(RefBase target, String methodName, String ns, TypeRef returnType, params ParameterRef[] parameters)
			: base(methodName, TypedItemRefBase.InferNamespace(target, ns)) {
			this.Target = target;
			this.ReturnType = returnType;
			this.Parameters = new Collections.ModelItemSet<ParameterRef>("Parameters", AssociationType.Parameter);
			if (parameters != null) {
				for (Int32 i = 0; i < parameters.Length; i++) {
					_parameters.Add(parameters[i].CreateClone<ParameterRef>());
				}
			}
		}

		public MethodRef(RefBase target, String methodName, TypeRef returnType, params ParameterRef[] parameters)
			: this(target, methodName, null, returnType, parameters) {
		}

		/// <summary>
		/// Copies DisplayName only when it differs from Name, and adds a reference to each of the
		/// method's parameters in order.
		/// </summary>
		public MethodRef(Method method)
			: this(method.DeclaringParent, method.Name, method.Namespace, method.ReturnType) {
			this.Scope = method.Scope;

			if (!method.Name.Equals(method.DisplayName)) {
				this.DisplayName = method.DisplayName;
			}

			for (Int32 i = 0; i < method.Parameters.Count; i++) {
				this.Parameters.Add(method.Parameters[i].GetReference());
			}
		}

		protected MethodRef(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			this.ReturnType = (TypeRef) info.GetValue("ReturnType", typeof(TypeRef));
			this.Parameters = (Collections.ModelItemSet<ParameterRef>) info.GetValue("Parameters", typeof(Collections.ModelItemSet<ParameterRef>));
		}

		public TypeRef ReturnType {
			get {
				return _returnType;
			}
			set {
				this.ChangeProperty("ReturnType", ref _returnType, value, AssociationType.ReturnType);
			}
		}

		public Collections.ModelItemSet<ParameterRef> Parameters {
			get {
				return _parameters;
			}
			private set {
				this.ChangeProperty("Parameters", ref _parameters, value, AssociationType.None);
			}
		}

		/// <summary>
		/// Visits the base parts, the return type only when it is not null, then the parameter set.
		/// </summary>
		protected override void OnAccept(IVisitor visitor) {
			base.OnAccept(visitor);
			if (this.ReturnType != null) {
				visitor.Visit(this.ReturnType);
			}
			visitor.Visit(this.Parameters);
		}

		public override ItemTypes ItemType {
			get {
				return ItemTypes.MethodReference;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("ReturnType", _returnType);
			info.AddValue("Parameters", _parameters);
		}

		/// <summary>
		/// Builds a fresh parameter set and clones each entry so the clone and the source share no
		/// parameter objects.
		/// </summary>
		protected override object OnClone() {
			MethodRef target = (MethodRef) base.OnClone();
			// CreateClone returns null for a null return type.
			target.ReturnType = this.ReturnType.CreateClone<TypeRef>();
			target.Parameters = new Collections.ModelItemSet<ParameterRef>("Parameters", AssociationType.Parameter);
			for (Int32 i = 0; i < this.Parameters.Count; i++) {
				target.Parameters.Add(this.Parameters[i].CreateClone<ParameterRef>());
			}
			return target;
		}

		public override int GetHashCode() {
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), this.ReturnType, this.Parameters);
		}

		/// <summary>
		/// Also requires an equal ItemType and parameter sets that compare equal.
		/// </summary>
		public override Boolean Equals(Object obj) {

			MethodRef methodRef = obj as MethodRef;
			return methodRef != null &&
				   base.Equals(methodRef) &&
				   methodRef._returnType.IsEqual(_returnType) &&
				   this.ItemType == methodRef.ItemType &&
				   this.Parameters.IsEqual(methodRef.Parameters);
		}
	}

	/// <summary>
	/// Reference to a list type whose element type is held as a separate TypeRef.
	/// </summary>
	[Serializable]
	[XmlRoot( ElementName = "listref", Namespace = "urn:SourceCode/ComponentModel" )]
	[DebuggerDisplay( "{DebuggerDisplay}" )]
	public class ListOfTypeRef : TypeRef {

		private TypeRef _elementType;

		internal override String DebuggerDisplay {
			get {
				return String.Format("List Of {0}", _elementType.DebuggerDisplay);
			}
		}

		internal ListOfTypeRef() {
		}

		/// <summary>
		/// The name is always "ListOfTypeRef" and the namespace is taken from the element type.
		/// </summary>
		public ListOfTypeRef( TypeRef elementTypeRef )
			: base(typeof(ListOfTypeRef).Name, elementTypeRef.Namespace) {
			if (elementTypeRef == null) {
				throw new ArgumentNullException("elementTypeRef");
			}
			this.ElementType = elementTypeRef;
		}

		protected ListOfTypeRef(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			this.ElementType = (TypeRef) info.GetValue("ElementType", typeof(TypeRef));
		}

		public TypeRef ElementType {
			get {
				return _elementType;
			}
			set {
				this.ChangeProperty("ElementType", ref _elementType, value, AssociationType.BaseType);
			}
		}

		/// <summary>
		/// Visits only the element type and does not call the base.
		/// </summary>
		protected override void OnAccept(IVisitor visitor) {
			visitor.Visit(this.ElementType);
		}

		public override ItemTypes ItemType {
			get {
				return ItemTypes.ListOfTypeReference;
			}
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("ElementType", _elementType);
		}

		protected override object OnClone() {
			ListOfTypeRef target = (ListOfTypeRef) base.OnClone();
			target.ElementType = this.ElementType.CreateClone<TypeRef>();
			return target;
		}

		public override int GetHashCode() {
			return AdvancedMath.CalculateHashCode(base.GetHashCode(), this._elementType, this.ItemType);
		}

		public override Boolean Equals(Object obj) {
			ListOfTypeRef listRef = obj as ListOfTypeRef;
			return listRef != null &&
				   base.Equals(listRef) &&
				   listRef.ElementType.IsEqual(this.ElementType) &&
				   this.ItemType == listRef.ItemType;
		}
	}



	/// <summary>
	/// Read wrapper for FileItem content that drops its item reference when disposed.
	/// </summary>
	public sealed class FileItemStreamReader : SourceCode.IO.WrappedStream {
		private FileItem _item;

		public FileItemStreamReader(FileItem item, Stream stream, Boolean leaveOpen)
			: base(stream, leaveOpen) {
			_item = item;
		}

		protected override void Dispose(Boolean disposing) {
			_item = null;
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Write wrapper that backs up the old content on construction and reports the change once on
	/// close or dispose.
	/// </summary>
	public sealed class FileItemStreamWriter : SourceCode.IO.WrappedStream {
		private FileItem _item;
		private Int32 _serviceSignalled;

		public FileItemStreamWriter(FileItem item, Stream stream, Boolean leaveOpen)
			: base(stream, leaveOpen) {
			_item = item;
			// Needs item.Model to be set; the backup is taken before anything is written to the
			// stream.
			_item.Model.BackupFileContent(_item.GetUri(), _item.GetBackupUri());
		}

		/// <summary>
		/// Defaults leaveOpen to true, whereas the FileItem methods pass false.
		/// </summary>
		public FileItemStreamWriter(FileItem item, Stream stream)
			: this(item, stream, true) {
		}

		/// <summary>
		/// Close and Dispose both call this, so the Interlocked flag lets the body run at most
		/// once; the flag is set before the work starts, so a failed attempt is not retried.
		/// </summary>
		private void SignalService() {
			try {
				if (Interlocked.Exchange(ref _serviceSignalled, 1) == 0) {
					// Rewinds the base stream to its start before the service is told about the
					// change.
					this.BaseStream.Seek(0, SeekOrigin.Begin);
					if (_item != null) {
						IChangeManagerService service = _item.Model.GetService<IChangeManagerService>();
						if (service != null) {
							service.FileContentChanged(_item);
						}
					}
					_item = null;
				}
			}
			catch {
			}

		}

		public override void Close() {
			this.SignalService();
			base.Close();
		}

		protected override void Dispose(Boolean disposing) {
			this.SignalService();
			base.Dispose(disposing);
		}
	}
	/// <summary>
	/// Rewrites the object name in the namespaces of property, variable, method and type references
	/// when an object is renamed; other item types pass through unchanged.
	/// </summary>
	internal class MemberRefBaseNamespaceAllignmentVisitor : VisitorBase {

		private String _newObjectName;
		private String _oldObjectName;
		private FormalNamespace _oldNamespace;

		public MemberRefBaseNamespaceAllignmentVisitor(String ns, String oldObjectName, String newObjectName) {
			_oldObjectName = oldObjectName;
			_newObjectName = newObjectName;
			// The old namespace is parsed once and compared against every visited reference.
			_oldNamespace = FormalNamespace.Parse(ns);
		}

		/// <summary>
		/// Renames only when the root namespaces match ordinally or the current one is a root of
		/// the old one, and the object name equals the old name exactly; base.OnVisit then
		/// continues into child items.
		/// </summary>
		protected override void OnVisit(PropertyRef item) {
			FormalNamespace currentNamespace = FormalNamespace.Parse(item.Namespace);
			if (currentNamespace.RootNamespace.Equals(_oldNamespace.RootNamespace,StringComparison.Ordinal) || currentNamespace.IsRootNamespaceOf(_oldNamespace)) {
				if (currentNamespace.ObjectName != null && currentNamespace.ObjectName.Equals(_oldObjectName, StringComparison.Ordinal)) {
					item.Namespace = new FormalNamespace(currentNamespace.RootNamespace, _newObjectName, currentNamespace).ToString();
				}
			}

			base.OnVisit(item);
		}

		/// <summary>
		/// Uses the same matching and rename rule as the PropertyRef overload.
		/// </summary>
		protected override void OnVisit(VariableRef item) {
			FormalNamespace currentNamespace = FormalNamespace.Parse(item.Namespace);
			if (currentNamespace.RootNamespace.Equals(_oldNamespace.RootNamespace, StringComparison.Ordinal) || currentNamespace.IsRootNamespaceOf(_oldNamespace)) {
				if (currentNamespace.ObjectName != null && currentNamespace.ObjectName.Equals(_oldObjectName, StringComparison.Ordinal)) {
					item.Namespace = new FormalNamespace(currentNamespace.RootNamespace, _newObjectName, currentNamespace).ToString();
				}
			}

			base.OnVisit(item);
		}

		/// <summary>
		/// Uses the same matching and rename rule as the PropertyRef overload.
		/// </summary>
		protected override void OnVisit(MethodRef item) {
			FormalNamespace currentNamespace = FormalNamespace.Parse(item.Namespace);
			if (currentNamespace.RootNamespace.Equals(_oldNamespace.RootNamespace, StringComparison.Ordinal) || currentNamespace.IsRootNamespaceOf(_oldNamespace)) {
				if (currentNamespace.ObjectName != null && currentNamespace.ObjectName.Equals(_oldObjectName, StringComparison.Ordinal)) {
					item.Namespace = new FormalNamespace(currentNamespace.RootNamespace, _newObjectName, currentNamespace).ToString();
				}
			}

			base.OnVisit(item);
		}

		/// <summary>
		/// Uses the same matching and rename rule as the PropertyRef overload.
		/// </summary>
		protected override void OnVisit(TypeRef item) {
			FormalNamespace currentNamespace = FormalNamespace.Parse(item.Namespace);
			if (currentNamespace.RootNamespace.Equals(_oldNamespace.RootNamespace, StringComparison.Ordinal) || currentNamespace.IsRootNamespaceOf(_oldNamespace)) {
				if (currentNamespace.ObjectName != null && currentNamespace.ObjectName.Equals(_oldObjectName, StringComparison.Ordinal)) {
					item.Namespace = new FormalNamespace(currentNamespace.RootNamespace, _newObjectName, currentNamespace).ToString();
				}
			}
			
			base.OnVisit(item);
		}
	}
}
