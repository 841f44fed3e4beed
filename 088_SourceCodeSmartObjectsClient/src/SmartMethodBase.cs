/*
 * Represents one method of a SmartObject: its name, method type, transaction type, metadata,
 * parameters, and three reference lists (required, input, return) whose entries are either the
 * parent SmartObject's properties or this method's own parameters. LoadInstance and SaveInstance
 * read and write the same ArchiveX sequence, and WriteXml emits the same data as an XML element.
 * The archive stores reference-list entries only as a name plus a type string, so loading needs
 * the parent's Properties to be filled already and reads parameters before the lists that point to
 * them. GetClone and ListClone copy a method and re-resolve its references by name against another
 * property set. SelectReturnPropertyCollection is a lazily created list that only accepts
 * properties of the method's own SmartObject.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.SmartObjects.Client.BaseClasses;
using System.Collections;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Client
{
    [Serializable]
    public abstract class SmartMethodBase : BaseContainer, IDisposable
    {
        /// <summary>
        /// Owning SmartObject, used by LoadInstance, GetProperty and
        /// SelectReturnPropertyCollection.Add to resolve and check properties; it is only replaced
        /// when GetClone rebinds a copy.
        /// </summary>
        private SmartObject _parentSmartObject;
        /// <summary>
        /// Stays null until SelectReturnProperties is first read, so Dispose has to test for null
        /// before disposing it.
        /// </summary>
        private SelectReturnPropertyCollection<SmartMethodBase, SmartProperty> _selectReturnProperties;
        private MethodType _type;
        private TransactionType _transactionType;
        private MetaData _metaData;
        protected SmartParameterCollection _parameters;
        /// <summary>
        /// The required, input and return lists hold SmartProperty or SmartParameter entries looked
        /// up by name; SaveInstance writes only each entry's name and runtime type name.
        /// </summary>
        protected PropertyReferenceCollection _requiredProperties;
        protected PropertyReferenceCollection _inputProperties;
        protected PropertyReferenceCollection _returnProperties;
        /// <summary>
        /// Starts as String.Empty, so Name is not null before LoadInstance or the internal setter
        /// assigns it.
        /// </summary>
        private string _name = String.Empty;

        /// <summary>
        /// Implemented by derived types to copy this method for another SmartObject; GetClone below
        /// does the shared rebinding work.
        /// </summary>
        internal abstract SmartMethodBase DeepClone(SmartObject parentObject);

        //constuctors

        internal SmartMethodBase(SmartObject parentSmartObject)
        {
            _parentSmartObject = parentSmartObject;
            _metaData = new MetaData();
            // The parameter collection is given this method as its owner; the select-return
            // collection is deliberately not created here.
            _parameters = new SmartParameterCollection(this);
            _requiredProperties = new PropertyReferenceCollection();
            _inputProperties = new PropertyReferenceCollection();
            _returnProperties = new PropertyReferenceCollection();
        }

        //public properties

        public String Name
        {
            get { return _name; }
            internal set { _name = value; }
        }

        public MethodType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        public TransactionType Transaction
        {
            get { return _transactionType; }
            internal set { _transactionType = value; }
        }

        public MetaData Metadata
        {
            get { return _metaData; }
            internal set { _metaData = value; }
        }

        public PropertyReferenceCollection RequiredProperties
        {
            get { return _requiredProperties; }
            internal set { _requiredProperties = value; }
        }

        public SmartParameterCollection Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public PropertyReferenceCollection InputProperties
        {
            get { return _inputProperties; }
            internal set { _inputProperties = value; }
        }

        public PropertyReferenceCollection ReturnProperties
        {
            get { return _returnProperties; }
            internal set { _returnProperties = value; }
        }

        public SmartObject ParentObject
        {
            get
            {
                return _parentSmartObject;
            }
        }

        public SelectReturnPropertyCollection<SmartMethodBase, SmartProperty> SelectReturnProperties
        {
            get
            {
                //Ensure the SelectReturnProperties is initialized
                if (_selectReturnProperties == null)
                {
                    // Lazy creation means reading this property always yields a usable collection,
                    // even on a method that was never loaded.
                    _selectReturnProperties = new SelectReturnPropertyCollection<SmartMethodBase, SmartProperty>(this);
                }
                
                return _selectReturnProperties;
            }
        }
        
        //methods

        public override String ToString()
        {
            // Shows the metadata's display name rather than Name.
            return _metaData.DisplayName;
        }

        public override void Dispose()
        {
            // Clears the name, then disposes every owned collection that is not null. Disposing
            // _selectReturnProperties also disposes each SmartProperty in it, and those properties
            // belong to the parent SmartObject.
            _name = String.Empty;

            if (this._selectReturnProperties != null)
                this._selectReturnProperties.Dispose();
            if (this._metaData != null)
                this._metaData.Dispose();
            if (this._parameters != null)
                this._parameters.Dispose();
            if (this._requiredProperties != null)
                this._requiredProperties.Dispose();
            if (this._inputProperties != null)
                this._inputProperties.Dispose();
            if (this._returnProperties != null)
                this._returnProperties.Dispose();
        }

        
        /// <summary>
        /// Must read fields in exactly the order SaveInstance writes them: three strings, metadata,
        /// then four counted blocks. Enum.Parse ignores case but throws ArgumentException for a
        /// name that is not a member.
        /// </summary>
        protected internal virtual void LoadInstance(ArchiveX ax)
        {
            Int64 iter = 0;
            Int64 cnt = 0;
 	        _name = ax.GetString();
            _type = (MethodType)Enum.Parse(typeof(MethodType),ax.GetString(),true);
            _transactionType = (TransactionType)Enum.Parse(typeof(TransactionType),ax.GetString(),true);
            _metaData.LoadInstance(ax);

            // Parameters block. They are loaded before the reference blocks because those blocks
            // resolve parameter names through _parameters. A count of zero or less skips the loop.
            cnt = ax.GetInt64();
            if (cnt > 0)
            {
                for (iter = 0; iter < cnt; iter++)
                {
                    SmartParameter param = new SmartParameter();
                    param.LoadInstance(ax);
                    _parameters.Add(param);
                }
            }

            cnt = ax.GetInt64();
            if (cnt > 0)
            {
                for (iter = 0; iter < cnt; iter++)
                {
                    // Each entry is a name followed by a type string. The type string is read
                    // inside the if condition, so exactly two strings are consumed per entry
                    // whichever branch runs, and the stream stays aligned.
                    String key = ax.GetString();
                    // If the stored type name equals SmartParameter's full type name, the name is
                    // searched among the loaded parameters; otherwise it is searched among the
                    // parent's properties. A name found in neither is skipped silently.
                    if (ax.GetString() == typeof(SmartParameter).ToString())
                    {
                        int index = _parameters.GetIndexByName(key);
                        if (index != -1)
                        {
                            _requiredProperties.Add(_parameters[index]);
                        }
                    }
                    else
                    {
                        int index = this.ParentObject.Properties.GetIndexbyName(key);
                        if (index != -1)
                        {
                            _requiredProperties.Add(this.ParentObject.Properties[index]);
                        }
                    }
                }
            }

            // Input block, with the same two-string entries and the same parameter-or-property
            // resolution as the required block.
            cnt = ax.GetInt64();
            if (cnt > 0)
            {
                for (iter = 0; iter < cnt; iter++)
                {
                    String key = ax.GetString();
                    if (ax.GetString() == typeof(SmartParameter).ToString())
                    {
                        int index = this._parameters.GetIndexByName(key);
                        if (index != -1)
                        {
                            _inputProperties.Add((Parameters[index]));
                        }
                    }
                    else
                    {
                        int index = this.ParentObject.Properties.GetIndexbyName(key);
                        if (index != -1)
                        {
                            _inputProperties.Add(this.ParentObject.Properties[index]);
                        }
                    }
                }
            }

            // Return block. The stored type string is read and discarded, and only the parent's
            // properties are searched, so a parameter name here is kept only if a parent property
            // has the same name.
            cnt = ax.GetInt64();
            if (cnt > 0)
            {
                for (iter = 0; iter < cnt; iter++)
                {
                    String key = ax.GetString();
                    ax.GetString();
                    if (this.ParentObject.Properties.GetIndexbyName(key) != -1)
                    {
                        _returnProperties.Add(_parentSmartObject.Properties[key]);
                    }
                }
            }
        }

        /// <summary>
        /// Writes name, type and transaction as strings, then metadata, then four blocks that each
        /// start with an Int64 count. A count is written even when it is zero, so LoadInstance
        /// always finds one.
        /// </summary>
        protected internal virtual void SaveInstance(ArchiveX ax)
        {
            ax.AddString(this._name);
            // Enum values are stored as their names, which LoadInstance parses back without regard
            // to case.
            ax.AddString(this._type.ToString());
            ax.AddString(this._transactionType.ToString());
            this._metaData.SaveInstance(ax);
            ax.AddInt64(this.Parameters.Count);
            if(this._parameters.Count > 0)
            {
                for (int index = 0; index < _parameters.Count; index++)
                {
                    this._parameters[index].SaveInstance(ax);
                }
            }

            // Each reference entry is written as its name and then GetType().ToString().
            // LoadInstance compares that string exactly with typeof(SmartParameter).ToString(), so
            // only an entry whose runtime type is exactly SmartParameter is reloaded from the
            // parameters.
            ax.AddInt64(this._requiredProperties.Count);
            if (this._requiredProperties.Count > 0)
            {
                for (int index = 0; index < _requiredProperties.Count; index++)
                {
                    //Write the property name:
                    ax.AddString(_requiredProperties[index].Name);
                    //Write the Type (As string):
                    ax.AddString(_requiredProperties[index].GetType().ToString());
                }
            }

            ax.AddInt64(this._inputProperties.Count);
            if (this.InputProperties.Count > 0)
            {
                for (int index = 0; index < InputProperties.Count; index++)
                {
                    //Write the property name:
                    ax.AddString(_inputProperties[index].Name);
                    //Write the Type (As string):
                    ax.AddString(_inputProperties[index].GetType().ToString());
                }
            }

            ax.AddInt64(this._returnProperties.Count);
            if (this.ReturnProperties.Count > 0)
            {
                for (int index = 0; index < _returnProperties.Count; index++)
                {
                    //Write the property name:
                    ax.AddString(_returnProperties[index].Name);
                    //Write the Type (As string):
                    ax.AddString(_returnProperties[index].GetType().ToString());
                }
            }
        }

        /// <summary>
        /// Writes one &lt;method&gt; element with lower-cased type and transaction attributes,
        /// followed by metadata and then parameters, requiredproperties, input and returnproperties
        /// children. These children are written even when empty. Unlike the archive, the reference
        /// lists carry only names.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("method");
            writer.WriteAttributeString("name", this._name);
            writer.WriteAttributeString("type", this._type.ToString().ToLowerInvariant());
            writer.WriteAttributeString("transaction", this._transactionType.ToString().ToLowerInvariant());

            this._metaData.WriteXml(writer);

            int index = 0;
            writer.WriteStartElement("parameters");
            for (index = 0; index < _parameters.Count; index++)
            {
                this._parameters[index].WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("requiredproperties");
            GetPropsCollectionXML(writer, _requiredProperties);
            writer.WriteEndElement();

            writer.WriteStartElement("input");
            GetPropsCollectionXML(writer, _inputProperties);
            writer.WriteEndElement();

            writer.WriteStartElement("returnproperties");
            GetPropsCollectionXML(writer, _returnProperties);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one empty &lt;property name="..."/&gt; element for each entry, in list order.
        /// </summary>
        private void GetPropsCollectionXML(XmlWriter writer, PropertyReferenceCollection collection)
        {
            int index = 0;
            for (index = 0; index < collection.Count; index++)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("name", collection[index].Name);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares parameters, metadata, parent and
        /// select-return collection with this method. Only the three reference lists are replaced,
        /// rebuilt through RecreateReferences against the properties of propertiesSmartMethod's
        /// parent object.
        /// </summary>
        internal SmartMethodBase ListClone(SmartMethodBase propertiesSmartMethod)
        {
            SmartMethodBase smartMethod = (SmartMethodBase)this.MemberwiseClone();
            smartMethod.RequiredProperties = new PropertyReferenceCollection();
            smartMethod.InputProperties = new PropertyReferenceCollection();
            smartMethod.ReturnProperties = new PropertyReferenceCollection();

            SmartPropertyCollection smartProperties = propertiesSmartMethod.ParentObject.Properties;
            smartMethod.RequiredProperties.RecreateReferences(smartProperties, smartMethod, this.RequiredProperties);
            smartMethod.InputProperties.RecreateReferences(smartProperties, smartMethod, this.InputProperties);
            smartMethod.ReturnProperties.RecreateReferences(smartProperties, smartMethod, this.ReturnProperties);
            return smartMethod;
        }

        /// <summary>
        /// Produces a copy bound to smartObject. Container and parent are switched first, because
        /// GetProperty and SelectReturnPropertyCollection.Add on the copy both read ParentObject.
        /// </summary>
        protected SmartMethodBase GetClone(SmartObject smartObject)
        {
            SmartMethodBase smartMethod = (SmartMethodBase)this.MemberwiseClone();
            smartMethod.Container = smartObject;
            smartMethod._parentSmartObject = smartObject;

            //Create Copy of Parameters Collection, changing SmartMethod Container
            smartMethod._parameters = new SmartParameterCollection(smartMethod);
            // Parameters are deep-cloned before the reference lists are rebuilt. GetProperty falls
            // back to smartMethod.Parameters, so this order makes parameter references point at
            // the cloned parameters instead of the originals.
            foreach (SmartParameter param in this.Parameters)
            {
                smartMethod.Parameters.Add((SmartParameter)param.DeepClone());
            }

            smartMethod._inputProperties = new PropertyReferenceCollection();
            foreach (SmartProperty smartProperty in this.InputProperties)
            {
                // Each name is re-resolved on the new SmartObject first and then on the cloned
                // parameters. A name found in neither makes GetProperty return null, and that null
                // is passed to Add.
                smartMethod.InputProperties.Add(smartMethod.GetProperty(smartProperty.Name));
            }

            smartMethod._returnProperties = new PropertyReferenceCollection();
            foreach (SmartProperty smartProperty in this.ReturnProperties)
            {
                smartMethod.ReturnProperties.Add(smartMethod.GetProperty(smartProperty.Name));
            }

            smartMethod._requiredProperties = new PropertyReferenceCollection();
            foreach (SmartProperty smartProperty in this.RequiredProperties)
            {
                smartMethod.RequiredProperties.Add(smartMethod.GetProperty(smartProperty.Name));
            }

            // Reading this.SelectReturnProperties in the loop creates the original's collection if
            // it did not exist. Add on the new collection throws unless each resolved property's
            // SmartObject is the copy's ParentObject.
            smartMethod._selectReturnProperties = new SelectReturnPropertyCollection<SmartMethodBase, SmartProperty>(smartMethod);
            foreach (SmartProperty smartProperty in this.SelectReturnProperties)
            {
                smartMethod.SelectReturnProperties.Add(smartMethod.GetProperty(smartProperty.Name));
            }

            //Clone MetaData
            if (Metadata != null)
            {
                // Without this deep clone the copy would keep sharing the original's MetaData
                // instance through MemberwiseClone.
                smartMethod._metaData = (MetaData)this.Metadata.DeepClone();
            }

            return smartMethod;
        }

        /// <summary>
        /// Gets a property by name. Searches first in the Properties of the Parent SmartObject, and then in the SmartParameters of the
        /// SmartMethod
        /// </summary>
        /// <param name="systemName">Name of the Property/Parameter</param>
        protected SmartProperty GetProperty(String systemName)
        {
            int index = 0;
            // Parent properties are searched first, so a parameter with the same name as a
            // property is shadowed. With both a property and a parameter named "Id", the property
            // is returned.
            index = this.ParentObject.Properties.GetIndexbyName(systemName);
            if (index != -1)
                return this.ParentObject.Properties[index];

            index = this.Parameters.GetIndexByName(systemName);
            // The name indexer is used only after the index check confirms the parameter exists.
            if (index != -1)
                return this.Parameters[systemName];

            return null;
        }
    }

    /// <summary>
    /// Untyped CollectionBase list with typed, name-based access. Names are matched without regard
    /// to case. Add is the only member that checks an item belongs to the owning method's
    /// SmartObject.
    /// </summary>
    public class SelectReturnPropertyCollection<TParent, TItem> : CollectionBase, IDisposable where TParent : SmartMethodBase where TItem : SmartProperty
    {
        private TParent _parent;

        internal SelectReturnPropertyCollection(TParent parent)
        {
            _parent = parent;
        }

        public TItem this[int index]
        {
            get
            {
                // The cast to TItem throws InvalidCastException if an entry is not a TItem. The
                // int setter stores values directly and skips Add's SmartObject check.
                return (TItem)InnerList[index];
            }
            set
            {
                InnerList[index] = value;
            }
        }

        public TItem this[String sysname]
        {
            get
            {
                // A missing name throws KeyNotFoundException from the getter. The setter has no
                // such check, so for a missing name it indexes InnerList at -1, which ArrayList
                // rejects with ArgumentOutOfRangeException.
                int index = this.GetItemIndexByName(sysname);
                if (index == -1)
                {
                    throw new System.Collections.Generic.KeyNotFoundException("Item could not be found in the collection.");
                }
                return (TItem)InnerList[index];
            }
            set
            {
                InnerList[this.GetItemIndexByName(sysname)] = value;
            }
        }

        public int Add(SmartProperty item)
        {
            // Rejects a property from any other SmartObject by throwing a plain Exception. A null
            // item fails when its SmartObject is read.
            if (item.SmartObject != _parent.ParentObject)
            {
                throw new Exception("Can only add SmartProperty objects that belong to the same SmartObject as the SmartMethodBase object.");
            }
            return InnerList.Add(item);
        }

        public void Remove(SmartProperty item)
        {
            // Removes the first matching entry; ArrayList.Remove does nothing when the item is
            // absent.
            InnerList.Remove(item);
        }

        protected int GetItemIndexByName(String name)
        {
            int index = -1;
            // Linear scan that returns the first case-insensitive match, or -1; "ID" matches an
            // item named "Id".
            for (int indexIter = 0; indexIter < this.Count; indexIter++)
            {
                if (String.Compare(((TItem)InnerList[indexIter]).Name, name, true) == 0)
                {
                    index = indexIter;
                    break;
                }
            }
            return index;
        }

        #region " IDisposable Members "

        /// <summary>
        /// Called to dispose of the structures held.
        /// </summary>
        public void Dispose()
        {
            foreach (TItem prop in this)
            {
                // Disposes each held property but leaves the entries in the list.
                prop.Dispose();
            }
        }
        #endregion
    }
}
