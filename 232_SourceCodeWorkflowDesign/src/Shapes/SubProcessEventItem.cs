/*
 * Design-time model of a sub-process event. SubProcessEventItem holds the call settings
 * (synchronous flag, connection string, terminate option, originator flag, process name) and a
 * MappingCollection of Mapping entries. Each entry is either an ItemReferenceMapping (source and
 * destination field parts) or a ValueMapping (bind type, destination, field type and value).
 * Before a build, PrepareConfigurationForBuild writes the settings into the extender configuration
 * and flattens the mappings into one list-valued K2Field. In that field each mapping becomes a
 * nested list that starts with a tag string naming its kind. Each class handles its own load,
 * save, clone and dispose, and empty optional values are left out when saving.
 */
using System;
using System.IO;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.KO;
using SourceCode.Workflow.Authoring;
using Event = SourceCode.Workflow.Authoring.Event;

namespace SourceCode.Workflow.Design.Shapes;

public class ItemReferenceMapping : Mapping
{
    private K2FieldPart _sourceFieldName;

    private K2FieldPart _destinationFieldName;

    public K2FieldPart SourceFieldName
    {
        get
        {
            return _sourceFieldName;
        }
        set
        {
            base.OnNotifyPropertyChanged("SourceFieldName", ref _sourceFieldName, value);
        }
    }

    public K2FieldPart DestinationFieldName
    {
        get
        {
            return _destinationFieldName;
        }
        set
        {
            base.OnNotifyPropertyChanged("DestinationFieldName", ref _destinationFieldName, value);
        }
    }

    /// <summary>
    /// Both field parts are cloned without a null check, so both must be set before this is called;
    /// Dispose, by contrast, tolerates nulls.
    /// </summary>
    public override T Clone<T>()
    {
        ItemReferenceMapping itemReferenceMapping = base.Clone<ItemReferenceMapping>();
        itemReferenceMapping.SourceFieldName = SourceFieldName.Clone<K2FieldPart>();
        itemReferenceMapping.DestinationFieldName = DestinationFieldName.Clone<K2FieldPart>();
        return itemReferenceMapping as T;
    }

    /// <summary>
    /// The order here is this mapping's layout in the built configuration: the tag
    /// "ItemReferenceMapping" first, then the source part, then the destination part.
    /// </summary>
    protected internal override void AddMappingParts(K2FieldPartCollection mappingParts)
    {
        mappingParts.Add("ItemReferenceMapping");
        mappingParts.Add(SourceFieldName);
        mappingParts.Add(DestinationFieldName);
    }

    /// <summary>
    /// Each part is read only when the content has it, so an absent property leaves the field
    /// unchanged, which is null on a freshly created instance.
    /// </summary>
    protected override void OnLoad(ISerializationInfo content)
    {
        base.OnLoad(content);
        if (content.HasProperty("SourceFieldName"))
        {
            SourceFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("SourceFieldName");
        }

        if (content.HasProperty("DestinationFieldName"))
        {
            DestinationFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("DestinationFieldName");
        }
    }

    /// <summary>
    /// Both properties are written even when null, unlike ValueMapping, which skips an empty value.
    /// </summary>
    protected override void OnSave(ISerializationInfo content)
    {
        base.OnSave(content);
        content.SetProperty("SourceFieldName", _sourceFieldName);
        content.SetProperty("DestinationFieldName", _destinationFieldName);
    }

    /// <summary>
    /// Only the two owned field parts are disposed, and only when disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SourceFieldName?.Dispose();
            DestinationFieldName?.Dispose();
        }
    }
}
/// <summary>
/// ContainedList resolves to the owning SubProcessEventItem's Mappings, so a mapping's container
/// must be a SubProcessEventItem for the cast to succeed; with no container the list is null.
/// </summary>
public abstract class Mapping : PersistableContainerObject
{
    protected override System.Collections.IEnumerable ContainedList => ((SubProcessEventItem)base.Container)?.Mappings;

    protected internal abstract void AddMappingParts(K2FieldPartCollection mappingParts);

