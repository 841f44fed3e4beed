/*
 * Models an environment configuration as a tree of JSON-mapped classes, each pairing Newtonsoft
 * attributes with INotifyPropertyChanged. EnvironmentConfig holds scalar settings, a Recents, Hub
 * and Toastr object, and collections of service class names and StudioItem entries. FromJson
 * builds the tree from text and ToJson writes it back under the JsonProperty names. Every setter
 * compares the new value with its backing field and raises PropertyChanged only when they differ;
 * for object and collection properties that comparison is by reference. Keys marked
 * Required.Always must be present and non-null in the JSON, while Required.Default keys may be
 * absent.
 */
namespace SourceCode.BeltaTia.Model
{
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using Newtonsoft.Json;

  /// <summary>
  /// Environment config.
  /// </summary>
  public class EnvironmentConfig : INotifyPropertyChanged
  {
    /// <summary>
    /// Required.Always means FromJson throws a JsonSerializationException when "version" is missing
    /// or null, and ToJson throws if Version is still null when serialized.
    /// </summary>
    [JsonProperty("version", Required = Required.Always)]
    public string Version
    {
      get => this._version;
      set
      {
        // String != compares contents, so assigning an equal string leaves the field alone and
        // raises no event.
        if (this._version != value)
        {
          this._version = value;
          this.RaisePropertyChanged(nameof(this.Version));
        }
      }
    }

    /// <summary>
    /// The key must appear in the JSON, because a missing bool would otherwise silently read as
    /// false.
    /// </summary>
    [JsonProperty("debug", Required = Required.Always)]
    public bool Debug
    {
      get => this._debug;
      set
      {
        if (this._debug != value)
        {
          this._debug = value;
          // The event is raised after the field is updated, so handlers that read Debug already
          // see the new value.
          this.RaisePropertyChanged(nameof(this.Debug));
        }
      }
    }

    /// <summary>
    /// Mandatory on both read and write, just like "version".
    /// </summary>
    [JsonProperty("statVersion", Required = Required.Always)]
    public string StatVersion
    {
      get => this._statVersion;
      set
      {
        if (this._statVersion != value)
        {
          this._statVersion = value;
          this.RaisePropertyChanged(nameof(this.StatVersion));
        }
      }
    }

    /// <summary>
    /// This key is optional: when "concierge" is absent the property keeps its default null and no
    /// error is raised.
    /// </summary>
    [JsonProperty("concierge", Required = Required.Default)]
    public string Concierge
    {
      get => this._concierge;
      set
      {
        if (this._concierge != value)
        {
          this._concierge = value;
          this.RaisePropertyChanged(nameof(this.Concierge));
        }
      }
    }

    /// <summary>
    /// Recents notifies on its own, so a change to Recents.Show raises an event on the Recents
    /// instance, not on this one.
    /// </summary>
    [JsonProperty("recents", Required = Required.Default)]
    public Recents Recents
    {
      get => this._recents;
      set
      {
        // This is a reference comparison, so assigning a different Recents with identical content
        // still raises PropertyChanged.
        if (this._recents != value)
        {
          this._recents = value;
          this.RaisePropertyChanged(nameof(this.Recents));
        }
      }
    }

    /// <summary>
    /// Because the type is object, Json.NET fills it with whatever the JSON holds, such as a
    /// JObject, a JArray or a primitive, with no further validation.
    /// </summary>
    [JsonProperty("validation", Required = Required.Default)]
    public object Validation
    {
      get => this._validation;
      set
      {
        // On object fields != is reference inequality, so two separately parsed but equal JSON
        // values count as a change.
        if (this._validation != value)
        {
          this._validation = value;
          this.RaisePropertyChanged(nameof(this.Validation));
        }
      }
    }

    [JsonProperty("externalReferenceService", Required = Required.Default)]
    public object ExternalReferenceService
    {
      get => this._externalReferenceService;
      set
      {
        if (this._externalReferenceService != value)
        {
          this._externalReferenceService = value;
          this.RaisePropertyChanged(nameof(this.ExternalReferenceService));
        }
      }
    }

    /// <summary>
    /// Like Validation, the clipboard value is kept as raw parsed JSON and serialized back as
    /// whatever object it holds.
    /// </summary>
    [JsonProperty("clipboard", Required = Required.Default)]
    public object Clipboard
    {
      get => this._clipboard;
      set
      {
        if (this._clipboard != value)
        {
          this._clipboard = value;
          this.RaisePropertyChanged(nameof(this.Clipboard));
        }
      }
    }

    [JsonProperty("undoRedoData", Required = Required.Default)]
    public object UndoRedoData
    {
      get => this._undoRedoData;
      set
      {
        if (this._undoRedoData != value)
        {
          this._undoRedoData = value;
          this.RaisePropertyChanged(nameof(this.UndoRedoData));
        }
      }
    }

