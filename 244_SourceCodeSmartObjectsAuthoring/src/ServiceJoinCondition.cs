using System;
using SourceCode.Framework;
using System.Xml;
using System.Xml.XPath;
using System.Collections;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Defines the ServideJoinCondition Class which represents the join conditions between the to and from services.
	/// </summary>
	public class ServiceJoinCondition: PersistableContainerObjectXmlTextSerializable
	{
		/// <summary>
		/// The condition matches a to property against a from property, and the on text is kept
		/// only in the property bag.
		/// </summary>
		private string _on;
		private ServiceObjectProperty _to;
		private ServiceObjectProperty _from;

		public ServiceJoinCondition()
		{
			this._on = String.Empty;
		}

		protected override void Dispose(bool disposing)
		{
			// Calling Dispose again is a no-op. The properties are only dereferenced here, never
			// disposed, because they may belong to service objects.
			if (this.IsDisposed)
				return;

			this._from = null;
			this._to = null;
			this._on = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets or returns the string On clause for match. This is usually a secondary operation.
		/// </summary>
		public string On
		{
			get { return this._on; }
			set { base.OnNotifyPropertyChanged("On", ref this._on, value); }
		}

		/// <summary>
		/// Sets or returns the value to be used for the To. This will be used for matching data from 1 service to another
		/// </summary>
		public ServiceObjectProperty To
		{
			get
			{ 
				// A placeholder is created on first access, so To is never null. During ReadXml
				// the placeholder carries only a name until the owning join swaps in the real
				// property.
				if (this._to == null)
					this._to = new ServiceObjectProperty();

				return this._to;
			}
			set { base.OnNotifyPropertyChanged("To", ref this._to, value, true); }
		}

		/// <summary>
		/// Sets or returns the property that will be used for the match.
		/// </summary>
		public ServiceObjectProperty From
		{
			get 
			{ 
				// This is the same lazy placeholder as To.
				if (this._from == null)
					this._from = new ServiceObjectProperty();
				
				return this._from; 
			}
			set { base.OnNotifyPropertyChanged("From", ref this._from, value, true); }
		}

		/// <summary>
		/// Returns its parent Service Join object.
		/// </summary>
		public ServiceJoin ServiceJoin
		{
			get { return this.Container as ServiceJoin; }
		}

		/// <summary>
		/// Returns its containing list.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{ 
				if (this.ServiceJoin != null)
					return this.ServiceJoin.Conditions;

				return null;
			}
		}

		/// <summary>
		/// Serializes the ServiceJoinCondition properties to <see cref="ISerializationInfo"/>
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);

			// Only values that are set are saved. Reading back with OnLoad fills the lazily
			// created To and From instances in place.
			if (!String.IsNullOrEmpty(this._on))
				content.SetProperty("On", this._on);
			if (this._to != null)
				content.SetProperty("To", this._to);
			if (this._from != null)
				content.SetProperty("From", this._from);

			SetModified(false);
		}

		/// <summary>
		/// Deserializes ServiceJoin Condition properites from <paramref name="content"/>.
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);

			if (content.HasProperty("On"))
				this.On = content.GetPropertyAsString("On");

			if (content.HasProperty("To"))
				content.GetPropertyAsPersistableObject("To", this.To);
			if (content.HasProperty("From"))
				content.GetPropertyAsPersistableObject("From", this.From);
			
			SetModified(false);
		}

		#region XmlSerializable Members

		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("condition"))
			{
				// Attributes are read before moving past the start tag. A missing attribute makes
				// the name null.
				Name = reader.GetAttribute("name");
				To.Name = reader.GetAttribute("propertyname");
				From.Name = reader.GetAttribute("frompropertyname");

				if (!reader.IsEmptyElement) 
				{
					reader.ReadStartElement("condition");

					// Read TO Information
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
					// Read From Information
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

				//  end of </condition> 
				reader.ReadEndElement();

			}
		}

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("condition"); //start <condition>

			writer.WriteAttributeString("name", Name);
			// The on attribute is always written empty and is never read back, so On round-trips
			// only through OnSave and OnLoad.
			writer.WriteAttributeString("on", String.Empty);
			writer.WriteAttributeString("propertyname", To.Name);
			writer.WriteAttributeString("frompropertyname", From.Name);
									
			writer.WriteStartElement("to"); // start <to>		
			To.WriteXml(writer);
			writer.WriteEndElement(); // end <to>	

			writer.WriteStartElement("from"); // start <from>		
			From.WriteXml(writer);
			writer.WriteEndElement(); // end <from>		
	
			writer.WriteEndElement(); //end <condition>
		}

		#endregion XmlSerializable Members
	}
}
