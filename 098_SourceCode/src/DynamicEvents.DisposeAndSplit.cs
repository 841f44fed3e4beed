/*
 * Breaks marked-up text into an ordered list of string fragments, and releases the environment
 * settings manager on disposal. SplitInto and SplitXAMLInto each first try to parse the input as
 * XML. If that works and the input is more than one bare wrapper element, GetValueFromXml walks
 * the tree and emits open tags, text pieces and close tags in document order. Otherwise the input
 * is entity-decoded and cut by plain string search into wrapper-element chunks and the text
 * between them.
 */
using System; using System.Reflection; using SourceCode.Workflow.Authoring; using System.Collections; using SourceCode.Workflow.Design; using System.Drawing; using SourceCode.Framework; using SourceCode.Workflow.Functions.Design; using SourceCode.EnvironmentSettings.Client; using SourceCode.HostClientAPI; using System.Xml; using SourceCode.Workflow.Common; using SourceCode.Workflow.Functions.Wizard; using System.IO; using SourceCode.ResolverFramework; using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.DynamicEvents;
public partial class DynamicEvents : IDisposable
{
	#region " IDisposable "

	public bool IsDisposed
	{
		get { return _isDisposed;}
	}

	/// <summary>
	/// Runs only when Dispose was never called, so it passes false and touches no other managed
	/// object.
	/// </summary>
	~DynamicEvents()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	private void Dispose(bool disposing)
	{
		// Repeat calls return here, so the manager is disposed at most once.
		if (_isDisposed) { return; }

		_isDisposed = true;
		if (disposing)
		{
			if (envSettingsManager != null)
			{
				envSettingsManager.Dispose();
			}
			envSettingsManager = null;
			_inputData = null;
		}
	}

	#endregion

	/// <summary>
	/// Example: "ab&lt;SPAN x&gt;c&lt;/SPAN&gt;d" fails XML parsing (no single root), so the string
	/// branch returns "ab", "&lt;SPAN x&gt;c&lt;/SPAN&gt;", "d".
	/// </summary>
	private System.Collections.Generic.List<string> SplitInto(string data)
	{

		bool isMyXmlFormat = false;
		System.Collections.Generic.List<string> userList = new System.Collections.Generic.List<string>();
		try
		{
			//as data contains also GUIID=""  GUIID="" , it's not a complete xml format any more
			//bug 38725 in order to identify the real xml format, we have to use this method to force a calidation 
			System.Xml.XmlDocument oxml = new System.Xml.XmlDocument();
			oxml.XmlResolver = null;
			// The two unquoted attributes are quoted so that LoadXml can accept them. The
			// rewritten data is also what both branches below use.
			data = data.Replace("contentEditable=false", "contentEditable=\"false\"");
			data = data.Replace("class=mailDropDivs", "class=\"mailDropDivs\"");
			oxml.LoadXml(data);
			// A single SPAN wrapping the whole string is split as text rather than walked. An
			// input shorter than five characters throws here and lands in the catch, which also
			// means the string branch.
			if((data.Substring(0, 5) == "<SPAN") && data.IndexOf("</SPAN>") == (data.Length - 7))
			{
				isMyXmlFormat = false;
			}
			else
			{
				isMyXmlFormat = true;
			}
		}
		catch(Exception)
		{
			isMyXmlFormat = false;
		}

		if(!isMyXmlFormat)
		{
			int CheckPoint = 0;
			int EndPoint = 0;

			data = data.Replace("&lt;", "<");
			data = data.Replace("&gt;", ">");
			CheckPoint = data.IndexOf("<SPAN");

			string DataStr = "";
			try
			{
				while(data.Length != 0 && CheckPoint != -1)
				{
					// A SPAN starts here, so the chunk runs through its first "</SPAN>" (7
					// characters). Otherwise the text before the next SPAN is taken. Any failure
					// is rethrown wrapped with its message.
					if(CheckPoint == 0)
					{
						EndPoint = data.IndexOf("</SPAN>");
						DataStr = data.Substring(0, EndPoint + 7);
						userList.Add(DataStr);
						data = data.Remove(0, EndPoint + 7);
					}
					else
					{
						EndPoint = data.IndexOf("<SPAN");
						DataStr = data.Substring(0, EndPoint);
						userList.Add(DataStr);
						data = data.Remove(0, EndPoint);
					}
					CheckPoint = data.IndexOf("<SPAN");
				}
				// Text after the last SPAN becomes the final fragment.
				if(data.Length > 0)
				{
					userList.Add(data);
				}

			}
			catch(Exception ex)
			{
				throw new Exception("Err in SplitInto" + ex.Message.ToString());
			}
		}
		else
		{
			System.Xml.XmlDocument oXmlDoc = new System.Xml.XmlDocument();
			oXmlDoc.XmlResolver = null;
			oXmlDoc.LoadXml(data);
			GetValueFromXml(oXmlDoc.SelectSingleNode("/*"), ref userList);
		}

		return userList;
	}