    [JsonProperty("smartObjectReminders", Required = Required.Default)]
    public object SmartObjectReminders
    {
      get => this._smartObjectReminders;
      set
      {
        if (this._smartObjectReminders != value)
        {
          this._smartObjectReminders = value;
          this.RaisePropertyChanged(nameof(this.SmartObjectReminders));
        }
      }
    }

    [JsonProperty("category", Required = Required.Default)]
    public object Category
    {
      get => this._category;
      set
      {
        if (this._category != value)
        {
          this._category = value;
          this.RaisePropertyChanged(nameof(this.Category));
        }
      }
    }

    [JsonProperty("viewflow", Required = Required.Default)]
    public object Viewflow
    {
      get => this._viewflow;
      set
      {
        if (this._viewflow != value)
        {
          this._viewflow = value;
          this.RaisePropertyChanged(nameof(this.Viewflow));
        }
      }
    }

    /// <summary>
    /// Hub is optional, unlike Toastr below; a missing "hub" key leaves Hub null, so callers must
    /// check it before reading its members.
    /// </summary>
    [JsonProperty("hub", Required = Required.Default)]
    public Hub Hub
    {
      get => this._hub;
      set
      {
        if (this._hub != value)
        {
          this._hub = value;
          this.RaisePropertyChanged(nameof(this.Hub));
        }
      }
    }

    /// <summary>
    /// The "toastr" key must be present and non-null, and inside it Toastr's own "show" and "icon"
    /// keys are mandatory as well.
    /// </summary>
    [JsonProperty("toastr", Required = Required.Always)]
    public Toastr Toastr
    {
      get => this._toastr;
      set
      {
        if (this._toastr != value)
        {
          this._toastr = value;
          this.RaisePropertyChanged(nameof(this.Toastr));
        }
      }
    }

    /// <summary>
    /// Assigning a new collection raises PropertyChanged. Adding or removing items raises only the
    /// collection's CollectionChanged, not this event.
    /// </summary>
    [JsonProperty("serviceClasses", Required = Required.Always)]
    public ObservableCollection<string> ServiceClasses
    {
      get => this._serviceClasses;
      set
      {
        if (this._serviceClasses != value)
        {
          this._serviceClasses = value;
          this.RaisePropertyChanged(nameof(this.ServiceClasses));
        }
      }
    }

    /// <summary>
    /// Each StudioItem must carry name, newTk and configUrl, so a single incomplete entry makes the
    /// whole FromJson call fail.
    /// </summary>
    [JsonProperty("studioItems", Required = Required.Always)]
    public ObservableCollection<StudioItem> StudioItems
    {
      get => this._studioItems;
      set
      {
        if (this._studioItems != value)
        {
          this._studioItems = value;
          this.RaisePropertyChanged(nameof(this.StudioItems));
        }
      }
    }

    // Event
    public event PropertyChangedEventHandler PropertyChanged;

    // Serializer
    public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this);

    // Deserializer
    public static EnvironmentConfig FromJson(string data) => Newtonsoft.Json.JsonConvert.DeserializeObject<EnvironmentConfig>(data);

