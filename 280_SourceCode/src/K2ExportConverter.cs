/*
 * Rewrites an export XML document into a layered form in one forward pass over the input. Convert
 * copies elements and their attributes to the output. Rule and code attributes get new GUIDs in
 * place of their values, and the original values become entries in a separate Layers document that
 * is built alongside, with one Default layer for each Proc. WriteNode captures the References and
 * Imports subtrees into side buffers, which are spliced into the current layer when its Proc
 * closes. The finished Layers block is written inside the root K2Export element just before it
 * closes, and text content is not copied.
 */
using System;
using System.IO;
using System.Xml;
using System.Runtime.InteropServices;


internal class K2ExportConverter
{
	/// <summary>
	/// Matches both names without regard to case and decides which attributes hold rule or code
	/// data that must move into a layer entry. For example, Activity with StartRule gives true and
	/// Activity with Name gives false, while a node name that is not listed gives false for every
	/// attribute.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool IsExtender(string nodename, string attrname)
	{
		// 
		// Procs
		// 
		if (string.Compare(nodename, "Proc", true) == 0)
		{
			if (string.Compare(attrname, "Exception", true) == 0)
			{
				return true;
			}
		}
		// 
		// Activity
		// 
		else if (string.Compare(nodename, "Activity", true) == 0)
		{
			if (string.Compare(attrname, "PrecRule", true) == 0 ||
				string.Compare(attrname, "StartRule", true) == 0 ||
				string.Compare(attrname, "DestRule", true) == 0 ||
				string.Compare(attrname, "SucRule", true) == 0 ||
				string.Compare(attrname, "Exception", true) == 0)
			{
				return true;
			}
		}
		// 
		// Line
		// 
		else if (string.Compare(nodename, "Line", true) == 0)
		{
			if (string.Compare(attrname, "LineRule", true) == 0 ||
				string.Compare(attrname, "Exception", true) == 0)
			{
				return true;
			}
		}
		// 
		// Event
		// 
		else if (string.Compare(nodename, "Event", true) == 0)
		{
			if (string.Compare(attrname, "Code", true) == 0 ||
				string.Compare(attrname, "SucRule", true) == 0 ||
				string.Compare(attrname, "Exception", true) == 0)
			{
				return true;
			}
		}
		// 
		// Escalation
		// 
		else if (string.Compare(nodename, "Escalation", true) == 0)
		{
			if (string.Compare(attrname, "Rule", true) == 0 ||
				string.Compare(attrname, "Action", true) == 0)
			{
				return true;
			}
		}
		// 
		// Action
		// 
		else if (string.Compare(nodename, "Action", true) == 0)
		{
			if (string.Compare(attrname, "Code", true) == 0)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Copies the element the reader is on, with its attributes and all its descendant elements, to
	/// xw. It stops with the reader on that element's end tag, or on the element itself when it is
	/// empty, and leaves the next Read to the caller. XmlTextReader reports no end tag for an empty
	/// element, so active records that the last write was a start tag still open, and that tag is
	/// closed when a node at the same or a shallower depth arrives.
	/// </summary>
	public static void WriteNode(XmlTextReader xr, XmlTextWriter xw)
	{
		int rd;
		string name;
		int i;
		bool active = true;
		int prevdep;

		// prevdep is the starting depth and marks where the copy ends; i holds the depth of the
		// node seen just before.
		prevdep = xr.Depth;
		i = prevdep;
		do
		{
			name = xr.LocalName;
			if (i >= xr.Depth)
			{
				if (active == false)
				{
					xw.WriteEndElement();
				}
			}
			i = xr.Depth;
			if (xr.NodeType == XmlNodeType.Element)
			{
				xw.WriteStartElement(name);
				active = false;
				// Read any possible attributes
				if (xr.AttributeCount > 0)
				{
					for (rd = 0; rd <= xr.AttributeCount - 1; rd++)
					{
						xr.MoveToAttribute(rd);
						xw.WriteAttributeString(xr.Name, xr.Value);
					}
				}
				xr.MoveToElement();
				// Only an empty element at the starting depth ends the copy here. Nested empty
				// elements are closed later by the depth check at the top of the loop.
				if (xr.IsEmptyElement && prevdep == xr.Depth)
				{
					xw.WriteEndElement();
					break;
				}
			}
			else if (xr.NodeType == XmlNodeType.EndElement)
			{
				xw.WriteEndElement();
				active = true;
				// The end tag at the starting depth finishes the subtree, and the reader is left
				// on that tag.
				if (prevdep == xr.Depth)
				{
					break;
				}
			}
		} while (xr.Read());
	}

	// 
	// Returns the ActionUpdate ExtenderData
	// 
	public static string GetActionUpdateCode()
	{
		// Used as the ExtenderData of the InteropCodeExtender layer entry that Convert creates for
		// the Update action of an end event.
		return "<Data><WorkflowAssembly>ActionContextExtender2003, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d</WorkflowAssembly><WorkflowType>SourceCode.ActionContextExtender2003.ActionItemContextUpdate</WorkflowType></Data>";
	}
	// 
	// Returns the ActionFinish ExtenderData
	// 
	public static string GetActionFinishCode()
	{
		// Used as the ExtenderData of the InteropCodeExtender layer entry for the Finish action of
		// an end event.
		return "<Data><WorkflowAssembly>ActionContextExtender2003, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d</WorkflowAssembly><WorkflowType>SourceCode.ActionContextExtender2003.ActionItemContextFinish</WorkflowType></Data>";
	}

	/// <summary>
	/// Returns the converted document as a string. All three writers buffer into StringWriters, and
	/// sweRules opens its Layers root at the start so that each Proc can append a Layer to it.
	/// Input that is not well-formed makes XmlTextReader throw out of this method.
	/// </summary>
	public static string Convert(string Data)
	{
		string nodename, attrname;
		int rd;
		bool active;
		string attrvalue;
		bool hasfinish;

		StringWriter sw = new StringWriter();
		XmlTextWriter newxr = new XmlTextWriter(sw);

		StringWriter sweRules = new StringWriter();
		XmlTextWriter xweRules = new XmlTextWriter(sweRules);
		xweRules.WriteStartElement("Layers");

		StringWriter swReferences = null;
		XmlTextWriter xwReferences = null;

		StringWriter swImports = null;
		XmlTextWriter xwImports = null;

		XmlTextReader xr = new XmlTextReader(new StringReader(Data));

		xr.WhitespaceHandling = WhitespaceHandling.None;

		active = true;
		int prevdep = 0;
		if (xr.Read())
		{
			do
			{
				nodename = xr.LocalName;
				// References and Imports subtrees go to their own writers and not to the output.
				// WriteNode stops on their end tag, and the loop's Read moves past it. A later
				// block with the same name replaces the earlier buffer.
				switch (string.Compare(nodename, "References", true))
				{
					case 0:
						swReferences = new StringWriter();
						xwReferences = new XmlTextWriter(swReferences);
						WriteNode(xr, xwReferences);
						break;
					default:
						if (string.Compare(nodename, "Imports", true) == 0)
						{
							swImports = new StringWriter();
							xwImports = new XmlTextWriter(swImports);
							WriteNode(xr, xwImports);
							break;
						}
						else
						{
							// 
							// Close prev node
							// 
							if (prevdep >= xr.Depth)
							{
								if (active == false)
								{
									newxr.WriteEndElement();
								}
							}
							prevdep = xr.Depth;

							if (xr.NodeType == XmlNodeType.Element)
							{
								// 
								// N.B.
								// StringTables need to be converterd manually
								// 
								if (string.Compare(nodename, "StringTable", true) == 0)
								{
									// An empty StringTable becomes an empty StringTables element.
									// A non-empty one becomes StringTables wrapping a StringTable
									// named Default, and the StringTable end tag below closes
									// both.
									if (xr.IsEmptyElement)
									{
										newxr.WriteStartElement("StringTables");
									}
									else
									{
										newxr.WriteStartElement("StringTables");
										newxr.WriteStartElement("StringTable");
										newxr.WriteAttributeString("Name", "Default");
									}
								}
								else
								{
									newxr.WriteStartElement(nodename);
								}

								// 
								// All Procs for 2003 are converted to layered processes
								// Processes have one and only one Layer: The Default Layer
								// 
								if (string.Compare(nodename, "Proc", true) == 0)
								{
									// A new random GUID links each Proc to its Default layer
									// through ProcGuid. Converting the same input twice therefore
									// gives different identifiers.
									Guid guid = Guid.NewGuid();
									string proc_guid = guid.ToString("N");
									newxr.WriteAttributeString("Guid", proc_guid);
									newxr.WriteAttributeString("DefaultLayer", "Default");
									newxr.WriteAttributeString("StringTable", "Default"); // See below
									// 
									// Default layer
									// 
									xweRules.WriteStartElement("Layer");
									xweRules.WriteAttributeString("Name", "Default");
									xweRules.WriteAttributeString("Descr", Global.m_RM.GetString("DefaultLayer"));
									xweRules.WriteAttributeString("MetaData", "");
									xweRules.WriteAttributeString("ProcGuid", proc_guid);
									// LayerEntries stays open until this Proc's end tag, so every
									// extender attribute met inside the Proc adds a LayerEntry to
									// it.
									xweRules.WriteStartElement("LayerEntries");
								}

								// 
								// Converting all activities to generic type so that layer
								// rules can be executed as generic activities
								// 
								if (string.Compare(nodename, "Activity", true) == 0)
								{
									// This is written before the source attributes. The source
									// Type of an Activity is skipped below, so the element carries
									// only this Type.
									newxr.WriteAttributeString("Type", "1");
								}

								active = false;
								// hasfinish is reset for each element. It becomes true only for an
								// Event whose trimmed Type value is 2.
								hasfinish = false;
								// Read any possible attributes
								if (xr.AttributeCount > 0)
								{
									for (rd = 0; rd <= xr.AttributeCount - 1; rd++)
									{
										xr.MoveToAttribute(rd);
										attrname = xr.Name;
										// The trimmed value decides whether the attribute is empty
										// and becomes the extender data, while ordinary attributes
										// are copied untrimmed. An attribute that is empty or
										// holds only whitespace is dropped.
										attrvalue = xr.Value.Trim();

										if (attrname == "Type")
										{
											if (attrvalue == "2")
											{
												// 
												// If event is EndEvent, rename it as Finish
												// and discard wrapper nodes
												// 
												hasfinish = nodename == "Event" ? true : hasfinish;
											}
										}

										if (attrvalue.Length > 0)
										{

											// An extender attribute keeps its name, but its value
											// becomes a new GUID. The original value moves to a
											// LayerEntry under that GUID, with an empty credential
											// GUID. For example, LineRule="x" on a Line becomes
											// LineRule="<new guid>", plus a LayerEntry with that
											// Guid and ExtenderData "x".
											if (IsExtender(nodename, attrname))
											{
												// 
												// Write layer stub nodes and normal extenders
												// Write entry in rules section
												// 
												Guid extguid = Guid.NewGuid();
												string extguid_str = extguid.ToString("N");
												newxr.WriteAttributeString(attrname, extguid_str);
												// Layer node
												xweRules.WriteStartElement("LayerEntry");
												xweRules.WriteAttributeString("Guid", extguid_str);
												xweRules.WriteAttributeString("ExtenderName", "K2_2003Extender");
												xweRules.WriteAttributeString("ExtenderData", attrvalue);
												Guid guid = Guid.Empty;
												xweRules.WriteAttributeString("CredentialGuid", guid.ToString("N"));
												// Close LayerEntry
												xweRules.WriteEndElement();
											}
											else if (!(attrname == "Type" && string.Compare(nodename, "Activity", true) == 0))
											{
												newxr.WriteAttributeString(attrname, xr.Value);
											}
										}
									}

									// 
									// This closing FinishActivity MUST happen BEFORE the layer stub
									// node is written (see below and above) for rendering the
									// event an effective ActivityFinish rule extender
									// 
									if (hasfinish == true)
									{
										// FINISH ---------------------------------------------------------
										Guid guid = Guid.NewGuid();
										// Adds an Actions child holding a Finish action and an
										// Update action to the end event. Each action refers by a
										// new GUID to a LayerEntry whose data comes from
										// GetActionFinishCode or GetActionUpdateCode.
										string codeguid_finish = guid.ToString("N");
										newxr.WriteStartElement("Actions");
										newxr.WriteStartElement("Action");
										newxr.WriteAttributeString("Name", "Finish");
										newxr.WriteAttributeString("MetaData", "");
										newxr.WriteAttributeString("Batched", "False");
										newxr.WriteAttributeString("Code", codeguid_finish);
										// Close Method Node (Method is short)
										newxr.WriteEndElement();
										// Layer node
										xweRules.WriteStartElement("LayerEntry");
										xweRules.WriteAttributeString("Guid", codeguid_finish);
										xweRules.WriteAttributeString("ExtenderName", "InteropCodeExtender");
										xweRules.WriteAttributeString("ExtenderData", GetActionFinishCode());
										guid = Guid.Empty;
										xweRules.WriteAttributeString("CredentialGuid", guid.ToString("N"));
										// Close LayerEntry
										xweRules.WriteEndElement();
										// UPDATE ---------------------------------------------------------
										guid = Guid.NewGuid();
										string codeguid_update = guid.ToString("N");
										newxr.WriteStartElement("Action");
										newxr.WriteAttributeString("Name", "Update");
										newxr.WriteAttributeString("MetaData", "");
										newxr.WriteAttributeString("Batched", "False");
										newxr.WriteAttributeString("Code", codeguid_update);
										// Close Method Node (Method is short)
										newxr.WriteEndElement();
										// Layer node
										xweRules.WriteStartElement("LayerEntry");
										xweRules.WriteAttributeString("Guid", codeguid_update);
										xweRules.WriteAttributeString("ExtenderName", "InteropCodeExtender");
										xweRules.WriteAttributeString("ExtenderData", GetActionUpdateCode());
										guid = Guid.Empty;
										xweRules.WriteAttributeString("CredentialGuid", guid.ToString("N"));
										// Close LayerEntry
										xweRules.WriteEndElement();
										// Close Method Node (End of method conataniner)
										newxr.WriteEndElement();
									}
								}

								// Moves the reader back from its last attribute onto the element
								// before the next Read.
								xr.MoveToElement();
							}
							else if (xr.NodeType == XmlNodeType.EndElement)
							{
								// A Proc end tag finishes its layer. LayerEntries is closed, the
								// References and Imports markup buffered so far is appended raw,
								// and then the Layer is closed. Those buffers persist across
								// Procs, so a Proc without its own References block gets the most
								// recent one.
								if (string.Compare(nodename, "Proc", true) == 0)
								{
									// Endtag default LayerEntries
									xweRules.WriteEndElement();

									if (xwReferences != null)
									{
										xwReferences.Flush();
										xweRules.WriteRaw(swReferences.ToString());
									}
									if (xwImports != null)
									{
										xwImports.Flush();
										xweRules.WriteRaw(swImports.ToString());
									}

									// Endtag default layer
									xweRules.WriteEndElement();
								}

								if (string.Compare(nodename, "StringTable", true) == 0)
								{
									// 
									// Hande the rename/recreation of the stringtable tags
									// to conform with the converters ideas of what 
									// stringtables should look like in the future :-)
									// 
									newxr.WriteEndElement();
								}

								// At the root end tag the Layers document is closed and written
								// raw into the output, where it becomes the last child of
								// K2Export. This happens only when the root element is named
								// K2Export.
								if (string.Compare(nodename, "K2Export", true) == 0)
								{
									// Endtag Layers
									xweRules.WriteEndElement();
									xweRules.Flush();
									newxr.WriteRaw(sweRules.ToString());
								}
								// Closes the element this end tag belongs to. Setting active to
								// true keeps the next node from closing anything more.
								newxr.WriteEndElement();
								active = true;
							}
						}
						break;
				}
			} while (xr.Read());
		}

		newxr.Flush();
		return sw.ToString();

	}
}
