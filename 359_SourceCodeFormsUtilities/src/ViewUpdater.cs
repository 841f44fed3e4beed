using System;
using System.Collections.Generic;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Provides the ability to bring a view in step with its SmartObjects: fields of properties
    /// that are gone are removed, with the controls bound to them and the mappings that name them.
    /// </summary>
    public class ViewUpdater : GeneratorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewUpdater"/> class.
        /// </summary>
        /// <param name="view">The view you would like to update.</param>
        public ViewUpdater(View view)
        {
            this.View = view;
        }

        /// <summary>
        /// Gets the view being updated.
        /// </summary>
        public View View { get; private set; }

        /// <summary>
        /// Gets the control container for the updater instance.
        /// </summary>
        protected override IControlContainer ControlContainer
        {
            get { return this.View; }
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        internal void Update()
        {
            if (this.View == null)
            {
                return;
            }

            foreach (Source source in this.View.Sources)
            {
                if (source.SourceType != ViewSourceType.SmartObject)
                {
                    continue;
                }

                SmartObject smartObject = this.Autogenerator.GetSmartObject(new Guid(source.SourceID));
                var removed = new List<Field>();
                foreach (Field field in source.Fields)
                {
                    if (field.Type == FieldType.ObjectProperty && !HasProperty(smartObject, field.FieldName))
                    {
                        removed.Add(field);
                    }
                }

                foreach (Field field in removed)
                {
                    var bound = new List<Control>();
                    foreach (Control control in this.View.Controls)
                    {
                        if (control.Field != null && control.Field.Guid == field.Guid)
                        {
                            bound.Add(control);
                        }
                    }
                    foreach (Control control in bound)
                    {
                        this.View.Controls.Remove(control.Guid);
                    }
                    source.Fields.Remove(field.Guid);
                }
            }

            foreach (Event evnt in this.View.Events)
            {
                foreach (Handler handler in evnt.Handlers)
                {
                    foreach (Authoring.Eventing.Action action in handler.Actions)
                    {
                        // Copied out first, so entries can be removed from the collections.
                        foreach (Mapping mapping in new List<Mapping>(action.Parameters))
                        {
                            if (!IsMappingValid(this.Autogenerator, this.View, mapping))
                            {
                                action.Parameters.Remove(mapping.Guid);
                            }
                        }
                        foreach (Mapping mapping in new List<Mapping>(action.Results))
                        {
                            if (!IsMappingValid(this.Autogenerator, this.View, mapping))
                            {
                                action.Results.Remove(mapping.Guid);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A mapping is valid while the view field, control and SmartObject property it names on
        /// either side still exist; other kinds of source and target are not judged.
        /// </summary>
        internal static bool IsMappingValid(AutoGenerator autogenerator, View view, Mapping mapping)
        {
            return IsValid(autogenerator, view, mapping, (MappingTargetType)mapping.SourceType, mapping.SourceID, mapping.SourceName)
                && IsValid(autogenerator, view, mapping, mapping.TargetType, mapping.TargetID, mapping.TargetName);
        }

        private static bool IsValid(AutoGenerator autogenerator, View view, Mapping mapping, MappingTargetType type, string id, string name)
        {
            Guid guid;
            switch (type)
            {
                case MappingTargetType.ViewField:
                    foreach (Source source in view.Sources)
                    {
                        if (Guid.TryParse(id, out guid) ? source.Fields.Contains(guid) : source.Fields.GetItemByFieldName(name) != null)
                        {
                            return true;
                        }
                    }
                    return false;
                case MappingTargetType.Control:
                case MappingTargetType.ControlProperty:
                    return !Guid.TryParse(id, out guid) || view.Controls.Contains(guid);
                case MappingTargetType.ObjectProperty:
                    Authoring.Property objectId = mapping.Action?.Properties.Get("ObjectID");
                    if (objectId != null && Guid.TryParse(objectId.Value, out guid))
                    {
                        return HasProperty(autogenerator.GetSmartObject(guid), id ?? name);
                    }
                    return true;
                default:
                    return true;
            }
        }

        private static bool HasProperty(SmartObject smartObject, string name)
        {
            foreach (SmartProperty property in smartObject.Properties)
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
