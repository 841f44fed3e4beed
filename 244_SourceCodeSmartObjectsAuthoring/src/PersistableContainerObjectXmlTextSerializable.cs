/*
 * Base class for authoring objects that persist in two ways: through ISerializationInfo
 * (OnSave/OnLoad, driven by SerializationInfoProvider in Export, Import and Clone) and through XML
 * text read and written by WriteXml/ReadXml, which subclasses supply. It holds the shared Name and
 * a ValidationResult that is created when first needed. Subclasses call WriteXmlAttributes and
 * ReadXmlAttributes from their own XML methods to carry the validation attributes on their
 * element. ToString, DisplayName and CompareTo use the metadata display name when the subclass
 * implements IMetadata and fall back to Name otherwise. Clone copies state by saving into a memory
 * stream and loading that into a new instance.
 */
using System.IO;
using System.Collections;
using System.Xml;
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	public abstract class PersistableContainerObjectXmlTextSerializable : PersistableContainerObject, IXmlTextSerialization, System.IComparable
	{
		/// <summary>
		/// Starts as an empty string, so OnSave writes no Name property for an object that was
		/// never named.
		/// </summary>
		protected string _name;
		/// <summary>
		/// Created on first use, either by the ValidationResult property or by ReadXmlAttributes;
		/// while it is null, WriteXmlAttributes writes no validation attributes.
		/// </summary>
		private ValidationResult _validationResult = null;

		public abstract void WriteXml(XmlTextWriter writer);
		public abstract void ReadXml(XmlTextReader reader);
		
		public PersistableContainerObjectXmlTextSerializable()
		{
			_name = string.Empty;
		}

		#region IPersistableObject
		protected override void Dispose(bool disposing)
		{
			// Returns early once disposed, so a repeated Dispose does not reach base.Dispose
			// again.
			if(base.IsDisposed)	return;
			

			_name = null;

			base.Dispose (disposing);
		}
		#endregion

		#region Web Designer Properties
		public virtual string Name
		{
			get {return _name;}
			set {OnNotifyPropertyChanged("Name", ref _name, value);}
		}

		public virtual ValidationResult ValidationResult
		{
			get
			{
				// Throws after disposal rather than creating a result for a disposed object;
				// otherwise it creates the result once and returns the same instance on every
				// later read.
				if(IsDisposed) throw new System.ObjectDisposedException(GetType().FullName);

				if(_validationResult==null)
				{
					_validationResult = new ValidationResult(this);
				}
				return _validationResult;
			}
		}
		#endregion
		#region Contained List Property
		protected override IEnumerable ContainedList
		{
			get {return null;}
		}
		#endregion
		#region Internal Methods
		protected virtual void WriteXmlAttributes(XmlWriter writer)
		{
			if(this.IsDisposed) throw new System.ObjectDisposedException(GetType().FullName);
			if(writer == null) throw new System.ArgumentNullException("writer");
			#region Validation result
			if(_validationResult!=null)
			{
				_validationResult.WriteXmlAttributes(writer);
			}
			#endregion
		}

		protected virtual bool ReadXmlAttributes(XmlReader reader)
		{
			if(this.IsDisposed) throw new System.ObjectDisposedException(GetType().FullName);
			if(reader == null) throw new System.ArgumentNullException("reader");

			bool found = false;

			#region ValidationResult
			// Each of the two attributes is passed to the validation result while the reader sits
			// on that attribute, and the result is created only if at least one attribute is
			// present. Returns true if either attribute was found and false for an element that
			// has neither.
			if(reader.MoveToAttribute("ValidationStatus"))
			{
				if(_validationResult == null)
					_validationResult = new ValidationResult(this);

				_validationResult.ReadXmlAttribute(reader);
				found = true;
			}
			if(reader.MoveToAttribute("ValidationMessages"))
			{
				if(_validationResult == null)
					_validationResult = new ValidationResult(this);

				_validationResult.ReadXmlAttribute(reader);
				found = true;
			}
			#endregion	
			return found;
		}
		#endregion

		#region IxmlPersistance
		/// <summary>
		/// Export XML to stream passed in.
		/// Calls SerializationInfoProvider. 
		/// </summary>
		/// <param name="persistedStream"></param>
		public void Export(System.IO.Stream persistedStream)
		{
			SerializationInfoProvider sip = new SerializationInfoProvider();
			sip.Save(this,persistedStream);
		}

		/// <summary>
		/// Imports XML in stream.
		/// Calls SerializationInfoProvider.
		/// </summary>
		/// <param name="persistedStream"></param>
		public void Import(System.IO.Stream persistedStream)
		{
			SerializationInfoProvider sip = new SerializationInfoProvider();
			sip.Load(this,persistedStream);
		}

		public System.Guid Guid
		{
			get{return base.Guid;}
			set{base.Guid = value;}
		}
		#endregion
		
		public override T Clone<T>()
		{
			// base.Clone supplies the new instance, and its state is then overwritten from this
			// object's serialized form.
			PersistableContainerObjectXmlTextSerializable obj = base.Clone<PersistableContainerObjectXmlTextSerializable>();
			using(MemoryStream stream = new MemoryStream())
			using(SerializationInfoProvider sip=new SerializationInfoProvider())
			{
				//Serialize the existing object to an XML Stream
				sip.Save(this,stream);
				// Save leaves the position at the end of the stream, so the stream must be rewound
				// before Load can read what was just written.
				stream.Seek(0,SeekOrigin.Begin);
				//Load the serialized stream into a new object
				sip.Load(obj,stream);
				//Assign a new GUID on the new object so it may be saved seperately
				obj.Guid = System.Guid.NewGuid();
				return (obj as T);
			}
		}

		#region IComparable members

		/// <summary>
		/// Added for comparing and listing metadata objects
		/// </summary>
		/// <param name="obj">The object to compare agains if it implments IMetaData</param>
		/// <returns></returns>
		public int CompareTo(object obj)
		{
			// Only objects of exactly the same runtime type can be compared; a subclass or
			// base-class instance throws InvalidCastException. Because the types match, obj is
			// IMetadata whenever this is. The comparison ignores case and uses the invariant
			// culture, so "alpha" sorts before "Beta".
			if (!obj.GetType().Equals(this.GetType()))
			{
				throw new System.InvalidCastException();
			}
			else
			{
				PersistableContainerObjectXmlTextSerializable xmlTextSeriazile = (PersistableContainerObjectXmlTextSerializable) obj;
				//The method is implemented solely because of wanting to sort hetrogenous collection (the new power object tree) on DisplayName
				//We check if we have a IMetaData obj and thus DisplayName if not we use the Name property
				if (this is IMetadata)
				{
					IMetadata objWithMetaData = (IMetadata)xmlTextSeriazile;
					IMetadata thisMetadata = (IMetadata)this;
					return CaseInsensitiveComparer.DefaultInvariant.Compare(thisMetadata.Metadata.DisplayName, objWithMetaData.Metadata.DisplayName);
				}
				else
					return CaseInsensitiveComparer.DefaultInvariant.Compare(this.Name, xmlTextSeriazile.Name);
			}
		}

		public override string ToString()
		{
			if(this is IMetadata && ((IMetadata)this).Metadata != null)
				return ((IMetadata)this).Metadata.DisplayName;
			else
				return this.Name;
		}

		/// <summary>
		/// The getter goes through ToString, so a subclass that overrides ToString also changes
		/// what DisplayName returns.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return this.ToString();
			}
			set
			{
				if(this is IMetadata && ((IMetadata)this).Metadata != null)
					((IMetadata)this).Metadata.DisplayName = value;
				else
					this.Name = value;
			}
		}

		#endregion

		#region internal methods
		internal void TriggerSave()
		{
			// The two flips leave Locked at its original value; all that happens is two passes
			// through the Locked setter.
			this.Locked = !this.Locked;
			this.Locked = !this.Locked;
		}

		internal void SetGuid(System.Guid guid)
		{
			base.Guid = guid;
		}

		#endregion

		#region SerializationInfoProvider
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);
			// Name is overwritten only when the content carries it, which matches OnSave skipping
			// an empty name.
			if(content.HasProperty("Name")) Name = content.GetPropertyAsString("Name");
			SetModified(false);
		}
		
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);
			if(!string.IsNullOrEmpty(_name))content.SetProperty("Name", _name);
			SetModified(false);
		}
		#endregion





		#region IXmlTextSerialization Members
		#region FromXml
		public void FromXml(string strXml)
		{
			XMLHelper.FromXml(this,strXml);
		}
		#endregion
		#region ToXml
		public void ToXml(System.IO.Stream stream)
		{
			// The stream must support seeking, because writing always starts at position 0
			// whatever the current position is.
			byte[] temp = XMLHelper.StrToByteArray(ToXml());
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			stream.Write(temp,0,temp.Length);
		}

		public virtual string ToXml()
		{
			return XMLHelper.ToXml(this);
		}
		#endregion
		#endregion
	}
}
