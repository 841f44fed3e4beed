/*
 * Holds one control as read from an archive: its identity guids, name, display name, properties,
 * own styles and conditional styles. A control belongs to either a Form or a View, and it resolves
 * its type, expression and field guids through that owner when those getters are read. The type is
 * looked up in ControlType's static per-platform cache, using the owner's platform. The expression
 * comes from the owner's Expressions, and the field from a search of the view's sources. Styles
 * and ConditionalStyles merge the type's default styles with the control's own and keep the result
 * once a type was found. The ControlType cache for the owner's platform must be filled before Type
 * or the style getters are read, or ControlType.Get throws InvalidOperationException.
 */
using System;
using SourceCode.Forms.Client.Styling;

namespace SourceCode.Forms.Client
{
    public sealed class Control : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        /// <summary>
        /// Control.Load sets all four guids; _typeGuid can also come from a constructor that takes
        /// a type name.
        /// </summary>
        private Guid _guid;
        private Guid _typeGuid;
        private Guid _fieldGuid;
        /// <summary>
        /// Guid.Empty in _fieldGuid or _expressionGuid means no field or expression is linked; the
        /// Field and Expression getters return null in that case.
        /// </summary>
        private Guid _expressionGuid;
        private string _name;
        private string _displayName;
        /// <summary>
        /// _styles and _conditionalStyles are the control's own values, while the _merged fields
        /// cache the combination with the type defaults built by the getters.
        /// </summary>
        private StyleCollection _styles;
        private StyleCollection _mergedStyles;
        private ConditionalStyleCollection _conditionalStyles;
        private ConditionalStyleCollection _mergedConditionalStyles;
        private PropertyCollection _properties;

        /// <summary>
        /// Each internal constructor sets only one of _form and _view; getters that consult both
        /// check _view first.
        /// </summary>
        private Form _form;
        private View _view;
        /// <summary>
        /// Caches the field found by the Field getter so the view's sources are searched only until
        /// a match is found.
        /// </summary>
        private Field _field;

        private Control() { }

        internal Control(Form form)
        {
            _form = form;
        }

        /// <summary>
        /// Keeps only the guid of the named type; a name unknown on the form's platform throws
        /// ArgumentException.
        /// </summary>
        internal Control(Form form, string controlTypeName)
        {
            _form = form;

            ControlType controlType = ControlType.Get(controlTypeName, _form.Platform);
            if (controlType == null)
            {
                throw new ArgumentException(SR.GetString("ErrorControlTypeNotFound", controlTypeName));
            }

            _typeGuid = controlType.Guid;
        }

        internal Control(View view)
        {
            _view = view;
        }

        /// <summary>
        /// Resolves the type name against the view's platform and stores only its guid.
        /// </summary>
        internal Control(View view, string controlTypeName)
        {
            _view = view;

            ControlType controlType = ControlType.Get(controlTypeName, _view.Platform);
            _typeGuid = controlType.Guid;
        }

        /// <summary>
        /// Get the unique id for this control.
        /// </summary>
        public Guid Guid { get { return _guid; } }

        /// <summary>
        /// Resolved again on every read, not cached. Null is returned when neither owner supplies a
        /// platform, and also when the type guid is not in that platform's cache.
        /// </summary>
        public ControlType Type
        {
            get
            {
                string platform = null;
                if (_view != null)
                {
                    platform = _view.Platform;
                }
                else if (_form != null)
                {
                    platform = _form.Platform;
                }

                if (String.IsNullOrEmpty(platform)) return null;

                return ControlType.Get(_typeGuid, platform);
            }
        }
        public string Name { get { return _name; } }
        public string DisplayName { get { return _displayName; } }