    /// <summary>
    /// Builds a string-valued list field and lets the concrete subclass append its parts. For
    /// example, an ItemReferenceMapping yields three parts: the tag, the source and the
    /// destination.
    /// </summary>
    internal K2Field ToK2Field()
    {
        K2Field k2Field = new K2Field
        {
            IsList = true,
            ValueType = typeof(string)
        };
        AddMappingParts(k2Field.Parts);
        return k2Field;
    }
}
public class MappingCollection : PersistableObjectList<Mapping>
{
    public MappingCollection(SubProcessEventItem parent)
        : base(parent)
    {
    }

    /// <summary>
    /// Each mapping is cloned through its own Clone override, so the copies keep their concrete
    /// ItemReferenceMapping or ValueMapping type. The new collection belongs to the given parent.
    /// </summary>
    public MappingCollection Clone(SubProcessEventItem parent)
    {
        MappingCollection mappingCollection = new MappingCollection(parent);
        foreach (Mapping item in this)
        {
            mappingCollection.Add(item.Clone<Mapping>());
        }

        return mappingCollection;
    }

    /// <summary>
    /// The outer field is tied to Parent and marked ListType.List, and each part is a nested
    /// per-mapping field. The result is a list of lists: two mappings give two parts, each with its
    /// own tag-led parts.
    /// </summary>
    internal K2Field ToK2Field()
    {
        K2Field k2Field = new K2Field(base.Parent)
        {
            IsList = true,
            ListType = ListType.List,
            ValueType = typeof(string)
        };
        foreach (Mapping item in this)
        {
            k2Field.Parts.Add(item.ToK2Field());
        }

        return k2Field;
    }
}
public class ValueMapping : Mapping
{
    private BindFieldTypes _bindType;

    private K2FieldPart _destinationFieldName;

    private DataType _fieldType;

    private K2Field _fieldValue;

    public BindFieldTypes BindType
    {
        get
        {
            return _bindType;
        }
        set
        {
            base.OnNotifyPropertyChanged("BindType", ref _bindType, value);
        }
    }

    public K2FieldPart DestinationFieldName
    {
        get
        {
            return _destinationFieldName;
        }
        set
        {
            base.OnNotifyPropertyChanged("DestinationFieldName", ref _destinationFieldName, value, true);
        }
    }

    public DataType FieldType
    {
        get
        {
            return _fieldType;
        }
        set
        {
            base.OnNotifyPropertyChanged("FieldType", ref _fieldType, value);
        }
    }

    public K2Field FieldValue
    {
        get
        {
            return _fieldValue;
        }
        set
        {
            base.OnNotifyPropertyChanged("FieldValue", ref _fieldValue, value);
        }
    }

    /// <summary>
    /// DestinationFieldName is cloned unconditionally and so must be set. FieldValue is cloned only
    /// when non-empty; otherwise the clone keeps whatever base.Clone produced.
    /// </summary>
    public override T Clone<T>()
    {
        ValueMapping valueMapping = base.Clone<ValueMapping>();
        valueMapping.BindType = BindType;
        valueMapping.DestinationFieldName = DestinationFieldName.Clone<K2FieldPart>();
        valueMapping.FieldType = FieldType;
        if (!K2Field.IsNullOrEmpty(FieldValue))
        {
            valueMapping.FieldValue = FieldValue.Clone<K2Field>();
        }

        return valueMapping as T;
    }

    /// <summary>
    /// Layout: the tag "ValueMapping", the bind type as its integer text, the destination text
    /// (null when there is no destination), the field value, and the field type as its integer
    /// text. For example, an enum value whose underlying number is 2 is written as "2".
    /// </summary>
    protected internal override void AddMappingParts(K2FieldPartCollection mappingParts)
    {
        mappingParts.Add("ValueMapping");
        mappingParts.Add(((int)BindType).ToString());
        mappingParts.Add(DestinationFieldName?.Text);
        mappingParts.Add(FieldValue);
        mappingParts.Add(((int)FieldType).ToString());
    }

    /// <summary>
    /// BindType and FieldType are read without a presence check, unlike the other properties. When
    /// FieldValue is absent it falls back to a new empty K2Field, so after loading it is never
    /// null.
    /// </summary>
    protected override void OnLoad(ISerializationInfo content)
    {
        base.OnLoad(content);
        BindType = (BindFieldTypes)content.GetPropertyAsEnum("BindType", typeof(BindFieldTypes));
        FieldType = (DataType)content.GetPropertyAsEnum("FieldType", typeof(DataType));
        if (content.HasProperty("DestinationFieldName"))
        {
            DestinationFieldName = (K2FieldPart)content.GetPropertyAsPersistableObject("DestinationFieldName");
        }

        if (content.HasProperty("FieldValue"))
        {
            FieldValue = (K2Field)content.GetPropertyAsPersistableObject("FieldValue");
        }
        else
        {
            FieldValue = new K2Field();
        }
    }

