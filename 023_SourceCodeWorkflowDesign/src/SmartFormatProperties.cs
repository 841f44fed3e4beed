/*
 * Holds the design-time data for a SmartObject-based step in four name-keyed dictionaries (locals,
 * inputs, returns and general properties), each owned by this container, plus a flag for whether
 * returns may change. Each dictionary is created lazily by its getter. Save, load and clone go
 * through those getters and so work on empty sets when nothing was added. Dispose reads the fields
 * directly. OnSave and OnLoad use matching list names, and the flag is stored only when false.
 * GetRuntimeData writes locals, inputs and returns as an XML string, building each field value as
 * a separate fragment and sorting returns by index then name.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;

using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using System.Collections;
using SourceCode.Workflow.Authoring.IPC;
using SourceCode.Framework.Design;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;

namespace SourceCode.Workflow.Design
{
    #region SmartFormatProperties Class
    /// <summary>
    /// SmartFormatProperties class. Used to define the class to store all design time data/information for the designer.
    /// </summary>
    public class SmartFormatProperties : PersistableContainerObject
    {
        #region Declarations
        /// <summary>
        /// These fields stay null until their getter is first read, and Dispose sets them back to
        /// null.
        /// </summary>
        PersistableObjectDictionary<Input> _inputs;
        PersistableObjectDictionary<Return> _returns;
        PersistableObjectDictionary<Local> _locals;
        PersistableObjectDictionary<Property> _properties;
        /// <summary>
        /// The constructor sets this to true, and OnSave, OnLoad and Clone treat true as the
        /// default that need not be stored or copied.
        /// </summary>
        bool _allowReturnsChange;
        #endregion

        #region Constructors
        /// <summary>
        /// SmartFormatProperties constructor. Used to create an instance of the class.
        /// </summary>
        public SmartFormatProperties()
        {
            // Setting true here gives the default that OnLoad keeps when saved content has no
            // AllowReturnsChange entry.
            this.AllowReturnsChange = true;
        }
        #endregion

        #region Properties


        /// <summary>
        /// Gets the input property dictionary.
        /// </summary>
        public PersistableObjectDictionary<Input> Inputs
        {
            get
            {
                // The dictionary is created on first access with this object passed as its owner.
                // Later reads return the same instance until Dispose clears the field.
                if (_inputs == null)
                {
                    _inputs = new PersistableObjectDictionary<Input>(this);
                }

                return _inputs;
            }
        }

        /// <summary>
        /// Gets the output property dictionary.
        /// </summary>
        public PersistableObjectDictionary<Return> Returns
        {
            get
            {
                if (_returns == null)
                {
                    _returns = new PersistableObjectDictionary<Return>(this);
                }

                return _returns;
            }
        }

        /// <summary>
        /// Gets the local property dictionary.
        /// </summary>
        public PersistableObjectDictionary<Local> Locals
        {
            get
            {
                if (_locals == null)
                {
                    _locals = new PersistableObjectDictionary<Local>(this);
                }

                return _locals;
            }
        }

        public PersistableObjectDictionary<Property> Properties
        {
            get
            {
                // This uses the same lazy pattern as the other dictionaries. General properties
                // are saved, loaded and cloned, but GetRuntimeData does not write them.
                if (_properties == null) _properties = new PersistableObjectDictionary<Property>(this);
                return _properties;
            }
        }

        /// <summary>
        /// Gets or sets whether the current Returns of the associated SmartObject Method can change.
        /// </summary>
        public bool AllowReturnsChange
        {
            get { return _allowReturnsChange;}
            // The field is passed by reference to OnNotifyPropertyChanged, together with the
            // property name and new value, so the setter has no direct assignment of its own.
            set { OnNotifyPropertyChanged("AllowReturnsChange", ref _allowReturnsChange, value); }
        }
        #endregion

        #region Methods
        #region Persistance Methods
        /// <summary>
        /// Used to save all data/information.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            // Base data is saved first. The four lists follow under the same names that OnLoad
            // reads back. Reading the properties here creates any dictionary not yet used, so
            // every list is passed even when nothing was added to it.
            base.OnSave(content);

            content.SetListProperty("Locals", Locals);
            content.SetListProperty("Inputs", Inputs);
            content.SetListProperty("Returns", Returns);
            content.SetListProperty("Properties", Properties);

            // Only false is stored. A missing entry means true, which matches the constructor
            // default that OnLoad falls back to.
            if (_allowReturnsChange == false)
            {
                content.SetProperty("AllowReturnsChange", _allowReturnsChange);
            }
        }

        /// <summary>
        /// Used to make a deeper copy of all information.
        /// </summary>
        /// <typeparam name="T">The T.</typeparam>
        /// <returns>A new instance of the T with all data/information copyed.</returns>
        public override T Clone<T>()
        {
            // The base copy is made first. Each item is then cloned separately into the copy's
            // dictionaries, keyed by the item's Name.
            SmartFormatProperties sfp = base.Clone<SmartFormatProperties>();

            foreach (Local p in this.Locals.Values)
            {
                sfp.Locals.Add(p.Name, p.Clone<Local>());
            }

            //Clone the inputs
            foreach (Input p in this.Inputs.Values)
            {
                sfp.Inputs.Add(p.Name, p.Clone<Input>());
            }

            //Clone the outputs
            foreach (Return p in this.Returns.Values)
            {
                sfp.Returns.Add(p.Name, p.Clone<Return>());
            }

            //Clone the properties
            foreach (Property p in this.Properties.Values)
            {
                sfp.Properties.Add(p.Name, p.Clone<Property>());
            }

            // Only a false flag is copied. When the flag is true, the copy keeps whatever value
            // base.Clone gave it.
            if (_allowReturnsChange==false)
            {
               sfp.AllowReturnsChange = this._allowReturnsChange;
            }

            // The cast through object lets the result be returned as T. The as operator yields
            // null when a SmartFormatProperties cannot be converted to T.
            return (object)sfp as T;
        }

        /// <summary>
        /// Used to load all data/information.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Base data is loaded first. Each list is then read into the dictionary returned by
            // its getter, creating items through that dictionary type's GetInstanceHandler.
            base.OnLoad(content);

            content.GetListOfNonPublicPersitableObject("Locals", Locals, new CreateNonPublicInstance(PersistableObjectDictionary<Local>.GetInstanceHandler));
            content.GetListOfNonPublicPersitableObject("Inputs", Inputs, new CreateNonPublicInstance(PersistableObjectDictionary<Input>.GetInstanceHandler));
            content.GetListOfNonPublicPersitableObject("Returns", Returns, new CreateNonPublicInstance(PersistableObjectDictionary<Return>.GetInstanceHandler));
            content.GetListOfNonPublicPersitableObject("Properties", Properties, new CreateNonPublicInstance(PersistableObjectDictionary<Property>.GetInstanceHandler));
            
            // When the entry is absent, the constructor's true stays in place. This mirrors
            // OnSave, which omits the entry for true.
            if (content.HasProperty("AllowReturnsChange")) AllowReturnsChange = content.GetPropertyAsBoolean("AllowReturnsChange");
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                // This yields null when Container is null or does not implement IEnumerable.
                return (Container as IEnumerable);
            }
        }
        /// <summary>
        /// Used to remove the objects "in memory".
        /// </summary>
        /// <param name="disposing">True to dispose, otherwise false.</param>
        protected override void Dispose(bool disposing)
        {
            // A disposing call disposes only the dictionaries already created. Reading the
            // properties here instead would create new ones just to dispose them.
            if (disposing)
            {
                if (_inputs != null) _inputs.Dispose();
                if (_returns != null) _returns.Dispose();
                if (_locals != null) _locals.Dispose();
                if (_properties != null) _properties.Dispose();
            }

            // The fields are cleared whether or not disposing is true. A later read of Inputs,
            // Returns, Locals or Properties would build a new, empty dictionary.
            _inputs = null;
            _returns = null;
            _locals = null;
            _properties = null;
            base.Dispose(disposing);
        }
        #endregion

        #region Runtime

        /// <summary>
        /// Used to get all runtime data/information, including Locals, Inputs and Returns.
        /// </summary>
        /// <returns>XML as a string, containing the runtime data.</returns>
        public string GetRuntimeData()
        {
            // This gives locals, inputs and returns together in one Properties element.
            return GetRuntimeData(RuntimeDataOptions.All);
        }
        /// <summary>
        /// Options for SmartForm Activity to get the smart data.
        /// </summary>
        public enum RuntimeDataOptions
        {
            /// <summary>
            /// Returns all runtime data of Inputs, Returns and Locals.
            /// </summary>
            All = 0,
            /// <summary>
            /// Returns only Locals.
            /// </summary>
            Locals = 1,
            /// <summary>
            /// Returns only Inputs.
            /// </summary>
            Inputs = 2,
            /// <summary>
            /// Returns only Returns.
            /// </summary>
            Returns = 3
        }

        /// <summary>
        /// Used to get subsets of all runtime data/information, including Locals, Inputs and Returns.
        /// </summary>
        /// <param name="option">Runtime data option.</param>
        /// <returns>XML as a string, containing the runtime data.</returns>
        public string GetRuntimeData(RuntimeDataOptions option)
        {
            #region Set Defaults
            // Each flag selects one section of the output. All start off, so a value outside the
            // enum writes only an empty Properties element.
            bool localsAndProps = false;
            bool returns = false;
            bool inputs = false;
            #endregion

            #region Transform Option
            // For example, RuntimeDataOptions.Inputs sets only inputs, giving a Properties element
            // that holds a single Inputs element. Despite its name, localsAndProps adds only the
            // Locals section.
            switch (option)
            {
                case RuntimeDataOptions.All:
                    localsAndProps = true;
                    inputs = true;
                    returns = true;
                    break;
                case RuntimeDataOptions.Locals:
                    localsAndProps = true;
                    inputs = false;
                    returns = false;
                    break;
                case RuntimeDataOptions.Inputs:
                    localsAndProps = false;
                    inputs = true;
                    returns = false;
                    break;
                case RuntimeDataOptions.Returns:
                    localsAndProps = false;
                    inputs = false;
                    returns = true;
                    break;
            }
            #endregion

            #region Get Runtime Data

            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();

            try
            {
                settings.ConformanceLevel = ConformanceLevel.Auto;
                
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    writer.WriteStartElement("Properties");
                    // Write Locals
                    if (localsAndProps)
                    {
                        writer.WriteStartElement("Locals");
                        // Locals are written in the order their dictionary enumerates them. Each
                        // has a Name and a Value that wraps one Field fragment.
                        foreach (Local l in Locals.Values)
                        {
                            writer.WriteStartElement("Local");
                            writer.WriteElementString("Name", l.Name);
                            writer.WriteStartElement("Value");
                            // WriteRaw inserts the fragment from GetFieldRuntimeData without
                            // escaping, so its Field and PartData elements become real children of
                            // Value rather than text.
                            writer.WriteRaw(GetFieldRuntimeData(l.Value));
                            writer.WriteEndElement(); // Value
                            writer.WriteEndElement(); // Local
                        }
                        writer.WriteEndElement(); // Locals
                    }

                    // Write Inputs
                    if (inputs)
                    {
                        writer.WriteStartElement("Inputs");
                        // Unlike returns, inputs are not sorted here; they follow the dictionary's
                        // enumeration order.
                        foreach (Input i in Inputs.Values)
                        {
                            writer.WriteStartElement("Input");
                            writer.WriteElementString("Name", i.Name);
                            writer.WriteElementString("Type", i.Type);
                            writer.WriteElementString("IsList", i.IsList.ToString());
                            writer.WriteElementString("IsRequired", i.IsRequired.ToString());

                            writer.WriteStartElement("Values");

                            // Each value of the input adds its own Field element inside Values. An
                            // input with no values gives an empty Values element.
                            foreach (K2Field f in i.Values)
                            {
                                writer.WriteRaw(GetFieldRuntimeData(f));
                            }
                            writer.WriteEndElement(); // Values
                            writer.WriteEndElement(); // Input
                        }
                        writer.WriteEndElement(); // Inputs
                    }

                    // Write Returns
                    if (returns)
                    {
                        writer.WriteStartElement("Returns");

                        // Returns are written from a sorted copy, ordered by Index and then by
                        // Name ignoring case. The Returns dictionary itself is left unchanged.
                        List<Return> sortedReturns = Sort(Returns);
                        for (int i = 0; i < sortedReturns.Count; i++)
                        {
                            Return r = sortedReturns[i];
                            writer.WriteStartElement("Return");
                            writer.WriteElementString("Name", r.Name);
                            writer.WriteElementString("Type", r.Type);
                            writer.WriteStartElement("Value");
                            writer.WriteRaw(GetFieldRuntimeData(r.Value));
                            writer.WriteEndElement(); // Value
                            // Unlike inputs, returns write IsList and IsSelected after the Value
                            // element.
                            writer.WriteElementString("IsList", r.IsList.ToString());
                            writer.WriteElementString("IsSelected", r.IsSelected.ToString());
                            writer.WriteEndElement(); // Return
                        }
                        writer.WriteEndElement(); // Returns
                    }

                    writer.WriteEndElement(); // Properties
                    writer.Flush();

                }

                // The builder is read only after the using block has disposed the writer, so all
                // written output is in it.
                return sb.ToString();
            }
            finally
            {
                sb = null;
                settings = null;
            }

            #endregion
        }

        /// <summary>
        /// Builds one Field element for a K2Field. Each part adds a PartData child holding the text
        /// its IRuntimeDataProvider returns, which WriteElementString escapes. A null field gives
        /// an empty Field element, so callers always get a fragment to insert.
        /// </summary>
        private string GetFieldRuntimeData(K2Field field)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            try
            {
                settings.ConformanceLevel = ConformanceLevel.Auto;
                using (XmlWriter writer = XmlWriter.Create(sb, settings))
                {
                    writer.WriteStartElement("Field");
                    if (field != null)
                    {
                        foreach (K2FieldPart part in field.Parts)
                        {
                            // Every part must implement IRuntimeDataProvider, or this direct cast
                            // throws InvalidCastException.
                            writer.WriteElementString("PartData", ((IRuntimeDataProvider)part).GetGetRuntimeData());
                        }
                    }
                    writer.WriteEndElement(); // Field
                    writer.Flush();
                }

                return sb.ToString();
            }
            finally
            {
                sb = null;
                settings = null;
            }
        }


        /// <summary>
        /// Copies the values into a new list and sorts that list with
        /// CompareReturnCollectionByIndexThenName. List.Sort is not stable, so returns with the
        /// same Index and the same Name ignoring case may come out in any order.
        /// </summary>
        public List<Return> Sort(PersistableObjectDictionary<Return> returns)
        {
            List<Return> sorted = new List<Return>();
            foreach (Return r in returns.Values)
            {
                sorted.Add(r);
            }
            sorted.Sort(CompareReturnCollectionByIndexThenName);
            return sorted;
        }

        /// <summary>
        /// Copies the inputs and sorts the copy by Name, ignoring case. GetRuntimeData writes
        /// inputs unsorted and does not call this overload.
        /// </summary>
        public List<Input> Sort(PersistableObjectDictionary<Input> inputs)
        {
            List<Input> sorted = new List<Input>();
            foreach (Input r in inputs.Values)
            {
                sorted.Add(r);
            }
            sorted.Sort(CompareInputCollectionByName);
            return sorted;
        }

        /// <summary>
        /// Nulls sort before non-null values. Otherwise the lower Index comes first, and an equal
        /// Index falls back to a culture-sensitive, case-insensitive Name compare. For example,
        /// (Index 1, "b"), (Index 0, "z") and (Index 1, "A") sort as z, A, b.
        /// </summary>
        private int CompareReturnCollectionByIndexThenName(Object obj1, Object obj2)
        {
            if (obj1 == null)
            {
                if (obj2 == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (obj2 == null)
                    return 1;
                else
                {
                    if ((obj1 as Return).Index == (obj2 as Return).Index)
                    {
                        return String.Compare((obj1 as Return).Name, (obj2 as Return).Name, true);
                    }
                    else
                    {
                        if ((obj1 as Return).Index > (obj2 as Return).Index)
                            return 1;
                        else if ((obj1 as Return).Index < (obj2 as Return).Index)
                            return -1;
                        else
                            return 1;
                    }
                }
            }
        }

        /// <summary>
        /// Nulls sort first. Otherwise Names are compared ignoring case, so "alpha" and "Alpha"
        /// compare equal.
        /// </summary>
        private int CompareInputCollectionByName(Object obj1, Object obj2)
        {
            if (obj1 == null)
            {
                if (obj2 == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (obj2 == null)
                    return 1;
                else
                {
                    return String.Compare((obj1 as Input).Name, (obj2 as Input).Name, true);
                }
            }
        }

        #endregion

        #endregion
    }
    #endregion
}
