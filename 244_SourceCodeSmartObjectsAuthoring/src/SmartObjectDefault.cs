/*
 * Holds the default read, list and report methods of a SmartObjectDefinition as a collection of
 * DefaultMethod items. AddDefaultMethod checks that a method's type fits its slot before adding
 * it. ReadXml resolves the method names in a "defaults" element against the owning
 * SmartObjectDefinition's Methods, and WriteXml writes one name per slot. The collection is
 * created on first access and is also persisted through OnSave and OnLoad.
 */
#region Statements
using System;
using System.Xml;

using SourceCode.Framework;
#endregion

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Container for the collection of DefaultMethods for the given SmartObjectDefinition
	/// </summary>
	public class SmartObjectDefault : PersistableContainerObjectXmlTextSerializable
	{
		/// <summary>
		/// Stays null until DefaultMethods is first read, or until OnLoad reads through that
		/// property.
		/// </summary>
		DefaultMethodCollection _defaultMethods;

		/// <summary>
		/// The container must be a SmartObjectDefinition, because ReadXml casts Container to that
		/// type.
		/// </summary>
		internal SmartObjectDefault(SmartObjectDefinition smartobjectDef)
			:base()
		{
			this.Container = smartobjectDef;
		}

		protected override void Dispose(bool disposing)
		{
			if(this.IsDisposed) return;

			if(disposing && _defaultMethods != null) 
                _defaultMethods.Dispose();

			_defaultMethods = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Retrieves the collection list of <see cref="DefaultMethod"/>
		/// </summary>
		public DefaultMethodCollection DefaultMethods
		{
			get
			{
				if(_defaultMethods == null)
					_defaultMethods = new DefaultMethodCollection(this);
				
				return _defaultMethods;
			}
		}
		/// <summary>
		/// Retrieves the <see cref="SmartObjectDefinition"/> that contains this SmartObjectDefault
		/// </summary>
		public SmartObjectDefinition SmartObjectDefinition
		{
			get { return this.Container as SmartObjectDefinition; }
		}

		/// <summary>
		/// Adds a <see cref="DefaultMethod"/> to the  collection
		/// </summary>
		/// <param name="defaultMethodType"></param>
		/// <param name="smartMethodDefinition"></param>
		/// <returns></returns>
		public int AddDefaultMethod(DefaultMethodType defaultMethodType, SmartMethodDefinition smartMethodDefinition)
		{
			// Slot rules: the method must be of type read or list; List and Report slots need a
			// list method; the Read slot needs a read method. Example: passing a list method for
			// DefaultMethodType.Read passes the first check but throws at the Read check below.
			if(smartMethodDefinition.Type != MethodDefinitionType.read && smartMethodDefinition.Type != MethodDefinitionType.list)
				throw new Exception(Properties.Resources.ErrorDefaultNotTypeListOrRead);

			if(defaultMethodType == DefaultMethodType.List || defaultMethodType == DefaultMethodType.Report)
				if(smartMethodDefinition.Type != MethodDefinitionType.list)
					throw new Exception(Properties.Resources.ErrorImcompatibleMethodTypes);

			if(defaultMethodType == DefaultMethodType.Read)
				if(smartMethodDefinition.Type != MethodDefinitionType.read)
					throw new Exception(Properties.Resources.ErrorImcompatibleMethodTypes);

			DefaultMethod defaultMethod = new DefaultMethod();
			// The item's Name is the enum name, for example "Read" for DefaultMethodType.Read.
			defaultMethod.Name = defaultMethodType.ToString();
			defaultMethod.Type = defaultMethodType;
			defaultMethod.Method = smartMethodDefinition;

			return this.DefaultMethods.Add(defaultMethod);

		}

		/// <summary>
		/// Removes a <see cref="DefaultMethod"/> from the collection
		/// </summary>
		/// <param name="defaultMethod"></param>
		public void RemoveDefaultMethod(DefaultMethod defaultMethod)
		{
			this.DefaultMethods.Remove(defaultMethod);
		}

		#region Persisting
		/// <summary>
		/// Inherited by <see cref="PersistableObject"/>
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// Uses the field so that saving does not create the collection; an empty collection is
			// not stored.
			if(_defaultMethods != null && _defaultMethods.Count > 0)
				content.SetListProperty("DefaultMethods", _defaultMethods);
			
			base.SetModified(false);
		}

		/// <summary>
		/// Inherited by <see cref="PersistableObject"/>
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if(content.HasProperty("DefaultMethods"))
				content.GetListProperty("DefaultMethods", this.DefaultMethods);

			// Runs last so a load leaves the object marked unmodified.
			base.SetModified(false);
		}

		/// <summary>
		/// Inherited by <see cref="PersistableObject"/>
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		protected override PersistableObject CreateNonPublicInstance(string name)
		{
			if(name == "DefaultMethod")
				return new DefaultMethod();
			else
				return base.CreateNonPublicInstance(name);
		}
		#endregion

		#region XMLSerialization
		/// <summary>
		/// Inherited by <see cref="PersistableContainerObjectXmlTextSerializable"/>
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadXml(XmlTextReader reader)
		{
			// Expects defaults, then methods, then optional read, list and report children in
			// exactly that order. If the reader is not on a "defaults" element, nothing is read.
			if (reader.IsStartElement("defaults"))
			{
				reader.ReadStartElement("defaults");
				reader.ReadStartElement("methods");

				//read
				if (reader.IsStartElement("read"))
				{
					// XmlReader.GetAttribute returns null for a missing attribute, which passes
					// this check, so an element without a name attribute still adds a
					// DefaultMethod.
					if (reader.GetAttribute("name") != string.Empty)
					{
						DefaultMethod defaultMethod = new DefaultMethod();
						string methodName = reader.GetAttribute("name");
						defaultMethod.Type = DefaultMethodType.Read;
						defaultMethod.Name = DefaultMethodType.Read.ToString();

						// When the name is not among the container's methods, the DefaultMethod is
						// still added with Method unset. WriteXml then writes an empty name for
						// that slot.
						if (((SmartObjectDefinition)this.Container).Methods.Contains(methodName))
							defaultMethod.Method = ((SmartObjectDefinition)this.Container).Methods[methodName];
						
						DefaultMethods.Add(defaultMethod);
					}

					// Moves past the element whether or not a default was created from it.
					reader.Skip();
				}

				//list
				if (reader.IsStartElement("list"))
				{
					if (reader.GetAttribute("name") != string.Empty)
					{
						DefaultMethod defaultMethod = new DefaultMethod();
						string methodName = reader.GetAttribute("name");
						defaultMethod.Type = DefaultMethodType.List;
						defaultMethod.Name = DefaultMethodType.List.ToString();

						if(((SmartObjectDefinition)this.Container).Methods.Contains(methodName))
							defaultMethod.Method = ((SmartObjectDefinition)this.Container).Methods[methodName];

						DefaultMethods.Add(defaultMethod);
					}

					reader.Skip();
				}

				//report
				if (reader.IsStartElement("report"))
				{
					if (reader.GetAttribute("name") != string.Empty)
					{
						DefaultMethod defaultMethod = new DefaultMethod();
						string methodName = reader.GetAttribute("name");
						defaultMethod.Type = DefaultMethodType.Report;
						defaultMethod.Name = DefaultMethodType.Report.ToString();

                        if (((SmartObjectDefinition)this.Container).Methods.Contains(methodName))
                            defaultMethod.Method = ((SmartObjectDefinition)this.Container).Methods[methodName];

						DefaultMethods.Add(defaultMethod);
					}

					reader.Skip();
				}
                // The two end tags close methods and then defaults, so no other children may
                // remain inside either element.
                reader.ReadEndElement();
                reader.ReadEndElement();
			}
		}

		/// <summary>
		/// Inherited by <see cref="PersistableContainerObjectXmlTextSerializable"/>
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteXml(XmlTextWriter writer)
		{
			// All three slots are always written; a slot with no resolved method gets an empty
			// name attribute.
			writer.WriteStartElement("defaults");
			string readDefault = string.Empty;
			string autoDefault = string.Empty;
			string reportDefault = string.Empty;

            if (DefaultMethods.Count > 0)
            {
                // Defaults whose Method is null are ignored. If several defaults share a type, the
                // last one in the collection wins.
                foreach (DefaultMethod method in DefaultMethods)
                {
                    if (method.Method != null)
                    {
                        switch (method.Type)
                        {
                            case DefaultMethodType.Read:
                                readDefault = method.MethodName;
                                break;
                            case DefaultMethodType.List:
                                // The List default is written to the "list" element.
                                autoDefault = method.MethodName;
                                break;
                            case DefaultMethodType.Report:
                                reportDefault = method.MethodName;
                                break;
                        }
                    }
                }
            }
			writer.WriteStartElement("methods");
			
			//read
			writer.WriteStartElement("read");
			writer.WriteAttributeString("name", readDefault);
			writer.WriteEndElement();

			//list
			writer.WriteStartElement("list");
			writer.WriteAttributeString("name", autoDefault);
			writer.WriteEndElement();

			//report
			writer.WriteStartElement("report");
			writer.WriteAttributeString("name", reportDefault);
			writer.WriteEndElement();

			// Closes methods first, then defaults.
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		#endregion
	}
}
