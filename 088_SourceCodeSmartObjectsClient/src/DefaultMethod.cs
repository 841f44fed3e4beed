using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.Properties;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The default method class.
    /// </summary>
    public class DefaultMethod : BaseContainer
    {
        /// <summary>
        /// The type decides the slot in the collection: DefaultMethodCollection keeps at most one
        /// entry per type.
        /// </summary>
        DefaultsMethodType _type;
        SmartMethodBase _method;
        /// <summary>
        /// Filled only by LoadInstance; entries built by Defaults.AddDefaultMethod leave it empty.
        /// </summary>
        string _methodName = string.Empty;
        /// <summary>
        /// Holds the type's name and serves as the XML element name and the lookup key in the
        /// collection.
        /// </summary>
        string _name = string.Empty;

        internal DefaultMethod()
        {
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
            internal set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public DefaultsMethodType Type
        {
            get
            {
                return _type;
            }
            internal set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Gets the method.
        /// </summary>
        /// <value>The method.</value>
        public SmartMethodBase Method
        {
            get
            {
                return _method;
            }
            internal set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Gets the defaults.
        /// </summary>
        /// <value>The defaults.</value>
        public Defaults Defaults
        {
            get
            {
                return Container as Defaults;
            }
        }

        /// <summary>
        /// Gets the name of the method.
        /// </summary>
        /// <value>The name of the method.</value>
        internal string MethodName
        {
            get
            {
                return _methodName;
            }
        }

        /// <summary>
        /// Gets the list of contained items. 
        /// </summary>
        /// <value>The contained list.</value>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            get 
            {
                // Without an owning Defaults there is no sibling list.
                if (Defaults != null)
                {
                    return Defaults.DefaultMethods;
                }

                return null;
            }
        }

        /// <summary>
        /// Saves the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void SaveInstance(ArchiveX ax)
        {
            ax.AddString(_name);
            ax.AddString(_type.ToString());
            // Throws if no method is set; callers must assign Method before saving.
            ax.AddString(_method.Name);
        }

        /// <summary>
        /// Loads the instance.
        /// </summary>
        /// <param name="ax">The ax.</param>
        internal void LoadInstance(ArchiveX ax)
        {
            _name = ax.GetString();
            // The type is parsed case-insensitively from the saved name.
            _type = (DefaultsMethodType)Enum.Parse(typeof(DefaultsMethodType), ax.GetString(), true);
            // Only the method name is restored here; Method stays unset until it is resolved
            // separately.
            _methodName = ax.GetString();
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteXml(XmlWriter writer)
        {
            // The element is named after the default's name, for example a List default becomes a
            // List element.
            writer.WriteStartElement(_name);
            // Writes the assigned method's name, or _methodName when no method is assigned.
            writer.WriteAttributeString("name", _method != null ? _method.Name : _methodName);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            _methodName = string.Empty;
            _name = string.Empty;

            // Disposing also disposes the referenced method, which the smart object may still
            // hold.
            if (_method != null)
                _method.Dispose();
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            DefaultMethod newDefaultMethod = MemberwiseClone() as DefaultMethod;
            // The method is looked up again by name on the owning smart object; otherwise the
            // clone shares the original reference.
            if (Defaults != null && Defaults.SmartObject != null && Method != null)
            {
                newDefaultMethod.Method = Defaults.SmartObject.GetMethod(Method.Name);
            }
            return newDefaultMethod;
        }
    }
}
