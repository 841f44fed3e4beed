/*
 * Represents one named import of an InteropProcess as a persistable object. Name is saved when
 * set, restored when present and copied on Clone. The object's containing list is the owning
 * process's Imports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Interop
{
    public class InteropImport : PersistableObject
    {
        #region Member Variables

        // The name of the resource. 
        private string _name;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for the InteropImport type. 
        /// </summary>
        public InteropImport()
        {
        }

        /// <summary>
        /// Sets Name through the notifying setter; unlike InteropDestinationQueue, this constructor
        /// does not chain to the default one.
        /// </summary>
        public InteropImport(string name)
        {
            Name = name;
        }

        #endregion

        #region Object Model

        /// <summary>
        /// The fully-qualified name of the resource to import. 
        /// </summary>
        public string Name
        {
            get { return _name; }

            set { OnNotifyPropertyChanged<string>("Name", ref _name, value); }
        }
        #endregion

        #region PersistableContainerObject Overide Methods

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // A null name is not written, and OnLoad skips an absent property, so null survives a
            // save and load.
            if (_name != null)
                content.SetProperty("Name", _name);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");
        }

        public override T Clone<T>()
        {
            InteropImport interopImport = base.Clone<InteropImport>();

            // Copied through the setter, so the clone raises its own change notification.
            interopImport.Name = _name;

            return interopImport as T;
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get
            {
                // Returns null when there is no container or the container is not an
                // InteropProcess.
                if (Container != null && Container is InteropProcess)
                    return (Container as InteropProcess).Imports;

                return null;
            }
        }

        #endregion
    }
}
