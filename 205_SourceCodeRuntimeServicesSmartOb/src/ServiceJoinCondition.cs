/*
 * Serializes one join condition that pairs a property of the To object with a property of the From
 * object. ReadXml first sets only the names of both placeholder properties from attributes, then
 * lets optional "to" and "from" children fill them further, and ServiceJoin.ReadXml later replaces
 * the placeholders with the real properties. WriteXml writes the names as attributes and both
 * properties as children, "to" before "from", which is the order ReadXml expects.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
	public class ServiceJoinCondition : ContainerXmlTextSerializable
	{
		private string _on = string.Empty;
		/// <summary>
		/// Default placeholder properties let ReadXml set a Name before any real property is known.
		/// </summary>
		private ServiceObjectProperty _from = new ServiceObjectProperty();
		private ServiceObjectProperty _to = new ServiceObjectProperty();

		public ServiceJoinCondition()
		{ }

		public ServiceObjectProperty From
		{
			get { return _from; }
			set { _from = value; }
		}

		public string On
		{
			get { return _on; }
			set { _on = value; }
		}

		public ServiceJoin ServiceJoin
		{
			get
			{
				return Container as ServiceJoin;
			}
		}

		public ServiceObjectProperty To
		{
			get { return _to; }
			set { _to = value; }
		}

		public override void ReadXml(System.Xml.XmlTextReader reader)
		{
			if (reader.IsStartElement("condition"))
			{
				Name = reader.GetAttribute("name");
				// "propertyname" names the To side and "frompropertyname" names the From side.
				To.Name = reader.GetAttribute("propertyname");
				From.Name = reader.GetAttribute("frompropertyname");

				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("condition");
					// "to" is checked before "from", matching the order WriteXml uses.
					if (reader.IsStartElement("to"))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement("to");
							To.ReadXml(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}
					if (reader.IsStartElement("from"))
					{
						if (!reader.IsEmptyElement)
						{
							reader.ReadStartElement("from");
							From.ReadXml(reader);
							reader.ReadEndElement();
						}
						else
						{
							reader.Skip();
						}
					}
				}
				else
				{
					reader.Skip();
				}
				reader.ReadEndElement();
			}
			return;
		}

		public override void WriteXml(System.Xml.XmlTextWriter writer)
		{
			writer.WriteStartElement("condition");
			writer.WriteAttributeString("name", Name);
			writer.WriteAttributeString("on", string.Empty);
			writer.WriteAttributeString("propertyname", To.Name);
			writer.WriteAttributeString("frompropertyname", From.Name);
			writer.WriteStartElement("to");
			To.WriteXml(writer);
			writer.WriteEndElement();
			writer.WriteStartElement("from");
			From.WriteXml(writer);
			writer.WriteEndElement();
			writer.WriteEndElement();

			return;
		}
	}
}