        /// <summary>
        /// Gets a <see cref="SourceCode.Forms.Client.PropertyCollection"/> of the control properties.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new PropertyCollection();
                }
                return _properties;
            }
        }

        /// <summary>
        /// The view's Expressions are consulted before the form's; the result is null when no
        /// expression guid was loaded or neither owner is set.
        /// </summary>
        public ControlExpression Expression
        {
            get
            {
                if (!_expressionGuid.Equals(Guid.Empty))
                {
                    if (_view != null)
                    {
                        return _view.Expressions[_expressionGuid];
                    }
                    if (_form != null)
                    {
                        return _form.Expressions[_expressionGuid];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The first read that finds a type merges the type's Styles (defaults) with the control's
        /// own styles and caches the result, so later reads return that same merged instance.
        /// </summary>
        public StyleCollection Styles
        {
            get
            {
                if (_mergedStyles == null)
                {
                    if (_styles == null)
                    {
                        _styles = new StyleCollection();
                    }

                    // Type can be null when no platform is known, in which case an empty collection
                    // is returned without caching it.
                    ControlType controlType = this.Type;
                    if (controlType == null)
                    {
                        return new StyleCollection();
                    }
                    // The type's styles go in as the default argument and the control's own styles
                    // as the custom one; StyleCollection.MergeStyles decides how the two combine.
                    _mergedStyles = GetMergedStyles(controlType.Styles, _styles);
                }
                if (_mergedStyles == null)
                {
                    _mergedStyles = new StyleCollection();
                }
                return _mergedStyles;
            }
        }

        /// <summary>
        /// Works like Styles, with the same rule that the merge is cached only once a type is
        /// found.
        /// </summary>
        public ConditionalStyleCollection ConditionalStyles
        {
            get
            {
                if (_mergedConditionalStyles == null)
                {
                    if (_conditionalStyles == null)
                    {
                        _conditionalStyles = new ConditionalStyleCollection();
                    }

                    // Conditional styles are merged against the type's plain Styles, the same
                    // defaults used above; without a type an empty collection is returned uncached.
                    ControlType controlType = this.Type;
                    if (controlType == null)
                    {
                        return new ConditionalStyleCollection();
                    }
                    // The type's plain StyleCollection supplies the defaults for the conditional
                    // styles.
                    _mergedConditionalStyles = GetMergedConditionalStyles(controlType.Styles, _conditionalStyles);
                }
                if (_mergedConditionalStyles == null)
                {
                    _mergedConditionalStyles = new ConditionalStyleCollection();
                }
                return _mergedConditionalStyles;
            }
        }

        /// <summary>
        /// Gets the <see cref="Field">Field</see> associated with the control.
        /// </summary>
        public Field Field
        {
            // Only view-owned controls can resolve a field; for a form-owned control this getter
            // returns null even when a field guid was loaded.
            get
            {
                if (_fieldGuid.Equals(Guid.Empty))
                    return null;
                // A failed search leaves _field null, so the next read searches the sources again.
                if (_field == null)
                {
                    if (_view != null)
                    {
                        foreach (Source source in _view.Sources)
                        {
                            // Sources are tried in collection order and the first one whose Fields
                            // indexer gives a non-null field wins; the loop relies on that indexer
                            // giving null for a guid it does not hold.
                            _field = source.Fields[_fieldGuid];
                            if (_field != null)
                                break;
                        }
                    }
                }
                return _field;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="Form">Form</see> when the control belongs to a form.
        /// </summary>
        public Form Form { get { return _form; } }

        /// <summary>
        /// Gets the parent <see cref="View">View</see> when the control belongs to a view.
        /// </summary>
        public View View { get { return _view; } }

        /// <summary>
        /// Always returns ControlPermissions.None, whatever was loaded.
        /// </summary>
        [Obsolete]
        public ControlPermissions Permissions { get { return ControlPermissions.None; } }

        public ControlTemplateType Template { get; internal set; }

        /// <summary>
        /// Reads in a fixed order: four guids (id, type, field, expression), two strings, then
        /// properties, styles and conditional styles, each preceded by a bool flag. A false flag
        /// sets that field to null, and the matching getter later supplies an empty collection.
        /// </summary>
        internal void Load(SourceCode.Serialization.ArchiveX ax)
        {
            if (ax == null) throw new ArgumentNullException("ax");

            _guid = ax.GetGuid();
            _typeGuid = ax.GetGuid();
            _fieldGuid = ax.GetGuid();
            _expressionGuid = ax.GetGuid();
            _name = ax.GetString();
            _displayName = ax.GetString();

            // When hasProperties is true, PropertyCollection.Load reads its data from the same
            // archive, so the next flag is read only after it.
            bool hasProperties = ax.GetBool();
            if (hasProperties)
            {
                _properties = new PropertyCollection();
                _properties.Load(ax);
            }
            else
            {
                _properties = null;
            }

            bool hasStyles = ax.GetBool();
            if (hasStyles)
            {
                _styles = new StyleCollection();
                _styles.Load(ax);
            }
            else
            {
                _styles = null;
            }

            bool hasConditionalStyles = ax.GetBool();
            if (hasConditionalStyles)
            {
                _conditionalStyles = new ConditionalStyleCollection();
                _conditionalStyles.Load(ax);
            }
            else
            {
                _conditionalStyles = null;
            }
        }

        /// <summary>
        /// Always returns a new collection, never the type's or the control's own instance.
        /// </summary>
        private StyleCollection GetMergedStyles(StyleCollection defaultStyleCollection, StyleCollection customStyleCollection)
        {
            StyleCollection mergedStyleCollection = new StyleCollection();
            mergedStyleCollection.MergeStyles(defaultStyleCollection, customStyleCollection);
            return mergedStyleCollection;
        }

        /// <summary>
        /// Same as GetMergedStyles, but the result is a ConditionalStyleCollection built from plain
        /// default styles and the control's conditional styles.
        /// </summary>
        private ConditionalStyleCollection GetMergedConditionalStyles(StyleCollection defaultStyleCollection, ConditionalStyleCollection conditionalStyleCollection)
        {
            ConditionalStyleCollection mergedStyleCollection = new ConditionalStyleCollection();
            mergedStyleCollection.MergeStyles(defaultStyleCollection, conditionalStyleCollection);
            return mergedStyleCollection;
        }
    }
}
