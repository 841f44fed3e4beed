/*
 * Describes one parameter, or one field of a structure, as XML attributes: its names, sizes, data
 * type key, default value, direction, declarer type and the structure it refers to. Name keeps the
 * original name and is what the ReflectedParameters indexer matches, while FriendlyName is what
 * GetByFriendlyName and the mapping names use. When TypeDeclarer is not Flat, StructureIdentifier
 * is matched against ReflectedStructure.Name to reach that structure's fields.
 */
using System;
using System.Xml.Serialization;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Holds information about a reflected parameter
	/// </summary>
	[Serializable()]
	public class ReflectedParameter : DocumentationBase
	{
		#region Variables
		/// <summary>
		/// New parameters start selected; every other field starts at its type default, such as
		/// null strings, zero sizes and false for IsOptional.
		/// </summary>
		private bool		_isSelected = true;
		private string		_originalName;
		private	string		_friendlyName;
		private Int32		_length;
		private Int32		_precision;
		private int	_numericScale;
		private Int32		_datatype;
		private	string		_defaultvalue;
		private Types		_typedeclarer;
		private Direction	_direction;
		private string		_structureidentifier;
		private bool		_isOptional;
		#endregion

		#region Serializable elements

		[XmlAttribute("Name")]
		public string Name
		{
			get{ return _originalName; }
			set{ _originalName = value; }
		}

		[XmlAttribute("FriendlyName")]
		public string FriendlyName
		{
			get{ return _friendlyName; }
			set{ _friendlyName = value; }
		}

		[XmlAttribute("Length")]
		public int Length
		{
			get{ return _length; }
			set{ _length = value; }
		}

		[XmlAttribute("Precision")]
		public int Precision
		{
			get{ return _precision; }
			set{ _precision = value; }
		}

		[XmlAttribute("NumericScale")]
		public int NumericScale
		{
			get{ return _numericScale; }
			set{ _numericScale = value; }
		}

		[XmlAttribute("DatatypeKey")]
		public int Datatype
		{
			get{ return _datatype; }
			set{ _datatype = value; }
		}

		[XmlAttribute("Defaultvalue")]
		public string Defaultvalue
		{
			get{ return _defaultvalue; }
			set{ _defaultvalue = value; }
		}

		[XmlAttribute("Direction")]
		public Direction Direction
		{
			get{ return _direction; }
			set{ _direction = value; }
		}

		[XmlAttribute("TypeDeclarer")]
		public Types TypeDeclarer
		{
			get{ return _typedeclarer; }
			set{ _typedeclarer = value; }
		}

		[XmlAttribute("StructureIdentifier")]
		public string StructureIdentifier
		{
			get{ return _structureidentifier; }
			set{ _structureidentifier = value; }
		}

		/// <summary>
		/// Indicates if a reflected parameter is used as a SelectionInputProperty or as a SelectionOutputProperty
		/// </summary>
		[XmlAttribute("IsSelected")]
		public bool IsSelected
		{
			get{ return _isSelected; }
			set{ _isSelected = value; }
		}

		[XmlAttribute("IsOptional")]
		public bool IsOptional
		{
			get{ return _isOptional; }
			set{ _isOptional = value; }
		}
		#endregion

		#region Startup
		public ReflectedParameter()
		{
		}

		/// <summary>
		/// Both Name and FriendlyName start as the given name, so both lookups in
		/// ReflectedParameters find the parameter until FriendlyName is changed.
		/// </summary>
		public ReflectedParameter(string OriginalName, string Description)
		{
			_originalName = OriginalName;
			_friendlyName = OriginalName;
		}
		#endregion
	}
}
