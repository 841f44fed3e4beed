/*
 * Models a named destination queue that carries a free-form data string and an optional property
 * template, and plugs it into the framework's persistence. OnSave writes only the fields that are
 * set, OnLoad restores the ones present, and Clone copies name and data while deep-cloning the
 * template. Every setter goes through OnNotifyPropertyChanged, so edits raise change
 * notifications. Inside an InteropProcess the queue reports that process's DestinationQueues as
 * its containing list, and InteropDestinationQueueCollection finds entries by Name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Interop
{
    public sealed class InteropDestinationQueue : SourceCode.Framework.PersistableContainerObject
    {
        #region Member Variables

        private string _data;
        private string _name;
        private InteropPropertyTemplate _propertyTemplate;

        #endregion

        #region Constructors

        public InteropDestinationQueue()
        {
        }

        public InteropDestinationQueue(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>
        /// Chains through the name constructor, so Name is set before Data, and both go through the
        /// notifying setters.
        /// </summary>
        public InteropDestinationQueue(string name, string data)
            : this(name)
        {
            Data = data;
        }

        #endregion

        #region Object Model

        public string Data
        {
            get { return _data; }

            set { OnNotifyPropertyChanged<string>("Data", ref _data, value); }
        }

        public string Name
        {
            get { return _name; }

            set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
        }

        public InteropPropertyTemplate PropertyTemplate
        {
            // Each read resets a non-null template's Category to DestQueueGeneral, so a template
            // that was loaded or assigned with another category is corrected when it is first
            // read. A null template is returned as null and is not created here.
            get
            {
                //this is required if the Wizard Config does not have a template reference
                if (_propertyTemplate != null)
                    if (_propertyTemplate.Category != InteropPropertyTemplateCategory.DestQueueGeneral)
                        _propertyTemplate.Category = InteropPropertyTemplateCategory.DestQueueGeneral;

                return _propertyTemplate;
            }

            set { OnNotifyPropertyChanged<InteropPropertyTemplate>("PropertyTemplate", ref _propertyTemplate, value); }
        }


        #endregion

        #region PersistableContainerObject Overide Methods

        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // Null fields are not written, and OnLoad skips absent properties, so a null field
            // comes back null after a save and load.
            if (_name != null)
                content.SetProperty("Name", _name);
            if (_data != null)
                content.SetProperty("Data", _data);
            if (_propertyTemplate != null)
                content.SetProperty("PropertyTemplate", _propertyTemplate);
        }

        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");
            if (content.HasProperty("Data"))
                Data = content.GetPropertyAsString("Data");
            // Assigning through the property raises a change notification; the getter's category
            // correction happens only when PropertyTemplate is read later.
            if (content.HasProperty("PropertyTemplate"))
                PropertyTemplate = (InteropPropertyTemplate)content.GetPropertyAsPersistableObject("PropertyTemplate");
        }

        public override T Clone<T>()
        {
            // The fields are read directly and copied through the clone's setters, and the
            // template is cloned rather than shared, so edits to the copy do not reach this queue.
            InteropDestinationQueue interopDestQueue = base.Clone<InteropDestinationQueue>();

            interopDestQueue.Name = _name;
            interopDestQueue.Data = _data;

            if( _propertyTemplate != null)
                interopDestQueue.PropertyTemplate = _propertyTemplate.Clone<InteropPropertyTemplate>();

            // If the clone cannot be cast to T, the as-cast yields null rather than throwing.
            return interopDestQueue as T;
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // When there is no container, or the container is not an InteropProcess, there is
                // no containing list and null is returned.
                if (Container != null && Container is InteropProcess)
                    return (Container as InteropProcess).DestinationQueues;

                return null;
            }
        }

        #endregion
    }
}
