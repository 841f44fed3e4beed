using System;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Represents a Conditional Field Part.
    /// </summary>
    public class ConditionalFieldPart : K2FieldPart
    {
        #region Member Variables

        private K2Field _condition;
        private K2Field _then;
        private K2Field _else;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the conditional field used as the condition.
        /// </summary>
        public K2Field Condition
        {
            get
            {
                // The Condition, Then and Else getters create their field lazily. Then and Else
                // copy IsList and ValueType at creation, so they start out matching the part.
                if (_condition == null)
                {
                    _condition = new K2Field();
                }
                return _condition;
            }
            set
            {
                OnNotifyPropertyChanged("Condition", ref _condition, value);
            }
        }

        /// <summary>
        /// Gets and sets the field used when the condition is true.
        /// </summary>
        public K2Field Then
        {
            get
            {
                if (_then == null)
                {
                    _then = new K2Field();
                    _then.IsList = IsList;
                    _then.ValueType = ValueType;
                }
                return _then;
            }
            set
            {
                OnNotifyPropertyChanged("Then", ref _then, value);
            }
        }

        /// <summary>
        /// Gets and sets the field used when the condition is false.
        /// </summary>
        public K2Field Else
        {
            get
            {
                if (_else == null)
                {
                    _else = new K2Field();
                    _else.IsList = IsList;
                    _else.ValueType = ValueType;
                }
                return _else;
            }
            set
            {
                OnNotifyPropertyChanged("Else", ref _else, value);
            }
        }

        /// <summary>
        /// Gets the field's description.
        /// </summary>
        public override string Description
        {
            get
            {
                // The description comes from the first branch that exists, checked in the order
                // Condition, Then, Else.
                if (_condition != null)
                {
                    return _condition.Description;
                }
                else if (_then != null)
                {
                    return _then.Description;
                }
                else if (_else != null)
                {
                    return _else.Description;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the Resolver ID of this field part.
        /// </summary>
        protected internal override string ResolverId
        {
            get
            {
                return "a76b5b59-b804-4ad3-a6fa-f1bf476b21bf";
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called after a PropertyChanged event has occurred.
        /// </summary>
        /// <param name="e"> The property changed event information. </param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // IsList and ValueType are copied to the Then and Else branches that already exist, so
            // both results keep the type of the whole part. Condition is left alone because it has
            // its own type.
            switch (e.PropertyName)
            {
                case "IsList":
                    if (_then != null)
                    {
                        _then.IsList = IsList;
                    }
                    if (_else != null)
                    {
                        _else.IsList = IsList;
                    }
                    break;
                case "ValueType":
                    if (_then != null)
                    {
                        _then.ValueType = ValueType;
                    }
                    if (_else != null)
                    {
                        _else.ValueType = ValueType;
                    }
                    break;
            }
        }

        /// <summary>
        /// Called when the object is saved.
        /// </summary>
        /// <param name="content"> The ISerializationInfo to save the content to. </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // The backing fields are used here so saving does not create empty branches.
            if (_condition != null)
            {
                content.SetProperty("Condition", _condition);
            }

            if (_then != null)
            {
                content.SetProperty("Then", _then);
            }

            if (_else != null)
            {
                content.SetProperty("Else", _else);
            }
        }

        /// <summary>
        /// Called when the object is loaded.
        /// </summary>
        /// <param name="content"> The ISerializationInfo to load the content from. </param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Condition"))
            {
                Condition = (K2Field)content.GetPropertyAsPersistableObject("Condition");
            }

            if (content.HasProperty("Then"))
            {
                Then = (K2Field)content.GetPropertyAsPersistableObject("Then");
            }

            if (content.HasProperty("Else"))
            {
                Else = (K2Field)content.GetPropertyAsPersistableObject("Else");
            }
        }

        /// <summary>
        /// Clones the object.
        /// </summary>
        /// <typeparam name="T"> The type of object to clone. </typeparam>
        /// <returns>  Returns a clone of the item as the specified object type. </returns>
        public override T Clone<T>()
        {
            // Each branch that exists is deep-cloned, so the copy never shares branch fields with
            // the original.
            ConditionalFieldPart part = base.Clone<T>() as ConditionalFieldPart;
            if (part != null)
            {
                if (_condition != null)
                {
                    part.Condition = _condition.Clone<K2Field>();
                }
                if (_then != null)
                {
                    part.Then = _then.Clone<K2Field>();
                }
                if (_else != null)
                {
                    part.Else = _else.Clone<K2Field>();
                }
            }
            return part as T;
        }

        #endregion 

        #region IRuntimeDataProvider Members

        public override string OnGetGetRuntimeData()
        {
            // This produces <if><c>..</c><t>..</t><e>..</e></if> on a single line. Any missing
            // branch is left out.
            var data = new XElement("if");

            AddElement(data, "c", _condition, p => p.GetGetRuntimeData());
            AddElement(data, "t", _then, p => p.GetGetRuntimeData());
            AddElement(data, "e", _else, p => p.GetGetRuntimeData());            
            
            return data.ToString(SaveOptions.DisableFormatting);
        }

        public override string OnGetSetRuntimeData()
        {
            var data = new XElement("if");

            AddElement(data, "c", _condition, p => p.GetSetRuntimeData());
            AddElement(data, "t", _then, p => p.GetSetRuntimeData());
            AddElement(data, "e", _else, p => p.GetSetRuntimeData());

            return data.ToString(SaveOptions.DisableFormatting);
        }

        private static void AddElement(XElement container, XName name, IRuntimeDataProvider provider, Func<IRuntimeDataProvider, string> getRuntimeData)
        {
            if (provider == null)
            {
                return;
            }
            
            var element = new XElement(name);
            // Each child's runtime data must be well-formed XML with one root element, or
            // XDocument.Parse throws.
            var data = XDocument.Parse(getRuntimeData(provider));
            element.Add(data.Root);
            container.Add(element);
        }

        #endregion
    }
}
