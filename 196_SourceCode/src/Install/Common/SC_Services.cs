using System;
using System.Xml;
using System.Collections.Generic;

using SourceCode.Install.Common.Classes;

namespace SourceCode.Install.Common
{
	///<summary>Stores service-related information.</summary> 
	public class SC_Services
	{
		private string _displayName;
		private string _serviceName;
		private bool _runningState;
		private bool _ranOnce;
		public List<string> _componentType = new List<string>();

		///<summary>Constructs an instance of the SC_Services class.</summary>
		public SC_Services()
		{
		}

		/// <summary>	Constructs an instance of the sc_services class. </summary>
		/// <param name="nProductInfo">	nProductInfo. </param>
		public SC_Services(XmlNode nProductInfo)
		{
			Load(nProductInfo);
		}

		///<summary>Gets the display name of the service.</summary>
		public string DisplayName
		{
			get {return _displayName;}
		}

		///<summary>Gets the name of the service.</summary>
		public string ServiceName
		{
			get {return _serviceName;}
		}

		///<summary>Gets a value indicating whether the service should be in the running state after installation.</summary>
		public bool RunningState
		{
			get {return _runningState;}
		}

		///<summary>Gets a list of supported component types for this service.</summary>
		public List<string> ComponentType
		{
			get {return _componentType;}
		}

		///<summary>Gets or Sets a value indicating whether this service was already run.</summary>
		public bool RanOnce
		{
			get {return _ranOnce;}
			// This setter is the only way RanOnce changes. Load never touches it.
			set { _ranOnce=value;}
		}

		/// <summary>	Extracts service information from installation XML. </summary>
		/// <param name="nServiceInfo">	nServiceInfo. </param>
		public void Load(XmlNode nServiceInfo)
		{
			// Comment nodes are skipped by comparing the runtime type name, and then no field
			// changes at all. Loading a comment into an existing instance keeps its earlier
			// values, component list included.
			if(!nServiceInfo.GetType().ToString().Equals("System.Xml.XmlComment"))
			{
				// Extract service information from installation XML
				_displayName=nServiceInfo.Attributes.GetNamedItem("key").Value.ToString();
				_serviceName=nServiceInfo.Attributes.GetNamedItem("serviceName").Value.ToString();
				// Convert.ToBoolean accepts only "True" or "False" in any letter case, ignoring
				// surrounding spaces. Any other text, such as "1", throws a FormatException.
				_runningState=Convert.ToBoolean(nServiceInfo.Attributes.GetNamedItem("runningstate").Value.ToString());
				SC_Trace.Write(string.Format("DisplayName: {0} ServiceName: {1} RunningState: {2}",_displayName,_serviceName,_runningState));
				// The list is cleared first so that calling Load again on the same instance
				// replaces the component types rather than adding to them.
				_componentType.Clear();
				SC_Trace.WriteIndent("Determining applicable components for service...");
				foreach(XmlNode n in nServiceInfo)
				{
					// Every child that is not a comment must carry a "type" attribute. Whitespace
					// or text nodes have no attributes, so they would throw here as well.
					if(!n.GetType().ToString().Equals("System.Xml.XmlComment"))
					{
						string sComponentType=n.Attributes.GetNamedItem("type").Value.ToString();
						_componentType.Add(sComponentType);
						SC_Trace.Write("Added applicable component type: "+sComponentType);
					}
				}
				SC_Trace.WriteUnindent("Finished determining applicable components for service.");
			}
		}

		/// <summary>	Determines whether [is stop for component] [the specified s component type]. </summary>
		/// <param name="sComponentType">	S component type. </param>
		/// <returns>	true if [is stop for component] [the specified s component type], false if not. </returns>
		public bool StopForComponent(string sComponentType)
		{
			// Check if this service should be stopped for the given component type
			foreach(string s in _componentType)
			{
				// The match is exact and case-sensitive. An empty list, or an unmatched type,
				// returns false. Duplicate entries in the list do no harm.
				if(s==sComponentType)
				{
					return true;
				}
			}
			return false;
		}
	}
}
