/*
 * Defines the small model used by the serialization and configuration tests. Shape and Part are
 * persistable containers: every setter goes through OnNotifyPropertyChanged. OnSave writes the
 * fields after the base class's own data, OnLoad reads them back under the same names, and
 * Clone<T> copies the values onto a fresh base clone. A Shape owns its Parts list, and a Part
 * finds its list through its container. SamplePlugin and LicensedPlugin are plain types that the
 * configuration tests load through plugin entries; the latter carries a licensed-plugin attribute.
 */
using System.Collections;
using SourceCode.Configuration;
using SourceCode.Framework;

namespace SourceCode.Framework.Tests
{
    public enum ShapeKind { Square, Circle }

    /// <summary>A persistable object with simple properties and a list of children.</summary>
    public class Shape : PersistableContainerObject
    {
        private string _name;
        private int _count;
        private ShapeKind _kind;
        private PersistableObjectList<Part> _parts;

        public Shape()
        {
            // The shape is passed as the list's owner, and the tests show that parts added to the
            // list then report this shape as their Container.
            _parts = new PersistableObjectList<Part>(this);
        }

        public string Name { get { return _name; } set { OnNotifyPropertyChanged("Name", ref _name, value); } }
        public int Count { get { return _count; } set { OnNotifyPropertyChanged("Count", ref _count, value); } }
        public ShapeKind Kind { get { return _kind; } set { OnNotifyPropertyChanged("Kind", ref _kind, value); } }
        public PersistableObjectList<Part> Parts { get { return _parts; } }

        /// <summary>
        /// A shape sits in no list of its own, so it reports no contained list.
        /// </summary>
        protected override IEnumerable ContainedList { get { return null; } }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("Name", _name);
            content.SetProperty("Count", _count);
            content.SetProperty("Kind", _kind);
            // Parts is saved under "Parts" as a list property and refilled into the existing list
            // on load, so the list object and its owner stay the same.
            content.SetListProperty("Parts", _parts);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            Name = content.GetPropertyAsString("Name");
            Count = content.GetPropertyAsInteger("Count");
            // The stored value is read back by enum type, and the result is cast to ShapeKind
            // before it is assigned.
            Kind = (ShapeKind)content.GetPropertyAsEnum("Kind", typeof(ShapeKind));
            content.GetListProperty("Parts", _parts);
        }

        public override T Clone<T>()
        {
            // The base clone supplies a new guid. Each part is cloned and added here, so the
            // copied parts get new guids and the clone as their container.
            Shape clone = base.Clone<Shape>();
            clone.Name = Name;
            clone.Count = Count;
            clone.Kind = Kind;
            foreach (Part part in Parts)
                clone.Parts.Add(part.Clone<Part>());
            return clone as T;
        }
    }

    public class Part : PersistableContainerObject
    {
        private string _label;

        public string Label { get { return _label; } set { OnNotifyPropertyChanged("Label", ref _label, value); } }

        /// <summary>
        /// A part's list is its container's Parts when the container is a Shape, and null
        /// otherwise.
        /// </summary>
        protected override IEnumerable ContainedList { get { return Container is Shape ? ((Shape)Container).Parts : null; } }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty("Label", _label);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            Label = content.GetPropertyAsString("Label");
        }

        public override T Clone<T>()
        {
            Part clone = base.Clone<Part>();
            clone.Label = Label;
            return clone as T;
        }
    }

    /// <summary>A plugin type without a license attribute.</summary>
    public class SamplePlugin
    {
    }

    /// <summary>A plugin type that must be licensed before it is created.</summary>
    [ConfigurationName("Licensed Sample Plugin", LicensedComponentType.Plugin)]
    public class LicensedPlugin
    {
        /// <summary>
        /// This counts constructions; the configuration test reads it to show that no instance was
        /// ever made.
        /// </summary>
        public static int Created;

        public LicensedPlugin()
        {
            Created++;
        }
    }
}
