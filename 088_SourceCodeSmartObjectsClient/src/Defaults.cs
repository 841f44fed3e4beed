using System;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml;
using SourceCode.SmartObjects.Client.BaseClasses;
using SourceCode.SmartObjects.Client.Properties;
using SourceCode.SmartObjects;
using SourceCode.Serialization;

namespace SourceCode.SmartObjects.Client
{
    /// <summary>
    /// The defaults class.
    /// </summary>
    public class Defaults : BaseContainer
    {
        /// <summary>
        /// Created in the constructor and replaced in each clone, so it is never null after
        /// construction.
        /// </summary>
        DefaultMethodCollection _defaultMethods;

        /// <summary>
        /// Initializes a new instance of the <see cref="Defaults"/> class.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        public Defaults(SmartObject smartObject)
            : this()
        {
            // The chained constructor has already built the collection before the container is
            // set.
            Container = smartObject;
        }

        public Defaults()
        {
            _defaultMethods = new DefaultMethodCollection(this);
        }

        /// <summary>
        /// Gets the default methods.
        /// </summary>
        /// <value>The default methods.</value>
        public DefaultMethodCollection DefaultMethods
        {
            get
            {
                return _defaultMethods;
            }
        }

        /// <summary>
        /// Gets the smart object.
        /// </summary>
        /// <value>The smart object.</value>
        public SmartObject SmartObject
        {
            get
            {
                if (Container != null)
                {
                    return Container as SmartObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the list of contained items. 
        /// </summary>
        /// <value>The contained list.</value>
        protected internal override System.Collections.IEnumerable ContainedList
        {
            // Defaults belongs to no sibling list, so it returns null.
            get { return null; }
        }

        /// <summary>
        /// Adds the default method.
        /// </summary>
        /// <param name="defaultMethodType">Type of the default method.</param>
        /// <param name="smartMethod">The smart method.</param>
        /// <returns></returns>
        internal int AddDefaultMethod(DefaultsMethodType defaultMethodType, SmartMethodBase smartMethod)
        {
            // Only read and list methods may be defaults.
            if ((smartMethod.Type != MethodType.read) && (smartMethod.Type != MethodType.list))
            {
                throw (new System.Exception(Resources.ErrorDefaultNotTypeListOrRead));
            }
            // List and Report defaults require a list method.
            if ((defaultMethodType == DefaultsMethodType.List) || (defaultMethodType == DefaultsMethodType.Report))
            {
                if (smartMethod.Type != MethodType.list)
                {
                    throw (new System.Exception(Resources.ErrorImcompatibleMethodTypes));
                }
            }
            // A Create default requires a read method.
            if ((defaultMethodType == DefaultsMethodType.Create) && (smartMethod.Type != MethodType.read))
            {
                throw (new System.Exception(Resources.ErrorImcompatibleMethodTypes));
            }
            DefaultMethod newDefaultMethod = new DefaultMethod();
            newDefaultMethod.Name = defaultMethodType.ToString();
            newDefaultMethod.Type = defaultMethodType;
            newDefaultMethod.Method = smartMethod;

            // Replaces any existing default of the same type and returns its index.
            return _defaultMethods.Add(newDefaultMethod);
        }

        internal void RemoveDefaultMethod(DefaultMethod defaultMethod)
        {
            _defaultMethods.Remove(defaultMethod);
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        internal void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("methods");

            // Default methods are written in collection order.
            for (int i = 0; i < _defaultMethods.Count; i++)
            {
                _defaultMethods[i].WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            if (_defaultMethods != null)
                _defaultMethods.Dispose();
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <returns></returns>
        public override object DeepClone()
        {
            // The new collection is owned by the clone, so added items see the clone as their
            // container.
            Defaults newDefaults = MemberwiseClone() as Defaults;
            newDefaults._defaultMethods = new DefaultMethodCollection(newDefaults);
            foreach (DefaultMethod defaultMethod in DefaultMethods)
            {
                // Each item is cloned while still attached to the original, so its method is
                // resolved against the original smart object.
                newDefaults.DefaultMethods.Add(defaultMethod.DeepClone() as DefaultMethod);
            }
            return newDefaults;
        }

        /// <summary>
        /// Deeps the clone.
        /// </summary>
        /// <param name="smartObject">The smart object.</param>
        /// <returns></returns>
        internal Defaults DeepClone(SmartObject smartObject)
        {
            Defaults newDefaults = MemberwiseClone() as Defaults;
            // The container is set before the collection is built, so the clone belongs to the new
            // smart object.
            newDefaults.Container = smartObject;
            newDefaults._defaultMethods = new DefaultMethodCollection(newDefaults);
            foreach (DefaultMethod defaultMethod in DefaultMethods)
            {
                // Items are still cloned from the originals, so their methods come from the
                // original owner rather than smartObject.
                newDefaults.DefaultMethods.Add(defaultMethod.DeepClone() as DefaultMethod);
            }
            return newDefaults;
        }
    }
}