    /// <summary>
    /// FieldValue is saved only when non-empty, which matches the empty-field fallback in OnLoad.
    /// </summary>
    protected override void OnSave(ISerializationInfo content)
    {
        base.OnSave(content);
        content.SetProperty("BindType", (_bindType));
        content.SetProperty("DestinationFieldName", _destinationFieldName);
        content.SetProperty("FieldType", (_fieldType));
        if (!K2Field.IsNullOrEmpty(FieldValue))
        {
            content.SetProperty("FieldValue", _fieldValue);
        }
    }

    /// <summary>
    /// FieldValue is disposed only when it is non-empty, using the same test as Clone and OnSave.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DestinationFieldName?.Dispose();
            if (!K2Field.IsNullOrEmpty(FieldValue))
            {
                FieldValue.Dispose();
            }
        }
    }
}
/// <summary>
/// Only fixes the event type to SubProcess; unlike UserTaskEvent, this constructor assigns no event
/// item.
/// </summary>
public class SubProcessEvent : Event
{
    public SubProcessEvent()
        : base()
    {
        base.Type = EventTypes.SubProcess;
    }
}
public class SubProcessEventItem : EventItem
{
    private bool _synchronous;

    private K2Field _connectionString;

    private TerminateOptions _terminateOption;

    private MappingCollection _mappings;

    private bool _originator;

    private K2Field _processName;

