/*
 * Holds the joins of a smart method definition: one starting service object read from a "from"
 * element and the collection of ServiceJoin entries that link further objects to it. It is built
 * with the method definition as its container, which lets the From getter and every contained
 * ServiceJoin resolve execution blocks by name through ParentMethodDefinition. ReadXml reads a
 * "servicejoindetails" element holding a single "from" element whose children are the joins.
 * WriteXml produces that shape and writes nothing when there are no joins.
 */
using System;

namespace SourceCode.Runtime.Services.SmartObjects
{
	public class ServiceJoinDetails : ContainerXmlTextSerializable
	{
		private ServiceJoinCollection _serviceJoins;
		private string _fromExecutionBlockNo = string.Empty;

		public ServiceJoinDetails(SmartMethodDefinition method)
		{
			// Joins get this object as their owner so their ServiceJoinDetails property can find
			// it.
			_serviceJoins = new ServiceJoinCollection(this);
			// The method definition must be set here, because ParentMethodDefinition, From and the
			// reading of the "from" element all go through it.
			Container = method;
		}

		public ServiceObject From
		{
			get
			{
				// Unlike ServiceJoin.From, an empty block name returns null before any lookup;
				// otherwise the first service object of the named block's instance is returned.
				if (ParentMethodDefinition != null && !String.IsNullOrEmpty(FromExecutionBlockNo))
				{
					return ParentMethodDefinition.ExecutionBlocks[FromExecutionBlockNo].ServiceInstance.ServiceObjects[0];
				}
				return null;
			}
			set
			{
				// Keeps only the execution block name; a null value, or an object without an
				// instance or block, leaves it unchanged.
				if (value != null)
				{
					if (value.ServiceInstance != null)
					{
						if (value.ServiceInstance.ExecutionBlock != null)
						{
							FromExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
						}
					}
				}
			}
		}

		public string FromExecutionBlockNo
		{
			get { return _fromExecutionBlockNo; }
			set { _fromExecutionBlockNo = value; }
		}

		public SmartMethodDefinition ParentMethodDefinition
		{
			get
			{
				if (Container != null)
				{
					// Null when the container is some other type.
					return Container as SmartMethodDefinition;
				}
				return null;
			}
		}

		public ServiceJoinCollection ServiceJoins
		{
			get { return _serviceJoins; }
			protected set { _serviceJoins = value; }
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			if (reader.IsStartElement("servicejoindetails"))
			{
				// Captured before ReadStartElement, because afterwards IsEmptyElement describes
				// the next node, and an empty details element has no end tag to read later.
				bool isEmptyDetails = reader.IsEmptyElement;
				reader.ReadStartElement("servicejoindetails");
				if (!isEmptyDetails && reader.IsStartElement("from"))
				{
					if (!reader.IsEmptyElement)
					{
						// The name comes from "name", falling back to "resultname" when "name" is
						// missing or empty; WriteXml writes both.
						if (String.IsNullOrEmpty(reader.GetAttribute("name")))
						{
							if (reader.GetAttribute("resultname") != null)
							{
								Name = reader.GetAttribute("resultname");
							}
						}
						else
						{
							Name = reader.GetAttribute("name");
						}
						reader.GetAttribute("servicename");
						new Guid(reader.GetAttribute("serviceguid"));
						string fromServiceObject = reader.GetAttribute("serviceobject");
						string fromExecBlock = reader.GetAttribute("execblock");

						// "execblock" selects the block whose service instance supplies the From
						// object named by "serviceobject".
						ServiceInstance servInst = ParentMethodDefinition.ExecutionBlocks[fromExecBlock].ServiceInstance;
						if (servInst != null)
						{
							From = servInst.ServiceObjects[fromServiceObject];
							reader.ReadStartElement("from");
							// Joins are read only when the service instance exists; otherwise the
							// whole "from" element is skipped.
							ServiceJoins.ReadXml(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}
					else
					{
						reader.Skip();
					}
				}
				// Closes "servicejoindetails", passing over any content other than "from".
				if (!isEmptyDetails)
				{
					while (!reader.EOF && reader.MoveToContent() != System.Xml.XmlNodeType.EndElement)
					{
						reader.Skip();
					}
					reader.ReadEndElement();
				}
			}
			return;
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			// Nothing is written without joins, so an empty details element is never produced.
			if (ServiceJoins == null)
				return;

			if (ServiceJoins.Count == 0)
				return;

			writer.WriteStartElement("servicejoindetails");
			writer.WriteStartElement("from");
			writer.WriteAttributeString("name", Name);
			// "resultname" is taken from the first join's FromResultName.
			if (ServiceJoins.Count > 0)
				writer.WriteAttributeString("resultname", ServiceJoins[0].FromResultName);
			else
				writer.WriteAttributeString("resultname", string.Empty);
			// From must resolve here, since its service instance and execution block are read for
			// the attributes.
			writer.WriteAttributeString("servicename", From.ServiceInstance.Name);
			writer.WriteAttributeString("serviceguid", From.ServiceInstance.Guid.ToString());
			writer.WriteAttributeString("serviceobject", From.Name);
			writer.WriteAttributeString("execblock", From.ServiceInstance.ExecutionBlock.Name);

			ServiceJoins.WriteXml(writer);
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
