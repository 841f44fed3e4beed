/*
 * Defines the XML-serializable metadata of a component: a ComponentInformation root holding
 * documentation, generator details and a list of modules. Each module holds queries, reflected and
 * custom functions, and structures. GetXml and SetXml turn the whole tree into and out of an XML
 * string, while GetMetadata and SetMetadata move raw bytes to and from a file. Child objects and
 * lists come from field initializers, so a new or partly deserialized tree has no null branches
 * unless a setter assigns one. ReflectedFunctions keeps a 1-based Position on its items, and
 * ReflectedModule.ClearUnusedStructures drops structures no parameter refers to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography;

using SourceCode.ServiceObjectModel.Server.Runtime.Backend;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Server.Repository.Information;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// defines the versioned ComponentInformation structure, which holds all needed informations.
	/// </summary>
	[XmlRoot("ComponentReflection")]
	[Serializable()]
    public class ComponentInformation
    {
        #region Public Properties

        [XmlAttribute("VersionGuid")]
		public Guid VersionGuid
		{
			get { return _versionGuid; } 
			set { _versionGuid = value; }
		} private Guid _versionGuid; 

		[XmlAttribute("ParentGuid")]
		public Guid ParentGuid
		{
			get { return _parentGuid; } 
			set { _parentGuid = value; }
		} private Guid _parentGuid; 


		[XmlElement("ComponentDocumentation")]
		public ComponentDocumentation ComponentDocumentation 
		{ 
			get { return _componentdocumentation; } 
			set { _componentdocumentation = value; } 
		} 
		/// <summary>
		/// XmlSerializer sets a property only when its element is present, so XML without
		/// ComponentDocumentation keeps this default instance.
		/// </summary>
		private ComponentDocumentation _componentdocumentation = new ComponentDocumentation(); 


		[XmlElement("GeneratorInformation")]
		public GeneratorInformation GeneratorInformation 
		{ 
			get { return _generateinformation; } 
			set { _generateinformation = value; } 
		} 
		private GeneratorInformation _generateinformation = new GeneratorInformation(); 

		
		/// <summary>
		/// The list is an untyped ArrayList; XmlArrayItem tells the serializer which type each
		/// ReflectedModule element becomes.
		/// </summary>
		[XmlArray ("ReflectedModules")]
		[XmlArrayItem ("ReflectedModule", typeof(ReflectedModule)) ] 
		public ReflectedModules ReflectedModules 
		{ 
			get { return _reflectedmodules; } 
			set { _reflectedmodules = value; } 
		} private ReflectedModules _reflectedmodules = new ReflectedModules(); 

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes unindented XML after an explicit declaration. The declaration names UTF-8
        /// although the result is a .NET string; GetClientComponentResource decodes bytes as UTF-8
        /// before SetXml reads them back.
        /// </summary>
        public string GetXml()
		{
			XmlSerializer xs = new XmlSerializer(typeof(ComponentInformation));
			StringBuilder sb = new StringBuilder();
			XmlTextWriter xmlWriter = new XmlTextWriter(new StringWriter(sb));
			
			xmlWriter.Formatting = Formatting.None; 
			xmlWriter.WriteProcessingInstruction("xml", "version='1.0' encoding='UTF-8'"); 
			xs.Serialize(xmlWriter, this);

			return (sb.ToString());
		}

		/// <summary>
		/// Returns null, not an empty array, when the file does not exist. Otherwise the whole file
		/// is read with a single Read call.
		/// </summary>
		public static byte[] GetMetadata(string Filepath)
		{
			byte[] metadata = null;
		
			String strFilepath = Filepath;
			if (File.Exists(strFilepath)) 
			{
				//read content
				FileStream fsSource = new FileStream(strFilepath, FileMode.Open, FileAccess.Read); 
				try 
				{
					metadata = new byte[fsSource.Length]; 
					fsSource.Read(metadata, 0, (int) fsSource.Length); 
				} 
				finally 
				{
					fsSource.Close();
				} 
			} 

			return metadata;
		}

		/// <summary>
		/// A null Metadata writes nothing and leaves any existing file untouched; otherwise
		/// FileMode.Create replaces the file's content.
		/// </summary>
		public static void SetMetadata(string Filepath, byte[] Metadata)
		{
			if (Metadata != null) 
			{
				FileStream fsSource = new FileStream(Filepath, FileMode.Create, FileAccess.Write);
				try 
				{
					fsSource.Write(Metadata,0, Metadata.Length);
				} 
				finally 
				{
					fsSource.Flush();
					fsSource.Close();
				} 
			}
		}

		public static ComponentInformation SetXml(string Xml)
		{
			// cleanup garbage if any
			int pos = Xml.IndexOf('<');
			if (pos > 0) 
			{
				Xml = Xml.Substring(pos, Xml.Length - pos);
			}

                //use normal xml serializer
                XmlSerializer xsdserializer = new XmlSerializer(typeof(ComponentInformation));

				XmlTextReader reader = new XmlTextReader(new StringReader(Xml));
				// With no resolver, the reader fetches no external resources named by the
				// document.
				reader.XmlResolver = null;
                return (ComponentInformation)xsdserializer.Deserialize(reader);
		}

        #endregion
    }

	/// <summary>
	/// The Documentation getter turns an unset value into "", so callers never see null and the
	/// serializer writes an empty attribute for it.
	/// </summary>
	[Serializable()]
	public class DocumentationBase
	{
		private string _Documentation;

		public DocumentationBase() {}

		[XmlAttribute ("Documentation")]
		public string Documentation 
		{ 
			get 
			{ 
				if (_Documentation != null)
					return _Documentation;
				else
					return "";
			} 
			set 
			{ 
				_Documentation = value; 
			} 
		} 
	}

	[Serializable()]
	public class ComponentDocumentation: DocumentationBase
	{
		private string _version;
		private DateTime _created;
		private DateTime _modified;
		private string _author;

		/// <summary>
		/// A deserialized instance keeps these defaults for absent attributes. Missing CreatedDate,
		/// ModifiedDate or Author therefore take the load time and whatever Win32Api.GetCurrentUser
		/// returns in the loading process.
		/// </summary>
		public ComponentDocumentation() : base ()
		{ 
			_version = "1.0.0.0";
			_author = Win32Api.GetCurrentUser();
			_created = _modified = DateTime.Now;
		}

		[XmlAttribute ("Version")]
		public string Version 
		{ 
			get 
			{ 
				return _version; 
			} 
			set 
			{ 
				_version = value; 
			} 
		} 

		[XmlAttribute ("CreatedDate")] 
		public DateTime CreatedDate 
		{ 
			get 
			{ 
				return _created; 
			} 
			set 
			{ 
				_created = value; 
			} 
		} 

		[XmlAttribute ("ModifiedDate")]
		public DateTime ModifiedDate 
		{ 
			get 
			{ 
				return _modified; 
			} 
			set 
			{ 
				_modified = value; 
			} 
		} 

		[XmlAttribute ("Author")]
		public string Author 
		{ 
			get 
			{ 
				return _author;
			} 
			set 
			{ 
				_author = value; 
			} 
		} 
	}
	[Serializable()]
	public class GeneratorInformation
	{
		private Guid _guid;
		private string _name;
		private string _namespace;
		private string _additional;
		private ProjectType _projectType;
		private bool _beautifyNames;


		/// <summary>
		/// This is the value ReflectedModules.GetModuleByGuid compares against.
		/// </summary>
		[XmlAttribute ("GUID")]
		public Guid Guid 
		{ 
			get 
			{ 
				return _guid; 
			} 
			set 
			{ 
				_guid = value; 
			} 
		} 

		[XmlAttribute ("Name")]
		public string Name 
		{ 
			get 
			{ 
				return _name; 
			} 
			set 
			{ 
				_name = value; 
			} 
		} 

		[XmlAttribute ("Namespace")]
		public string Namespace 
		{ 
			get 
			{ 
				return _namespace; 
			} 
			set 
			{ 
				_namespace = value; 
			} 
		} 

		[XmlAttribute ("Additionals")]
		public string Additional 
		{ 
			get 
			{ 
				return _additional; 
			} 
			set 
			{ 
				_additional = value; 
			} 
		} 
        
		[XmlAttribute ("ProjectType")]
		public ProjectType ProjectType 
		{ 
			get 
			{ 
				return _projectType; 
			} 
			set 
			{ 
				_projectType = value; 
			} 
		} 
		
		[XmlAttribute ("BeautifyNames")]
		public bool BeautifyNames 
		{ 
			get 
			{ 
				return _beautifyNames; 
			} 
			set 
			{ 
				_beautifyNames = value; 
			} 
		}
    
	}

	[Serializable()]
	public class DestinationInformation
	{
		
		private string _name;
		private string _identifier;
		private string _additionals;


		[XmlAttribute ("Name")]
		public string Name 
		{ 
			get 
			{ 
				return _name; 
			} 
			set 
			{ 
				_name = value; 
			} 
		} 
	
		[XmlAttribute ("Identifier")]
		public string Identifier 
		{ 
			get 
			{ 
				return _identifier; 
			} 
			set 
			{ 
				_identifier = value; 
			} 
		} 

		/// <summary>
		/// Serialized under "Additionals", the same attribute name GeneratorInformation uses for
		/// Additional.
		/// </summary>
		[XmlAttribute ("Additionals")]
		public string AdditionalInfo 
		{ 
			get 
			{ 
				return _additionals; 
			} 
			set 
			{ 
				_additionals = value; 
			} 
		} 
		

	}

	[Serializable()]
	public class ReflectedModules : ArrayList
	{
		/// <summary>
		/// Linear scan returning the first module whose generator Guid matches, or null. Every item
		/// must be a ReflectedModule, or the foreach cast throws.
		/// </summary>
		public ReflectedModule GetModuleByGuid(Guid Guid)
		{
			foreach (ReflectedModule module in this)
			{
				if (module.GeneratorInformation.Guid == Guid)
					return module; 
			}
			return null;
		}
	}

	[Serializable()]
	public class ReflectedModule : DocumentationBase
	{
		private GeneratorInformation _generatorinformation = new GeneratorInformation(); 
		private DestinationInformation _destinationinformation = new DestinationInformation(); 
		private ReflectedQueries _reflectedQueries = new ReflectedQueries(); 
		private ReflectedFunctions _reflectedfunctions = new ReflectedFunctions(); 
		/// <summary>
		/// Serialized as CustomFunction items but typed as ReflectedFunctions. Each item must
		/// therefore cast to ReflectedFunction when positions are renumbered.
		/// </summary>
		private ReflectedFunctions _customFunctions = new ReflectedFunctions(); 
		private ReflectedStructures _structures = new ReflectedStructures();
		private SupportedPackages _packageType;

		[XmlAttribute ("PackageType")]
		public SupportedPackages PackageType 
		{ 
			get 
			{ 
				return _packageType; 
			} 
			set 
			{ 
				_packageType = value; 
			} 
		} 

		[XmlElement("GeneratorInformation")]
		public GeneratorInformation GeneratorInformation 
		{ 
			get { return _generatorinformation; } 
			set { _generatorinformation = value; } 
		} 

		[XmlElement("DestinationInformation")]
		public DestinationInformation DestinationInformation 
		{ 
			get { return _destinationinformation; } 
			set { _destinationinformation = value; } 
		} 

		#region "ReflectedQueries"
		[XmlArray ("ReflectedQueries")]
		[XmlArrayItem ("ReflectedQuery", typeof(ReflectedQuery)) ] 
		public ReflectedQueries ReflectedQueries 
		{ 
			get { return _reflectedQueries; } 
			set { _reflectedQueries = value; } 
		} 
		#endregion
		
		#region "ReflectedFunctions"
		[XmlArray ("ReflectedFunctions")]
		[XmlArrayItem ("ReflectedFunction", typeof(ReflectedFunction)) ] 
		public ReflectedFunctions ReflectedFunctions 
		{ 
			get { return _reflectedfunctions; } 
			set { _reflectedfunctions = value; } 
		} 

		[XmlArray ("CustomFunctions")]
		[XmlArrayItem ("CustomFunction", typeof(CustomFunction)) ] 
		public ReflectedFunctions CustomFunctions 
		{ 
			get { return _customFunctions; } 
			set { _customFunctions = value; } 
		} 
		#endregion

		#region "Structures"
		[XmlArray ("ReflectedStructures")]
		[XmlArrayItem ("ReflectedStructure", typeof(ReflectedStructure)) ] 
		public ReflectedStructures Structures 
		{ 
			get { return _structures; } 
			set { _structures = value; } 
		} 



		/// <summary>
		/// Keeps a structure if some parameter names it. A non-custom structure is first matched by
		/// Name against the module's ReflectedFunctions. If still unused, it is matched by Name or
		/// FriendlyName against functions nested in CustomFunctions. A custom structure skips the
		/// first search and is also matched against each custom function's own parameters. Example:
		/// a custom structure "Addr" used only by a parameter of a function nested in a custom
		/// function is kept.
		/// </summary>
		public void ClearUnusedStructures()
		{
			ArrayList arstructurestoremove = new ArrayList();
			foreach (ReflectedStructure rstr in this.Structures)
			{
				bool bremove = true;

                if (!rstr.IsCustomStructure)
                {
				foreach (object objrf in this.ReflectedFunctions)
				{
					foreach (object objrparam in ((ReflectedFunction) objrf).Parameters)
					{
                        // Each parameter overwrites bremove, so the break on the first match is
                        // what preserves a found reference. A function with no parameters leaves
                        // the earlier value.
                        bremove = ((ReflectedParameter)objrparam).StructureIdentifier == rstr.Name ? false : true;
						if (!bremove)
							break;
					}
					if (!bremove)
						break;
				}

                }

                if (bremove && this.CustomFunctions != null)
                {
                    foreach (CustomFunction cf in this.CustomFunctions)
                    {
                        if (rstr.IsCustomStructure)
                        {
                            foreach (ReflectedParameter rf in cf.Parameters)
                            {
                                bremove = rf.StructureIdentifier == rstr.Name || rf.StructureIdentifier == rstr.FriendlyName ? false : true;
                                if (!bremove)
                                    break;
                            }
                        }
                        if (bremove == true)
                        {
                            foreach (object objrf in cf.ReflectedFunctions)
                            {
                                foreach (ReflectedParameter rf in ((ReflectedFunction)objrf).Parameters)
                                {
                                    bremove = rf.StructureIdentifier == rstr.Name || rf.StructureIdentifier == rstr.FriendlyName ? false : true;
                                    if (!bremove)
                                        break;
                                }
                                if (!bremove)
                                    break;
                            }
                        }
                        if (!bremove)
                            break;
                    }
                }
				// Names are collected and removed after the loop, because changing an ArrayList
				// while enumerating it makes the enumerator throw.
				if (bremove) 
					arstructurestoremove.Add(rstr.Name);
			}

			foreach (string structurename in arstructurestoremove)
			{
				// Looked up again through the ReflectedStructures string indexer; a null result is
				// skipped.
				ReflectedStructure rstr = this.Structures[structurename];
				if ( rstr != null)
					this.Structures.Remove(rstr);
			}
		}
		#endregion

	}

	#region Reflected Queries
	[Serializable()]
	public class ReflectedQueries : ArrayList
	{
		/// <summary>
		/// Matches FriendlyName, while GetByOriginalName matches Name; both return the first match
		/// or null.
		/// </summary>
		public ReflectedQuery GetByFriendlyName(string Name)
		{
			foreach (ReflectedQuery rq in this)
			{
				if (rq.FriendlyName == Name)
					return rq;
			}
			return null;
		}

		public ReflectedQuery GetByOriginalName(string Name)
		{
			foreach (ReflectedQuery rq in this)
			{
				if (rq.Name == Name)
					return rq;
			}
			return null;
		}
	}
	#endregion

	#region Reflected Functions
	[Serializable()]
	public class ReflectedFunctions : ArrayList
	{
		#region "Add" 
		/// <summary>
		/// Each of these four overrides renumbers all items 1, 2, 3 in list order. After
		/// RemoveAt(0) on three functions, the former second becomes 1. AddRange, InsertRange and
		/// the indexer setter are not overridden and leave Position unchanged.
		/// </summary>
		public override int Add(Object value) 
		{
			int i = base.Add(value);
			SetInternalPositions();
			return i;
		}
		#endregion
		#region "Remove" 
		public override void Remove(object obj)
		{
			base.Remove(obj);
            SetInternalPositions();
		}
		#endregion
		#region "Insert" 
		public override void Insert(int index, object value)
		{
			base.Insert (index, value);
            SetInternalPositions();
		}
		#endregion
		#region "RemoveAt" 
		public override void RemoveAt(int index)
		{
			base.RemoveAt(index);
            SetInternalPositions();
		}
		#endregion

		/// <summary>
		/// Casts every item, so a non-ReflectedFunction entry throws InvalidCastException here,
		/// after the base list has already changed.
		/// </summary>
		private void SetInternalPositions()
		{
			int i = 1;
			foreach(object objrf in this)
			{
				((ReflectedFunction) objrf).Position = i;
				i ++;
			}
		}

		public ReflectedFunction GetByFriendlyName(string Name)
		{
			foreach (ReflectedFunction rf in this)
			{
				if (rf.FriendlyName == Name)
					return rf;
			}
			return null;
		}

		public ReflectedFunction GetByOriginalName(string Name)
		{
			foreach (ReflectedFunction rf in this)
			{
				if (rf.Name == Name)
					return rf;
			}
			return null;
		}
	}
	#endregion

	#region Reflected ReflectedSelectionFields
	[Serializable()]
	public class QueryInformation: DocumentationBase
	{
		/// <summary>
		/// Name is held in _functionName.
		/// </summary>
		private string _functionName, _friendlyName, _usergroup, _workspace, _variant;

		public QueryInformation() : base () {}

		/// <summary>
		/// Assigns through the properties, including Documentation inherited from
		/// DocumentationBase.
		/// </summary>
		public QueryInformation(string Name, string Friendlyname, string Usergroup, string Workspace, string Variant, string Documentation) :base () 
		{
			this.Name = Name;
			this.FriendlyName = Friendlyname;
			this.Usergroup = Usergroup;
			this.Workspace = Workspace;
			this.Variant = Variant;
			this.Documentation = Documentation;
		}

		[XmlAttribute ("Name")]
		public string Name 
		{ 
			get { return _functionName; } 
			set { _functionName = value; } 
		} 

		[XmlAttribute ("FriendlyName")]
		public string FriendlyName 
		{ 
			get { return _friendlyName; } 
			set { _friendlyName = value; } 
		} 

		[XmlAttribute ("Usergroup")]
		public string Usergroup 
		{ 
			get { return _usergroup; } 
			set { _usergroup = value; } 
		} 
		[XmlAttribute ("Workspace")]
		public string Workspace 
		{ 
			get { return _workspace; } 
			set { _workspace = value; } 
		} 

		[XmlAttribute ("Variant")]
		public string Variant 
		{ 
			get { return _variant; } 
			set { _variant = value; } 
		} 
	}

	[Serializable()]
	public class ReflectedQuery : QueryInformation
	{
        private ReflectedSelectionFields _selectionfields = new ReflectedSelectionFields();
        public ReflectedQuery() : base() { }

        /// <summary>
        /// A fresh query starts with an empty list, so reading SelectionFields is null-free unless
        /// a setter assigns null.
        /// </summary>
        [XmlArray("SelectionFields")]
		[XmlArrayItem ("SelectionField", typeof(ReflectedSelectionField)) ] 
		public ReflectedSelectionFields SelectionFields 
		{ 
		get { return _selectionfields; } 
			set { _selectionfields = value; } 
		} 

	}
	#endregion

	#region Mapping

	/// <summary>
	/// Names one function parameter and a field; Mapping pairs a source and a target of this kind.
	/// </summary>
	[Serializable]
	public class FunctionParameterMapping
	{
	
		private string _functionName;
		private string _parameterName;
		private string _fieldName;
	

		[XmlAttribute ("FunctionName")]
		public string FunctionName 
		{ 
			get 
			{ 
				return _functionName; 
			} 
			set 
			{ 
				_functionName = value; 
			} 
		} 

		[XmlAttribute ("ParameterName")]
		public string ParameterName 
		{ 
			get 
			{ 
				return _parameterName; 
			} 
			set 
			{ 
				_parameterName = value; 
			} 
		} 

		[XmlAttribute ("FieldName")]
		public string FieldName 
		{ 
			get { return _fieldName; } 
			set { _fieldName = value; } 
		} 

	}

	[Serializable()]
	public class Mapping
	{
		/// <summary>
		/// Starting Transformation at "" means an untouched mapping serializes an empty
		/// Transformation element instead of omitting it.
		/// </summary>
		public Mapping()
		{
			_transformation = String.Empty;	
		}
		private FunctionParameterMapping _fromFunction = new FunctionParameterMapping();
		private FunctionParameterMapping _toFunction = new FunctionParameterMapping();
		private string _transformation;

		/// <summary>
		/// Not a public property, so XmlSerializer ignores it; it is null after SetXml until
		/// SetMethodGuid runs.
		/// </summary>
		private string _methodGuid;

		/// <summary>
		/// Prefixes the value, so "42ab" is stored as "_Trans_42ab".
		/// </summary>
		public void SetMethodGuid(string guid)
		{
			_methodGuid = "_Trans_" + guid;
		}

		public string GetMethodGuid()
		{
			return _methodGuid;
		}


		[XmlElement("FromFunction",typeof(FunctionParameterMapping))] 
		public FunctionParameterMapping FromFunction
		{
			get 
			{
				return _fromFunction;
			}
			set{_fromFunction = value;}
		}
		[XmlElement("ToFunction",typeof(FunctionParameterMapping))] 
		public FunctionParameterMapping ToFunction
		{
			get {return _toFunction;}
			set{_toFunction = value;}
		}
		[XmlElement("Transformation",typeof(string))] 
		public string Transformation
		{
			get {return _transformation;}
			set {_transformation = value;}
		}
	}

	#endregion
}