    /// <summary>
    /// Defaults: the terminate option is Disconnect, the mappings collection is empty and owned by
    /// this item, the connection string is an empty field tied to this item, and calls are
    /// synchronous. ProcessName stays null until it is set or loaded.
    /// </summary>
    public SubProcessEventItem()
        : base()
    {
        base.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SubProcessEventItem));
        _terminateOption = TerminateOptions.Disconnect;
        Mappings = new MappingCollection(this);
        ConnectionString = new K2Field(this);
        Synchronous = true;
    }

    public bool Synchronous
    {
        get
        {
            return _synchronous;
        }
        set
        {
            base.OnNotifyPropertyChanged("Synchronous", ref _synchronous, value);
        }
    }

    public K2Field ConnectionString
    {
        get
        {
            return _connectionString;
        }
        set
        {
            base.OnNotifyPropertyChanged("ConnectionString", ref _connectionString, value);
        }
    }

    public TerminateOptions TerminateOption
    {
        get
        {
            return _terminateOption;
        }
        set
        {
            base.OnNotifyPropertyChanged("TerminateOption", ref _terminateOption, value);
        }
    }

    public MappingCollection Mappings
    {
        get
        {
            return _mappings;
        }
        private set
        {
            base.OnNotifyPropertyChanged("Mappings", ref _mappings, value);
        }
    }

    public bool Originator
    {
        get
        {
            return _originator;
        }
        set
        {
            base.OnNotifyPropertyChanged("Originator", ref _originator, value);
        }
    }

    public K2Field ProcessName
    {
        get
        {
            return _processName;
        }
        set
        {
            base.OnNotifyPropertyChanged("ProcessName", ref _processName, value);
        }
    }

    /// <summary>
    /// Scalars are copied directly, the connection string and process name are cloned only when
    /// non-empty, and mappings are rebuilt last so that the clone's collection has the clone as its
    /// parent.
    /// </summary>
    public override T Clone<T>()
    {
        SubProcessEventItem subProcessEventItem = base.Clone<SubProcessEventItem>();
        subProcessEventItem.Synchronous = _synchronous;
        if (!K2Field.IsNullOrEmpty(_connectionString))
        {
            subProcessEventItem.ConnectionString = _connectionString.Clone<K2Field>();
        }

        subProcessEventItem.TerminateOption = _terminateOption;
        subProcessEventItem.Originator = _originator;
        if (!K2Field.IsNullOrEmpty(_processName))
        {
            subProcessEventItem.ProcessName = _processName.Clone<K2Field>();
        }

        CloneFieldMappings(subProcessEventItem);
        return subProcessEventItem as T;
    }

    /// <summary>
    /// Virtual, so a subclass can change the folder that References builds its two assembly paths
    /// from.
    /// </summary>
    protected virtual string ConfigurationFolder => ConfigurationManager.ConfigurationFolder;

    protected override string[] References => new string[2]
    {
        Path.Combine(ConfigurationFolder, "SourceCode.HostClientAPI.dll"),
        Path.Combine(ConfigurationFolder, "SourceCode.Workflow.ItemReferences.Base.dll")
    };

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _connectionString?.Dispose();
            _mappings?.Dispose();
            _processName?.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// The booleans and the terminate option are wrapped as single-part value fields. Synchronous
    /// is typed bool and TerminateOption is stored as its int value, while Originator gets no
    /// explicit ValueType. ConnectionString and ProcessName are passed as the same objects, and the
    /// process name goes under the key "Process".
    /// </summary>
    protected override void PrepareConfigurationForBuild()
    {
        base.PrepareConfigurationForBuild();
        base.Extender.Configuration["Synchronous"] = new K2Field(new K2FieldPart[] { new ValueTypePart(Synchronous) })
        {
            ValueType = typeof(bool)
        };
        base.Extender.Configuration["ConnectionString"] = ConnectionString;
        base.Extender.Configuration["Mappings"] = Mappings.ToK2Field();
        base.Extender.Configuration["TerminateOption"] = new K2Field(new K2FieldPart[] { new ValueTypePart((int)TerminateOption) })
        {
            ValueType = typeof(int)
        };
        base.Extender.Configuration["Originator"] = new K2Field(new K2FieldPart[] { new ValueTypePart(Originator) });
        base.Extender.Configuration["Process"] = ProcessName;
    }

    protected override void OnLoad(ISerializationInfo content)
    {
        base.OnLoad(content);
        // Assigned again after base.OnLoad, so a loaded item carries the same execution extender
        // type as one built by the constructor.
        base.Extender = new AssemblyExtender(typeof(SourceCode.Workflow.Shapes.Execution.Core.SubProcessEventItem));
        if (content.HasProperty("Synchronous"))
        {
            Synchronous = content.GetPropertyAsBoolean("Synchronous");
        }

        if (content.HasProperty("Mappings"))
        {
            // Fills the existing Mappings collection created by the constructor instead of
            // replacing it, so the collection keeps this item as its parent.
            content.GetListProperty("Mappings", Mappings);
        }

        if (content.HasProperty("ConnectionString"))
        {
            ConnectionString = (K2Field)content.GetPropertyAsPersistableObject("ConnectionString");
        }

        if (content.HasProperty("TerminateOption"))
        {
            TerminateOption = (TerminateOptions)content.GetPropertyAsEnum("TerminateOption", typeof(TerminateOptions));
        }

        if (content.HasProperty("Originator"))
        {
            Originator = content.GetPropertyAsBoolean("Originator");
        }

        if (content.HasProperty("ProcessName"))
        {
            ProcessName = (K2Field)content.GetPropertyAsPersistableObject("ProcessName");
        }
    }

    /// <summary>
    /// The connection string and process name are skipped when empty. On reload they then keep the
    /// constructor's values: an empty connection string and a null process name.
    /// </summary>
    protected override void OnSave(ISerializationInfo content)
    {
        base.OnSave(content);
        content.SetProperty("Synchronous", _synchronous);
        if (_mappings != null)
        {
            content.SetListProperty("Mappings", _mappings);
        }

        if (!K2Field.IsNullOrEmpty(_connectionString))
        {
            content.SetProperty("ConnectionString", _connectionString);
        }

        content.SetProperty("TerminateOption", (_terminateOption));
        content.SetProperty("Originator", _originator);
        if (!K2Field.IsNullOrEmpty(_processName))
        {
            content.SetProperty("ProcessName", _processName);
        }
    }

    /// <summary>
    /// The target receives a fresh collection parented to itself, with each mapping cloned into it.
    /// If this item's Mappings is null, the target keeps whatever collection base.Clone gave it.
    /// </summary>
    private void CloneFieldMappings(SubProcessEventItem item)
    {
        if (Mappings != null)
        {
            item.Mappings = new MappingCollection(item);
            foreach (Mapping mapping in Mappings)
            {
                item.Mappings.Add(mapping.Clone<Mapping>());
            }
        }
    }
}
