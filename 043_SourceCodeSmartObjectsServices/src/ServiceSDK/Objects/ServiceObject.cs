/*
 * Describes one service object: name, version, active flag, metadata, properties, methods and
 * associations, built from parts, from a type's ServiceObjectAttribute, by clone, Merge or
 * ReadXml. Invoke runs the methods against a target, either supplied or created by ToObject from
 * metadata, and ToResultTable copies the result into the ResultTable of the ServicePackage reached
 * through Parent.Parent.Parent. WriteData and ReadData stream property values, parameter values
 * and filters in binary and need matching properties and methods in matching order. Equality and
 * hashing use the case-insensitive name, plus the version only when both sides have one.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Reflection;
using System.Data;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using SourceCode.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	[Serializable]
	[XmlRoot("object")]
    public class ServiceObject : MarshalByRefObject, IXmlSerializable
	{
		public ServiceObject() : this(string.Empty) {}
		public ServiceObject(string name) : this(name, new MetaData(), new Properties(), new Methods()) {}
		public ServiceObject(string name, string version) : this(name, version, new MetaData(), new Properties(), new Methods()) {}
		public ServiceObject(string name, MetaData metadata, Properties properties, Methods methods) : this(name, string.Empty, metadata, properties, methods) {}
		/// <summary>
		/// Null parts are replaced with empty ones, and the Properties and Methods setters link
		/// them back to this object. The shorter constructors pass an empty version, so Equals
		/// compares such objects by name alone.
		/// </summary>
		public ServiceObject(string name, string version, MetaData metadata, Properties properties, Methods methods)
		{
			this.Name = name;
			this.Version = version;
			this.MetaData = (metadata != null) ? metadata : new MetaData();
			this.Properties = (properties != null) ? properties : new Properties();
			this.Methods = (methods != null) ? methods : new Methods();
		}
		
		public ServiceObject(Type type) : this(type, false) { }
		/// <summary>
		/// Only the first ServiceObjectAttribute is used. With one, the object is active with an
		/// empty version, and the type's full name is stored under "objtype", where ToObject looks
		/// it up. Without one, every reference member is null and Active stays false.
		/// </summary>
		public ServiceObject(Type type, bool inhert)
		{
			object[] attribs = type.GetCustomAttributes(typeof(ServiceObjectAttribute), inhert);

			if (attribs != null && attribs.Length > 0)
			{
				ServiceObjectAttribute attrib = attribs[0] as ServiceObjectAttribute;

				Name = attrib.Name;
				Version = "";
				Active = true;
				MetaData = new MetaData(attrib.DisplayName, attrib.Description);
				MetaData.ServiceProperties.Add("objtype", type.FullName);
				Properties = new Properties(type, inhert);
				Methods = new Methods(type, inhert);
			} else {
                Name = null;
                Version = null;
                MetaData = null;
                Properties = null;
                Methods = null;
            }
		}

		#region Deep Clone Ctor
		/// <summary>
		/// Clones metadata, properties, methods and associations, passing this object as the new
		/// owner so the clones do not link back to the progenitor. Parent comes from the argument,
		/// and null children stay null.
		/// </summary>
		protected ServiceObject(ServiceObject progenitor, ServiceObjects parent)
		{
			if (null == progenitor)
			{
				throw new ArgumentNullException("progenitor");
			}

			this._parent = parent;
			
			this._type = progenitor._type;
			this._name = progenitor._name;
			this._version = progenitor._version;
			this._active = progenitor._active;

			if (progenitor._metadata != null)
			{
                this._metadata = progenitor._metadata.DeepClone();
			}
			else
			{
				this._metadata = null;
			}

			if (progenitor._properties != null)
			{
				this._properties = progenitor._properties.DeepClone(this);
			}
			else
			{
				this._properties = null;
			}

			if (progenitor._methods != null)
			{
				this._methods = progenitor._methods.DeepClone(this);
			}
			else
			{
				this._methods = null;
			}
            
            if (progenitor._associations != null) {
                this._associations = progenitor._associations.DeepClone(this);
            } else {
                this._associations = null;
            }           
		}
		#endregion

		private string _type;
		/// <summary>
		/// A free-form string carried in the "type" XML attribute. ToObject finds the CLR type
		/// through the "objtype" service property, not through this value.
		/// </summary>
		public string Type
		{
			get { return _type; }
			set { _type = value; }
		}
		
		private ServiceObjects _parent;
		public ServiceObjects Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}
		
		private string _name;
		public string Name
		{
			get { return _name; } 
			set { _name = value; }
		}

		private string _version;
		public string Version
		{
			get { return _version; }
			set { _version = value; }
		}
		
		private bool _active;
		public bool Active
		{
			get { return _active; }
			set { _active = value; }
		}

		private MetaData _metadata;
		public MetaData MetaData
		{
			get { return _metadata; }
			set { _metadata = value; }
		}

		private Associations _associations;
		public Associations Associations
		{
			// Never returns null: an empty collection owned by this object is created on first
			// read. WriteXml reads the field and skips an empty collection, so this lazy creation
			// does not change the XML.
			get {
                if (this._associations == null) {
                    this._associations = new Associations() {
                        Parent = this
                    };
                } 
				if (this._associations.Parent == null) {
                    this._associations.Parent = this;
                } 
				return this._associations;
			}
		}

		private Properties _properties;
		public Properties Properties
		{
			get {
				// A child stored straight into the field gets its Parent set on first read; a
				// Parent that already points elsewhere is kept.
				if (_properties != null && _properties.Parent == null) { _properties.Parent = this; }
				return _properties; }
			set {
				if (value != null) { value.Parent = this; }
				_properties = value; }
		}

		private Methods _methods;
		public Methods Methods
		{
			get {
				if (_methods != null && _methods.Parent == null) { _methods.Parent = this; }
				return _methods; }
			set
			{
				if (value != null) { value.Parent = this; }
				_methods = value;
			}
		}

		protected virtual object ToObject
		{
			get
			{
				// Path.GetFullPath resolves a relative path against the current directory. The
				// "assembly" and "objtype" service properties must both be present, and the type
				// needs a public parameterless constructor. Each read loads the type and creates a
				// new object.
				string assemblyPath = Path.GetFullPath((string)MetaData.ServiceProperties["assembly"]);
				Assembly assembly = Assembly.LoadFile(assemblyPath);
				Type type = assembly.GetType((string)MetaData.ServiceProperties["objtype"]);
				ConstructorInfo ctrInfo = type.GetConstructor(System.Type.EmptyTypes);
				object obj = ctrInfo.Invoke(null);
				
				Properties.SetObjectProperties(obj);

				PropertyInfo svcCfgPropInfo = obj.GetType().GetProperty(ServiceLookupResource.ServiceConfiguration, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.SetProperty);
                // if this property exists on the in-progress service instance, set it
                if (svcCfgPropInfo != null && svcCfgPropInfo.PropertyType == typeof(ServiceConfiguration))
                {
                    // Parent is the ServiceObjects collection and its Parent the owning
                    // ServiceInstance, so both links must be set.
                    svcCfgPropInfo.SetValue(obj, this.Parent.Parent.ServiceConfiguration, null);
                }

                PropertyInfo svcObjPropInfo = obj.GetType().GetProperty(ServiceLookupResource.ServiceObject, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.IgnoreCase | BindingFlags.SetProperty);
                // if this property exists on the in-progress service instance, set it
                if (svcObjPropInfo != null && svcObjPropInfo.PropertyType == typeof(ServiceObject))
                {
                    svcObjPropInfo.SetValue(obj, this, null);
                }

				return obj;
			}
		}


		
		/// <summary>
		/// Merges one svcObject with another
		/// </summary>
		/// <param name="source"></param>
		public void Merge(ServiceObject source)
		{
			// Non-empty source strings overwrite this object's values and empty ones keep them,
			// while Active is always taken from the source. For example, this object "A" version
			// "1" merged with a source that has an empty name and version "2" ends as "A", "2".
			if (source == null) return;

			if (!string.IsNullOrEmpty(source._type)) _type = source._type;
			if (!string.IsNullOrEmpty(source._name)) _name = source._name;
			if (!string.IsNullOrEmpty(source._version)) _version = source._version;

			_active = source._active;

			if (source._metadata != null)
			{
				// Missing collections are created empty and then merged into. Their Parent is set
				// by hand because the fields bypass the setters.
				if (_metadata == null) _metadata = new MetaData();
				_metadata.Merge(source._metadata);
			}

			if (source._properties != null)
			{
				if (_properties == null) _properties = new Properties() { Parent = this };
				_properties.Merge(source._properties);
			}

			if (source._methods != null)
			{
				if (_methods == null) _methods = new Methods() { Parent = this };
				_methods.Merge(source._methods);
			}

			// Reading source.Associations creates the source's collection if it was null, so the
			// field passed to Merge below is not null.
			if (source.Associations != null)
			{
				if (_associations == null) _associations = new Associations() { Parent = this };
				_associations.Merge(source._associations);
			}
		}

		public virtual void Invoke()
		{
			// ToObject builds a fresh target on each call and copies property values onto it
			// before the methods run. ApplyFilter runs only after the result rows are in the
			// table.
			ToResultTable(Methods.Invoke(ToObject));
			Methods.ApplyFilter();
		}

		public virtual void Invoke(object obj)
		{
			// Uses the caller's object as the target, so no property values are copied onto it
			// first.
			ToResultTable(Methods.Invoke(obj));
			Methods.ApplyFilter();
		}

		protected virtual void ToResultTable(object result)
		{
			// A null result adds no rows and leaves the result table untouched.
			if (result == null) return;
			
			// add a row in the temporary return table for each row that we got from the function.
			// if this method is called in a multi-threading scenario, make sure the caller takes into account that this property need to be locked.
			Properties.InitResultTable();

			// The chain runs from ServiceObjects to ServiceInstance to ServiceAssemblyBase, whose
			// ServicePackage holds the table, so each of these links must be set.
			DataTable dt = Parent.Parent.Parent.ServicePackage.ResultTable;
			IEnumerator enumerator = null;

			// Any result with a public GetEnumerator, such as an array or List, is treated as a
			// sequence: a three-item list adds three rows, while other objects add one row. A
			// string also has GetEnumerator and is enumerated per character.
			MethodInfo mi = result.GetType().GetMethod(ServiceLookupResource.GetEnumerator);

			if (mi != null)
			{
				enumerator = (IEnumerator)mi.Invoke(result, null);
			}

			if (enumerator != null)
			{
				while (enumerator.MoveNext())
				{
					dt.Rows.Add(Properties.BindDataRowToSource(enumerator.Current, dt.NewRow()));
				}

				dt.AcceptChanges();
			}
			else
			{
				dt.Rows.Add(Properties.BindDataRowToSource(result, dt.NewRow()));
				dt.AcceptChanges();
			}
		}

		public override int GetHashCode()
		{
			// Hashes the name alone, case-insensitively. Equals ignores the version when either
			// side lacks one, so the version cannot take part in the hash code.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Name ?? string.Empty);
		}

		public override bool Equals(object obj)
		{
			ServiceObject so = obj as ServiceObject;

			if (so != null)
			{
				// When either side lacks a version, only names are compared. So "Customer" version
				// "1" equals "customer" with no version, but not "Customer" version "2". A string
				// argument is compared with Name, and anything else falls back to reference
				// equality.
				if (string.IsNullOrEmpty(this.Version) || string.IsNullOrEmpty(so.Version))
				{
					return string.Equals(this.Name, so.Name, StringComparison.OrdinalIgnoreCase);
				}
				else
				{
					return string.Equals(this.Name, so.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(this.Version, so.Version, StringComparison.OrdinalIgnoreCase);
				}
			}

			string name = obj as string;

			if (name != null)
			{
				return string.Equals(this.Name, name, StringComparison.OrdinalIgnoreCase);
			}

			return base.Equals(obj);
		}

		internal virtual ServiceObject DeepClone(ServiceObjects parent)
		{
			return new ServiceObject(this, parent);
		}
					
		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			// Only an object element is read. An empty element with no attributes is skipped
			// without changing this object, and attributes are read before the start tag is
			// consumed.
			if (reader.IsStartElement(ServiceLookupResource.Object))
			{
				if (!reader.IsEmptyElement || reader.AttributeCount > 0)
				{
					Name = reader.GetAttribute(ServiceLookupResource.Name);
					Type = reader.GetAttribute(ServiceLookupResource.Type);
					Version = reader.GetAttribute(ServiceLookupResource.Version);
					// Only the exact text "true" sets Active; any other value or a missing
					// attribute gives false.
					Active = reader.GetAttribute(ServiceLookupResource.Active) == "true" ? true : false;

					// For a self-closing element with attributes, the reader stays on the element,
					// so every child check below fails. MetaData, Properties and Methods become
					// null, and the final Skip consumes the element.
					if (!reader.IsEmptyElement)
					{
						reader.ReadStartElement();
					}

					if (reader.IsStartElement(ServiceLookupResource.MetaData))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData >();
						MetaData = (MetaData)serializer.Deserialize(reader);
					}
					else
					{
						MetaData = null;
					}
						
					if (reader.IsStartElement(ServiceLookupResource.Properties))
					{
                        Type classType = null;
                        // An optional class attribute names a subclass to deserialize.
                        // Type.GetType with throwOnError false returns null for a name it cannot
                        // resolve, and the base Properties serializer is used instead.
                        string typeName = reader.GetAttribute(ServiceLookupResource.Class);
						if (typeName != null) {
							classType = System.Type.GetType(typeName, false);
						}

                        XmlSerializer serializer = SerializerCache.Instance.GetSerializer(classType == null ? typeof(Properties).TypeHandle : classType.TypeHandle);
						Properties = (Properties)serializer.Deserialize(reader);
					}
					else
					{
						Properties = null;
					}

					if (reader.IsStartElement(ServiceLookupResource.Methods))
					{
                        Type classType = null;
						string typeName = reader.GetAttribute(ServiceLookupResource.Class);
						if (typeName != null) {
							classType = System.Type.GetType(typeName, false);
						}

                        XmlSerializer serializer = SerializerCache.Instance.GetSerializer(classType == null ? typeof(Methods).TypeHandle : classType.TypeHandle);
						Methods = (Methods)serializer.Deserialize(reader);
					}
					else
					{
						Methods = null;
					}

					// Unlike the other children, a missing associations element leaves the current
					// field unchanged.
					if (reader.IsStartElement(ServiceLookupResource.Associations))
					{
						XmlSerializer serializer = SerializerCache.Instance.GetSerializer(typeof(Associations).TypeHandle);
						_associations = (Associations)serializer.Deserialize(reader);
					}

					// After the children, a non-empty element leaves the reader on its end tag,
					// which ReadEndElement consumes.
					if (!reader.IsEmptyElement)
					{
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
		}

		public void WriteXml(XmlWriter writer)
		{
			Type serviceObjectType = GetType();
			if (serviceObjectType != typeof(ServiceObject))
			{
				writer.WriteAttributeString(ServiceLookupResource.Class, serviceObjectType.AssemblyQualifiedName);
			}
			
			// Attributes precede child elements because the root element is already open. Type and
			// Version are written only when set, and Active as the "true" or "false" text ReadXml
			// expects.
			writer.WriteAttributeString(ServiceLookupResource.Name, Name);
			if (Type != null) writer.WriteAttributeString(ServiceLookupResource.Type, Type);
			if (Version != null) writer.WriteAttributeString(ServiceLookupResource.Version, Version);
			writer.WriteAttributeString(ServiceLookupResource.Active, Active ? "true" : "false");

			if (MetaData != null)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<MetaData>();
				serializer.Serialize(writer, MetaData);
			}

			if (Properties != null)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<Properties>();
				serializer.Serialize(writer, Properties);
			}

			if (Methods != null)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<Methods>();
				serializer.Serialize(writer, Methods);
			}

			// Uses the field rather than the property, so writing never creates an associations
			// collection, and leaves out an empty one.
			if (_associations != null && _associations.Count > 0)
			{
				XmlSerializer serializer = SerializerCache.Instance.GetSerializer<Associations>();
				serializer.Serialize(writer, _associations);
			}
		}

		#endregion
		
		internal void WriteData(BinaryWriter writer)
		{
			// The binary layout has no names or counts: property values in collection order, then
			// for each method its parameter values, a filter flag and, when set, the filter
			// string. Two properties and one method with one parameter and filter "x" give
			// property, property, parameter, true, "x".
			foreach (Property prop in Properties)
			{
				prop.WriteData(writer);
			}

			foreach (Method method in Methods)
			{
				foreach (MethodParameter param in method.MethodParameters)
				{
					param.WriteData(writer);
				}

				bool hasFilter = true;
				if (method.Filter == null)
					hasFilter = false;

				writer.Write(hasFilter); //specify whether the method has filter

				if (hasFilter) //if yes, write filter
					writer.Write(method.Filter);
			}
		}

		internal void ReadData(BinaryReader reader)
		{
			// Walks the same collections in the same order as WriteData, so both sides must
			// describe identical properties and methods.
			foreach (Property prop in Properties)
			{
				prop.ReadData(reader);
			}

			foreach (Method method in Methods)
			{
				foreach (MethodParameter param in method.MethodParameters)
				{
					param.ReadData(reader);
				}
			   
			   //check if method has filter - read 
				if(reader.ReadBoolean())
					method.Filter = reader.ReadString();
			}

		}

	}
}