	/// <summary>
	/// Same scheme as SplitInto, keyed on Expressions elements, with no attribute quoting.
	/// </summary>
	private System.Collections.Generic.List<string> SplitXAMLInto(string data)
	{

		bool isMyXmlFormat = false;
		System.Collections.Generic.List<string> userList = new System.Collections.Generic.List<string>();
		try
		{
			//as data contains also GUIID=""  GUIID="" , it's not a complete xml format any more
			//bug 67611 in order to identify the real xml format, we have to use this method to force validation  
			System.Xml.XmlDocument oxml = new System.Xml.XmlDocument();
			oxml.XmlResolver = null;
			oxml.LoadXml(data);
			// 20 is the length of "&lt;/Expressions&gt;".
			if((data.Substring(0, 18) == "&lt;Expressions&gt") && data.IndexOf("&lt;/Expressions&gt;") == (data.Length - 20))
			{
				isMyXmlFormat = false;
			}
			else
			{
				isMyXmlFormat = true;
			}
		}
		catch(Exception)
		{
			isMyXmlFormat = false;
		}

		if(!isMyXmlFormat)
		{
			int CheckPoint = 0;
			int EndPoint = 0;

			data = data.Replace("&lt;", "<");
			data = data.Replace("&gt;", ">");
			CheckPoint = data.IndexOf("<Expressions");

			string DataStr = "";
			try
			{
				while(data.Length != 0 && CheckPoint != -1)
				{
					if(CheckPoint == 0)
					{
						// 14 is the length of "</Expressions>", so the chunk includes the closing
						// tag.
						EndPoint = data.IndexOf("</Expressions>");
						DataStr = data.Substring(0, EndPoint + 14);
						userList.Add(DataStr);
						data = data.Remove(0, EndPoint + 14);
					}
					else
					{
						EndPoint = data.IndexOf("<Expressions");
						DataStr = data.Substring(0, EndPoint);
						userList.Add(DataStr);
						data = data.Remove(0, EndPoint);
					}
					CheckPoint = data.IndexOf("<Expressions");
				}
				if(data.Length > 0)
				{
					userList.Add(data);
				}

			}
			catch(Exception ex)
			{
				throw new Exception("Err in SplitInto" + ex.Message.ToString());
			}
		}
		else
		{
			System.Xml.XmlDocument oXmlDoc = new System.Xml.XmlDocument();
			oXmlDoc.XmlResolver = null;
			oXmlDoc.LoadXml(data);
			GetValueFromXml(oXmlDoc.SelectSingleNode("/*"), ref userList);
		}

		return userList;
	}

	/// <summary>
	/// Appends fragments for CurrentNode and its subtree to Resolvers, recursing depth first.
	/// Example: &lt;a x="1"&gt;hi&lt;/a&gt; adds "&lt;a x="1" &gt;", "hi", "&lt;/a&gt;". Attribute
	/// values are written as read, without re-escaping.
	/// </summary>
	private void GetValueFromXml(System.Xml.XmlNode CurrentNode, ref System.Collections.Generic.List<string> Resolvers)
	{

		string sXmlData = "";
		sXmlData = "<" + CurrentNode.Name;
		if(CurrentNode.Attributes != null)
		{
			foreach(System.Xml.XmlAttribute oAtt in CurrentNode.Attributes)
			{
				sXmlData = sXmlData + " " + oAtt.Name + "=\"" + oAtt.Value + "\" ";
			}
		}
		sXmlData += ">";
		Resolvers.Add(sXmlData);

		// Text is split only when the node has no child markup. Text nodes beside child elements
		// are emitted in order by the loop below.
		bool hasChildMarkup = CurrentNode.InnerXml.IndexOf("<") != -1;
		if(!hasChildMarkup)
		{
			int CheckPoint = 0;
			int EndPoint = 0;
			// InnerText is decoded here, so escaped SPAN markup inside it is cut into the same
			// chunks SplitInto produces.
			string sTmp = CurrentNode.InnerText;
			sTmp = sTmp.Replace("&lt;", "<");
			sTmp = sTmp.Replace("&gt;", ">");
			CheckPoint = sTmp.IndexOf("<SPAN");

			string DataStr = "";
			try
			{
				while(sTmp.Length != 0 && CheckPoint != -1)
				{
					if(CheckPoint == 0)
					{
						EndPoint = sTmp.IndexOf("</SPAN>");
						DataStr = sTmp.Substring(0, EndPoint + 7);
						Resolvers.Add(DataStr);
						sTmp = sTmp.Remove(0, EndPoint + 7);
					}
					else
					{
						EndPoint = sTmp.IndexOf("<SPAN");
						DataStr = sTmp.Substring(0, EndPoint);
						Resolvers.Add(DataStr);
						sTmp = sTmp.Remove(0, EndPoint);
					}
					CheckPoint = sTmp.IndexOf("<SPAN");
				}
				if(sTmp.Length > 0)
				{
					Resolvers.Add(sTmp);
				}

			}
			catch(Exception ex)
			{
				throw new Exception("Err in SplitInto" + ex.Message.ToString());
			}
		}

		// Non-text children are always recursed into. Text nodes are emitted here only when the
		// split above was skipped, so no text is added twice.
		foreach(XmlNode sNode in CurrentNode.ChildNodes)
		{
			if(sNode.NodeType != System.Xml.XmlNodeType.Text)
			{
				GetValueFromXml(sNode, ref Resolvers);
			}
			else if(hasChildMarkup)
			{
				Resolvers.Add(sNode.Value);
			}
		}

		//end
		sXmlData = "</" + CurrentNode.Name + ">";
		Resolvers.Add(sXmlData);
	}
}
