/*
 * Persistable pairing of a name with a K2Field inside a container. Both properties replace a null
 * with an empty value on read and route sets through the change notification. OnLoad reads only
 * properties that are present and OnSave writes only non-empty ones, so an empty mapping reloads
 * as defaults. Clone copies the name and a clone of a non-empty field; Dispose releases the field.
 */
using System.Collections;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Client
{
    public class TaskMapping : PersistableContainerObject
    {
        private string _name;
        private Authoring.K2Field _k2Field;


        public TaskMapping()
        {
            Name = string.Empty;
            K2Field = new Authoring.K2Field();
        }

        /// <summary>
        /// Chains to the default constructor so Name and K2Field are set before Container is
        /// assigned.
        /// </summary>
        public TaskMapping(PersistableContainerObject Parent)
            : this()
        {
            Container = Parent;
        }

        #region Properties

        public string Name
        {
            get
            {
                // Goes through the setter, so the fallback to an empty string also passes through
                // the change notification.
                if (_name == null)
                    Name = string.Empty;

                return _name;
            }
            set
            {
                OnNotifyPropertyChanged("Name", ref _name, value);
            }
        }

        public Authoring.K2Field K2Field
        {
            get
            {
                if (_k2Field == null)
                    K2Field = new Authoring.K2Field();

                return _k2Field;
            }
            set
            {
                OnNotifyPropertyChanged("K2Field", ref _k2Field, value);
            }
        }

        #endregion

        #region Abstract/Virtual Methods

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Name"))
                Name = content.GetPropertyAsString("Name");

            if (content.HasProperty("K2Field"))
                K2Field = (Authoring.K2Field)content.GetPropertyAsPersistableObject("K2Field");
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(Name))
                content.SetProperty("Name", Name);
            // Tests the backing field, not the property, so saving never creates a K2Field just to
            // check it.
            if (!Authoring.K2Field.IsNullOrEmpty(_k2Field))
                content.SetProperty("K2Field", K2Field);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_k2Field != null)
                    _k2Field.Dispose();
            }

            // Cleared whether or not disposing is true; a later read of either property creates a
            // fresh default.
            _name = null;
            _k2Field = null;

            base.Dispose(disposing);
        }

        public override T Clone<T>()
        {
            // The base clone is requested as a TaskMapping and cast to T with as, so a T that
            // TaskMapping doesn't fit gives null.
            TaskMapping mapping = base.Clone<TaskMapping>();
            mapping.Name = _name;
            // An empty field is not cloned onto the copy.
            if (!Authoring.K2Field.IsNullOrEmpty(_k2Field))
                mapping.K2Field = _k2Field.Clone<Authoring.K2Field>();
            return mapping as T;
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                // No child objects are listed for this container.
                return null;
            }
        }

        #endregion
    }
}
