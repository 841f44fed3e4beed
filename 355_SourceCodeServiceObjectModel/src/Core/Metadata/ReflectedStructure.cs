/*
 * Describes one structure by name and friendly name, whether it is custom or XML, and its fields
 * as ReflectedParameter objects. The two-argument constructor runs the default constructor first,
 * so IsCustomStructure is false, then sets both names to the given name. Name is the key that the
 * ReflectedStructures indexer and parameters' StructureIdentifier values match, and field lookups
 * go through Fields.GetByFriendlyName.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Holds information about a reflected Structure
	/// </summary>
	[Serializable()]
	public class ReflectedStructure : DocumentationBase
	{
        private string _structurename;
		private	string _friendlyname;
		private bool _isCustomStructure;
		private bool _isXML;
		private ReflectedParameters _reflectedParameters = new ReflectedParameters();

		#region Constructor
		public ReflectedStructure()
		{
			_isCustomStructure = false;
		}
		
		public ReflectedStructure(string StructureName, string Description) : this()
		{
			_structurename = StructureName;
			_friendlyname = _structurename;
		}
		#endregion

		[XmlAttribute("Name")]
		public string Name
		{
			get { return _structurename; }
			set { _structurename = value; }
		}

		[XmlAttribute("FriendlyName")]
		public string FriendlyName
		{
			get { return _friendlyname; }
			set { _friendlyname = value; }
		}

		[XmlAttribute("IsCustomStructure")]
		public bool IsCustomStructure
		{
			get{ return _isCustomStructure; }
			set{ _isCustomStructure = value; }
		}

		[XmlAttribute("IsXML")]
		public bool IsXML
		{
			get { return _isXML; }
			set { _isXML = value; }
		}

		[XmlArray("Fields")]
		[XmlArrayItem("Field", typeof(ReflectedParameter))]
		public ReflectedParameters Fields
		{
			get { return _reflectedParameters; }
			set { _reflectedParameters = value; }
		}
	}
}
