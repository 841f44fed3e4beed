/*
 * Describes one function as a set of XML-serializable settings plus its list of parameters. The
 * constructor sets the defaults a new function carries: not custom code, synchronous calling and
 * the RFC package type. Name holds the function's own name, while FriendlyName is the name that
 * CustomFunction's mappings match on. Changing FriendlyName directly, rather than through
 * CustomFunction.ModifyMappingTable, leaves existing mappings pointing at the old name.
 */
using System;
using System.Xml.Serialization;
using SourceCode.ServiceObjectModel.Server.Runtime.Backend;

namespace SourceCode.ServiceObjectModel.Core.Metadata
{
	/// <summary>
	/// Holds informatie about a reflected function
	/// </summary>
	[Serializable()]
	public class ReflectedFunction : DocumentationBase
	{
		private SupportedPackages _functionType;		
		private String	_additionalInformation;
		private int		_position;
		private CallingConvention _callingConvention;
		private string	_functionName;
		private	string	_friendlyName;
		private bool	_isCustomCode;
		private string	_code;
		/// <summary>
		/// Starts as an empty list so parameters can be added at once; it is written as a
		/// ReflectedParameters array of ReflectedParameter items.
		/// </summary>
		private ReflectedParameters _parameters = new ReflectedParameters();

		#region "Startup"
		public ReflectedFunction()
		{
			_isCustomCode = false;
			_callingConvention = CallingConvention.Sync;
			_functionType = SupportedPackages.RFC;
		}
		#endregion

		[XmlElement("FunctionType")]
		public SupportedPackages FunctionType
		{
			get { return _functionType; }
			set { _functionType = value; }
		}

        [XmlAttribute("AdditionalInformation")]
		public String AdditionalInformation
		{
			get { return _additionalInformation; }
			set { _additionalInformation = value; }
		}

		[XmlElement("Position")]
		public int Position
		{
			get { return _position; }
			set { _position = value; }
		}

		[XmlElement("CallingConvention", typeof(CallingConvention))]
		public CallingConvention CallingConvention
		{
			get { return _callingConvention; }
			set { _callingConvention=value; }
		}

		[XmlAttribute("Name")]
		public string Name
		{
			get { return _functionName; }
			set { _functionName = value; }
		}

		[XmlAttribute("FriendlyName")]
		public string FriendlyName
		{
			get { return _friendlyName; }
			set { _friendlyName = value; }
		}

		[XmlArray("ReflectedParameters")]
		[XmlArrayItem("ReflectedParameter", typeof(ReflectedParameter))]
		public ReflectedParameters Parameters
		{
			get { return _parameters; }
			set { _parameters = value; }
		}

		[XmlElement("IsCustomCode")]
		public bool IsCustomCode
		{
			get{ return _isCustomCode; }
			set{ _isCustomCode = value; }
		}

		[XmlElement("Code")]
		public String Code
		{
			get { return _code; }
			set { _code = value; }
		}

	}

}