    // Implementation
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// Private
    private string _version;
    /// <summary>
    /// The shown code changes these backing fields only through the setters above; writing a field
    /// directly would skip PropertyChanged.
    /// </summary>
    private bool _debug;
    private string _statVersion;
    private string _concierge;
    private Recents _recents;
    private object _validation;
    private object _externalReferenceService;
    private object _clipboard;
    private object _undoRedoData;
    private object _smartObjectReminders;
    private object _category;
    private object _viewflow;
    private Hub _hub;
    private Toastr _toastr;
    private ObservableCollection<string> _serviceClasses;
    private ObservableCollection<StudioItem> _studioItems;
  }

  /// <summary>
  /// Recents.
  /// </summary>
  public class Recents : INotifyPropertyChanged
  {
    /// <summary>
    /// This key is optional: a missing "show" leaves Show false.
    /// </summary>
    [JsonProperty("show", Required = Required.Default)]
    public bool Show
    {
      get => this._show;
      set
      {
        if (this._show != value)
        {
          this._show = value;
          this.RaisePropertyChanged(nameof(this.Show));
        }
      }
    }

    // Event
    public event PropertyChangedEventHandler PropertyChanged;

    // Serializer
    public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this);

    // Deserializer
    public static Recents FromJson(string data) => Newtonsoft.Json.JsonConvert.DeserializeObject<Recents>(data);

    // Implementation
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// Private
    private bool _show;
  }

  /// <summary>
  /// Hub follows the same notifying pattern, and all four of its keys are optional, so a Hub read
  /// from "{}" has null Transport, Name and Connection and Enable set to false.
  /// </summary>
  public class Hub : INotifyPropertyChanged
  {
    [JsonProperty("transport", Required = Required.Default)]
    public ObservableCollection<string> Transport
    {
      get => this._transport;
      set
      {
        if (this._transport != value)
        {
          // The list is replaced as a whole; the change check does not look at the strings inside
          // it.
          this._transport = value;
          this.RaisePropertyChanged(nameof(this.Transport));
        }
      }
    }

    [JsonProperty("name", Required = Required.Default)]
    public string Name
    {
      get => this._name;
      set
      {
        if (this._name != value)
        {
          this._name = value;
          this.RaisePropertyChanged(nameof(this.Name));
        }
      }
    }

    [JsonProperty("enable", Required = Required.Default)]
    public bool Enable
    {
      get => this._enable;
      set
      {
        if (this._enable != value)
        {
          this._enable = value;
          this.RaisePropertyChanged(nameof(this.Enable));
        }
      }
    }

    [JsonProperty("connection", Required = Required.Default)]
    public string Connection
    {
      get => this._connection;
      set
      {
        if (this._connection != value)
        {
          this._connection = value;
          this.RaisePropertyChanged(nameof(this.Connection));
        }
      }
    }

    // Event
    public event PropertyChangedEventHandler PropertyChanged;

    // Serializer
    public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this);

    // Deserializer
    public static Hub FromJson(string data) => Newtonsoft.Json.JsonConvert.DeserializeObject<Hub>(data);

    // Implementation
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// Private
    private ObservableCollection<string> _transport;
    private string _name;
    private bool _enable;
    private string _connection;
  }

  /// <summary>
  /// Toastr.
  /// </summary>
  public class Toastr : INotifyPropertyChanged
  {
    /// <summary>
    /// Unlike Recents.Show, this Show is mandatory, so FromJson fails if "show" is missing inside
    /// "toastr".
    /// </summary>
    [JsonProperty("show", Required = Required.Always)]
    public bool Show
    {
      get => this._show;
      set
      {
        if (this._show != value)
        {
          this._show = value;
          this.RaisePropertyChanged(nameof(this.Show));
        }
      }
    }

    [JsonProperty("icon", Required = Required.Always)]
    public bool Icon
    {
      get => this._icon;
      set
      {
        if (this._icon != value)
        {
          this._icon = value;
          this.RaisePropertyChanged(nameof(this.Icon));
        }
      }
    }

    // Event
    public event PropertyChangedEventHandler PropertyChanged;

    // Serializer
    public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this);

    // Deserializer
    public static Toastr FromJson(string data) => Newtonsoft.Json.JsonConvert.DeserializeObject<Toastr>(data);

    // Implementation
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// Private
    private bool _show;
    private bool _icon;
  }

  /// <summary>
  /// Studio item.
  /// </summary>
  public class StudioItem : INotifyPropertyChanged
  {
    /// <summary>
    /// Name, newTk and configUrl are mandatory for every item, while defaultLoad and skeletonUrl
    /// may be omitted.
    /// </summary>
    [JsonProperty("name", Required = Required.Always)]
    public string Name
    {
      get => this._name;
      set
      {
        if (this._name != value)
        {
          this._name = value;
          this.RaisePropertyChanged(nameof(this.Name));
        }
      }
    }

    [JsonProperty("newTk", Required = Required.Always)]
    public string NewTk
    {
      get => this._newTk;
      set
      {
        if (this._newTk != value)
        {
          this._newTk = value;
          this.RaisePropertyChanged(nameof(this.NewTk));
        }
      }
    }

    [JsonProperty("configUrl", Required = Required.Always)]
    public string ConfigUrl
    {
      get => this._configUrl;
      set
      {
        if (this._configUrl != value)
        {
          this._configUrl = value;
          this.RaisePropertyChanged(nameof(this.ConfigUrl));
        }
      }
    }

    /// <summary>
    /// When defaultLoad is absent it reads as false.
    /// </summary>
    [JsonProperty("defaultLoad", Required = Required.Default)]
    public bool DefaultLoad
    {
      get => this._defaultLoad;
      set
      {
        if (this._defaultLoad != value)
        {
          this._defaultLoad = value;
          this.RaisePropertyChanged(nameof(this.DefaultLoad));
        }
      }
    }

    /// <summary>
    /// When omitted, skeletonUrl stays null, and ToJson then writes it out as null because no
    /// NullValueHandling is set.
    /// </summary>
    [JsonProperty("skeletonUrl", Required = Required.Default)]
    public string SkeletonUrl
    {
      get => this._skeletonUrl;
      set
      {
        if (this._skeletonUrl != value)
        {
          this._skeletonUrl = value;
          this.RaisePropertyChanged(nameof(this.SkeletonUrl));
        }
      }
    }

    // Event
    public event PropertyChangedEventHandler PropertyChanged;

    // Serializer
    public string ToJson() => Newtonsoft.Json.JsonConvert.SerializeObject(this);

    // Deserializer
    public static StudioItem FromJson(string data) => Newtonsoft.Json.JsonConvert.DeserializeObject<StudioItem>(data);

    // Implementation
    protected virtual void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// Private
    private string _name;
    private string _newTk;
    private string _configUrl;
    private bool _defaultLoad;
    private string _skeletonUrl;
  }
}
