/*
 * Holds the designer layout state of one activity on a process view: its position, size, colours,
 * icon, strip and minimise flags, the floating name position, and a lazily built collection of
 * per-event layout entries. Property setters route through the base class's
 * OnNotifyPropertyChanged. OnLoad reads each key only when it is present, and OnSave writes most
 * values only when they differ from their defaults, so an absent key falls back to the constructor
 * default on reload. Clone parses Name as a Guid and points the copy at the cloned activity when
 * one exists. EventLayoutData finds or creates event entries, and enumerating the object yields
 * those entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
  public class ProcessViewActivityLayoutData : PersistableContainerObject, IEnumerable
  {
    /// <summary>
    /// Stays null until the EventsLayoutData getter first runs; OnSave, Clone and Dispose test the
    /// field directly so they do not create an empty collection as a side effect.
    /// </summary>
    private ProcessViewEventLayoutDataCollection _eventsLayoutData;
    private bool _floatingNameIsUnlocked;
    private Point _floatingNameLocation;
    private bool _isMinimized;
    private bool _isMinimizedLabelVisible;
    private bool _isActivityStripOpen;
    private bool _isActionStripOpen;
    private bool _isEventStripOpen;
    private bool _isCustomIconXAML;
    private bool _hasCustomIcon;
    private bool _hasResized;
    private string _icon;
    private Point _location;
    private Color _mainColor;
    private Color _fontColor;
    private Color _buttonsColor;
    private Color _selectionColor;
    private Size _userSize;
    private string _name;
    /// <summary>
    /// Records each event for which EventLayoutData created a new entry, mapped to that event's
    /// guid in braces form; cleared and released on dispose.
    /// </summary>
    private Dictionary<Event, string> _events = new Dictionary<Event, string>();

    #region Properties

    /// <summary>
    /// Creates the collection on first read with this object as its owner, so callers such as
    /// OnLoad and GetEnumerator never see null.
    /// </summary>
    public ProcessViewEventLayoutDataCollection EventsLayoutData
    {
      get
      {
        if (_eventsLayoutData == null)
        {
          _eventsLayoutData = new ProcessViewEventLayoutDataCollection(this);
        }

        return _eventsLayoutData;
      }
    }

    public bool FloatingNameIsUnlocked
    {
      get
      {
        return _floatingNameIsUnlocked;
      }

      set
      {
        // Assignment goes through the base helper, which receives the backing field by reference;
        // every setter in this class follows the same pattern.
        OnNotifyPropertyChanged("FloatingNameIsUnlocked", ref _floatingNameIsUnlocked, value);
      }
    }

    public Point FloatingNameLocation
    {
      get
      {
        return _floatingNameLocation;
      }

      set
      {
        OnNotifyPropertyChanged("FloatingNameLocation", ref _floatingNameLocation, value);
      }
    }

    /// <summary>
    /// Hidden from designer serialization; this flag and the other view-state flags below are
    /// persisted only through the explicit keys in OnSave.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsMinimized
    {
      get
      {
        return _isMinimized;
      }

      set
      {
        OnNotifyPropertyChanged("IsMinimized", ref _isMinimized, value);
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsMinimizedLabelVisible
    {
      get
      {
        return _isMinimizedLabelVisible;
      }

      set
      {
        OnNotifyPropertyChanged("IsMinimizedLabelVisible", ref _isMinimizedLabelVisible, value);
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsActivityStripOpen
    {
      get
      {
        return _isActivityStripOpen;
      }

      set
      {
        OnNotifyPropertyChanged("IsActivityStripOpen", ref _isActivityStripOpen, value);
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsActionStripOpen
    {
      get
      {
        return _isActionStripOpen;
      }

      set
      {
        OnNotifyPropertyChanged("IsActionStripOpen", ref _isActionStripOpen, value);
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool IsEventStripOpen
    {
      get
      {
        return _isEventStripOpen;
      }

      set
      {
        OnNotifyPropertyChanged("IsEventStripOpen", ref _isEventStripOpen, value);
      }
    }

    public bool IsCustomIconXAML
    {
      get
      {
        return _isCustomIconXAML;
      }

      set
      {
        OnNotifyPropertyChanged("IsCustomIconXAML", ref _isCustomIconXAML, value);
      }
    }

    public bool HasCustomIcon
    {
      get
      {
        return _hasCustomIcon;
      }

      set
      {
        OnNotifyPropertyChanged("HasCustomIcon", ref _hasCustomIcon, value);
      }
    }

    public string Icon
    {
      get
      {
        return _icon;
      }

      set
      {
        OnNotifyPropertyChanged("Icon", ref _icon, value);
      }
    }

    public Point Location
    {
      get
      {
        return _location;
      }

      set
      {
        OnNotifyPropertyChanged("Location", ref _location, value);
      }
    }

    public Color MainColor
    {
      get
      {
        return _mainColor;
      }

      set
      {
        OnNotifyPropertyChanged("MainColor", ref _mainColor, value);
      }
    }

    public Color FontColor
    {
      get
      {
        return _fontColor;
      }

      set
      {
        OnNotifyPropertyChanged("FontColor", ref _fontColor, value);
      }
    }

    public Color ButtonsColor
    {
      get
      {
        return _buttonsColor;
      }

      set
      {
        OnNotifyPropertyChanged("ButtonsColor", ref _buttonsColor, value);
      }
    }

    public Color SelectionColor
    {
      get
      {
        return _selectionColor;
      }

      set
      {
        OnNotifyPropertyChanged("SelectionColor", ref _selectionColor, value);
      }
    }

    public Size UserSize
    {
      get
      {
        return _userSize;
      }

      set
      {
        OnNotifyPropertyChanged("UserSize", ref _userSize, value);
      }
    }

    public bool HasResized
    {
      get
      {
        return _hasResized;
      }

      set
      {
        OnNotifyPropertyChanged("HasResized", ref _hasResized, value);
      }
    }

    public string Name
    {
      get
      {
        return _name;
      }

      set
      {
        OnNotifyPropertyChanged("Name", ref _name, value);
      }
    }

    /// <summary>
    /// Returns Container only when it is a ProcessView and null otherwise; the setter stores the
    /// value in Container without any type check.
    /// </summary>
    internal ProcessView ParentView
    {
      get
      {
        if (Container is ProcessView)
        {
          return Container as ProcessView;
        }

        return null;
      }

      set
      {
        Container = value;
      }
    }

    /// <summary>
    /// The base class's sibling list for this object is the parent view's ActivitiesLayoutData, or
    /// null while the object is not attached to a ProcessView.
    /// </summary>
    protected override IEnumerable ContainedList
    {
      get
      {
        if (ParentView != null)
        {
          return ParentView.ActivitiesLayoutData;
        }

        return null;
      }
    }

    #endregion Properties

    /// <summary>
    /// Defaults are location (200,10), size 190x40, Empty colours meaning "not set", a visible
    /// minimised label and a floating name at Point.Empty; OnSave skips Empty colours, so these
    /// defaults return on reload.
    /// </summary>
    public ProcessViewActivityLayoutData()
      : base()
    {
      _location = new Point(DefaultLocation.X, DefaultLocation.Y);
      _userSize = new Size(DefaultSize.Width, DefaultSize.Height);
      _mainColor = Color.Empty;
      _fontColor = Color.Empty;
      _buttonsColor = Color.Empty;
      _selectionColor = Color.Empty;
      _isMinimizedLabelVisible = true;
      _floatingNameLocation = Point.Empty;
      _hasResized = false;
    }

    /// <summary>
    /// 	Create new ProcessViewActivityLayoutData object from an activity
    /// </summary>
    /// <param name="activity">
    /// 	The activity from which to create the layout raw data
    /// </param>
    internal ProcessViewActivityLayoutData(Activity activity)
      : this()
    {
      // "B" format is the braces form of the guid, which is what Clone later parses back and what
      // links this layout to its activity.
      _name = activity.Guid.ToString("B");
    }

    protected override void OnLoad(ISerializationInfo content)
    {
      // Base state loads first; the event list is then read into the lazily created collection.
      base.OnLoad(content);
      if (content.HasProperty("EventsLayoutData"))
      {
        content.GetListProperty("EventsLayoutData", EventsLayoutData);
      }

      // Entries whose Name does not parse as a Guid are collected first and removed in a second
      // pass, because removing them while enumerating the same collection would break the foreach;
      // each removed entry is also disposed.
      List<ProcessViewEventLayoutData> layoutDataToRemove = new List<ProcessViewEventLayoutData>();
      foreach (ProcessViewEventLayoutData layoutData in EventsLayoutData)
      {
        if (!CheckIfGuid(layoutData.Name))
        {
          layoutDataToRemove.Add(layoutData);
        }
      }

      foreach (ProcessViewEventLayoutData layoutData in layoutDataToRemove)
      {
        EventsLayoutData.Remove(layoutData);
        layoutData.Dispose();
      }

      if (content.HasProperty("Name"))
      {
        _name = content.GetPropertyAsString("Name");
      }

      // Either key triggers reading both values; OnSave always writes Width with Height and X with
      // Y, so saved data has both or neither.
      if (content.HasProperty("Width") || content.HasProperty("Height"))
      {
        _userSize = new Size(content.GetPropertyAsInteger("Width"), content.GetPropertyAsInteger("Height"));
      }

      if (content.HasProperty("X") || content.HasProperty("Y"))
      {
        _location = new Point(content.GetPropertyAsInteger("X"), content.GetPropertyAsInteger("Y"));
      }

      // A colour is restored only when all three channel keys exist, and Color.FromArgb(r,g,b)
      // gives it alpha 255; channel values outside 0 to 255 make FromArgb throw ArgumentException.
      if (content.HasProperty("MainColorR") && content.HasProperty("MainColorG") && content.HasProperty("MainColorB"))
      {
        _mainColor = Color.FromArgb(content.GetPropertyAsInteger("MainColorR"), content.GetPropertyAsInteger("MainColorG"), content.GetPropertyAsInteger("MainColorB"));
      }

      if (content.HasProperty("FontColorR") && content.HasProperty("FontColorG") && content.HasProperty("FontColorB"))
      {
        _fontColor = Color.FromArgb(content.GetPropertyAsInteger("FontColorR"), content.GetPropertyAsInteger("FontColorG"), content.GetPropertyAsInteger("FontColorB"));
      }

      if (content.HasProperty("ButtonsColorR") && content.HasProperty("ButtonsColorG") && content.HasProperty("ButtonsColorB"))
      {
        _buttonsColor = Color.FromArgb(content.GetPropertyAsInteger("ButtonsColorR"), content.GetPropertyAsInteger("ButtonsColorG"), content.GetPropertyAsInteger("ButtonsColorB"));
      }

      if (content.HasProperty("SelectionColorR") && content.HasProperty("SelectionColorG") && content.HasProperty("SelectionColorB"))
      {
        _selectionColor = Color.FromArgb(content.GetPropertyAsInteger("SelectionColorR"), content.GetPropertyAsInteger("SelectionColorG"), content.GetPropertyAsInteger("SelectionColorB"));
      }

      // Each flag is read only when present, so absent keys keep the constructor defaults; OnSave
      // writes these flags only when true.
      if (content.HasProperty("IsCustomIconXAML"))
      {
        _isCustomIconXAML = content.GetPropertyAsBoolean("IsCustomIconXAML");
      }

      if (content.HasProperty("HasCustomIcon"))
      {
        _hasCustomIcon = content.GetPropertyAsBoolean("HasCustomIcon");
      }

      if (content.HasProperty("Icon"))
      {
        _icon = content.GetPropertyAsString("Icon");
      }

      if (content.HasProperty("IsActivityStripOpen"))
      {
        _isActivityStripOpen = content.GetPropertyAsBoolean("IsActivityStripOpen");
      }

      if (content.HasProperty("IsActionStripOpen"))
      {
        _isActionStripOpen = content.GetPropertyAsBoolean("IsActionStripOpen");
      }

      if (content.HasProperty("IsEventStripOpen"))
      {
        _isEventStripOpen = content.GetPropertyAsBoolean("IsEventStripOpen");
      }

      if (content.HasProperty("IsMinimized"))
      {
        _isMinimized = content.GetPropertyAsBoolean("IsMinimized");
      }

      // The constructor sets this flag to true, so a missing key leaves it visible.
      if (content.HasProperty("IsMinimizedLabelVisible"))
      {
        _isMinimizedLabelVisible = content.GetPropertyAsBoolean("IsMinimizedLabelVisible");
      }

      if (content.HasProperty("FloatingNameIsUnlocked"))
      {
        _floatingNameIsUnlocked = content.GetPropertyAsBoolean("FloatingNameIsUnlocked");
      }

      // Both coordinates must be present; otherwise the constructor's Point.Empty stays.
      if (content.HasProperty("FloatingNameLocationX") && content.HasProperty("FloatingNameLocationY"))
      {
        _floatingNameLocation = new Point(content.GetPropertyAsInteger("FloatingNameLocationX"), content.GetPropertyAsInteger("FloatingNameLocationY"));
      }

      if (content.HasProperty("HasResized"))
      {
        _hasResized = content.GetPropertyAsBoolean("HasResized");
      }
    }

    protected override void OnSave(ISerializationInfo content)
    {
      // Base state is written first, mirroring the order in OnLoad.
      base.OnSave(content);
      // A collection that was never created, or one that is empty, is left out of the saved data
      // entirely.
      if ((_eventsLayoutData != null) && (_eventsLayoutData.Count > 0))
      {
        content.SetListProperty("EventsLayoutData", _eventsLayoutData);
      }

      // Size.IsEmpty is true only for 0x0, so a zero size is not written and reloads as the 190x40
      // default; likewise a location of (0,0) is skipped and reloads as (200,10).
      if (!_userSize.IsEmpty)
      {
        content.SetProperty("Width", _userSize.Width);
        content.SetProperty("Height", _userSize.Height);
      }

      if (_hasResized)
      {
        content.SetProperty("HasResized", _hasResized);
      }

      if (!_location.IsEmpty)
      {
        content.SetProperty("X", Location.X);
        content.SetProperty("Y", Location.Y);
      }

      if (!string.IsNullOrEmpty(_name))
      {
        content.SetProperty("Name", _name);
      }

      if (!_mainColor.IsEmpty)
      {
        // Channels are bytes widened to short; alpha is not stored, so a translucent colour
        // reloads as opaque.
        content.SetProperty("MainColorR", (short)_mainColor.R);
        content.SetProperty("MainColorG", (short)_mainColor.G);
        content.SetProperty("MainColorB", (short)_mainColor.B);
      }

      if (!_fontColor.IsEmpty)
      {
        content.SetProperty("FontColorR", (short)_fontColor.R);
        content.SetProperty("FontColorG", (short)_fontColor.G);
        content.SetProperty("FontColorB", (short)_fontColor.B);
      }

      if (!_buttonsColor.IsEmpty)
      {
        content.SetProperty("ButtonsColorR", (short)_buttonsColor.R);
        content.SetProperty("ButtonsColorG", (short)_buttonsColor.G);
        content.SetProperty("ButtonsColorB", (short)_buttonsColor.B);
      }

      if (!_selectionColor.IsEmpty)
      {
        content.SetProperty("SelectionColorR", (short)_selectionColor.R);
        content.SetProperty("SelectionColorG", (short)_selectionColor.G);
        content.SetProperty("SelectionColorB", (short)_selectionColor.B);
      }

      if (_isCustomIconXAML)
      {
        content.SetProperty("IsCustomIconXAML", _isCustomIconXAML);
      }

      // Icon is written only together with HasCustomIcon, so an Icon string set while
      // HasCustomIcon is false is not persisted.
      if (_hasCustomIcon)
      {
        content.SetProperty("HasCustomIcon", _hasCustomIcon);
        content.SetProperty("Icon", _icon);
      }

      if (_isActivityStripOpen)
      {
        content.SetProperty("IsActivityStripOpen", _isActivityStripOpen);
      }

      if (_isActionStripOpen)
      {
        content.SetProperty("IsActionStripOpen", _isActionStripOpen);
      }

      if (_isEventStripOpen)
      {
        content.SetProperty("IsEventStripOpen", _isEventStripOpen);
      }

      if (_isMinimized)
      {
        content.SetProperty("IsMinimized", _isMinimized);
      }

      // IsMinimizedLabelVisible defaults to true, so it is written only when false, and an absent
      // key returns to true on reload.
      if (!_isMinimizedLabelVisible)
      {
        content.SetProperty("IsMinimizedLabelVisible", _isMinimizedLabelVisible);
      }

      if (_floatingNameIsUnlocked)
      {
        content.SetProperty("FloatingNameIsUnlocked", _floatingNameIsUnlocked);
      }

      // A floating name at (0,0) is omitted and reloads as Point.Empty, the same value.
      if (!_floatingNameLocation.IsEmpty)
      {
        content.SetProperty("FloatingNameLocationX", _floatingNameLocation.X);
        content.SetProperty("FloatingNameLocationY", _floatingNameLocation.Y);
      }
    }

    public override T Clone<T>()
    {
      // The base clone produces the new object; its event collection is then cleared and refilled
      // with a separate clone of each of this object's event entries.
      ProcessViewActivityLayoutData result = base.Clone<ProcessViewActivityLayoutData>();
      if (_eventsLayoutData != null)
      {
        result.EventsLayoutData.Clear();
        foreach (ProcessViewEventLayoutData eventLayoutData in _eventsLayoutData)
        {
          result.EventsLayoutData.Add(eventLayoutData.Clone<ProcessViewEventLayoutData>());
        }
      }

      // new Guid throws when Name is null or not a guid string. If the named activity was cloned
      // in the same operation, the copy takes the new activity's braces-form guid so its layout
      // follows the cloned activity; otherwise it keeps the original name.
      Guid activityGuid = new Guid(Name);
      if (HasObjectBeenCloned(activityGuid))
      {
        Activity definition = GetClonedInstance<Activity>(activityGuid);
        result.Name = definition.Guid.ToString("B");
      }
      else
      {
        result.Name = Name;
      }

      // Values are copied through the public setters, so each assignment raises property
      // notification on the copy.
      result.UserSize = UserSize;
      result.Location = Location;

      result.MainColor = MainColor;
      result.FontColor = FontColor;
      result.ButtonsColor = ButtonsColor;
      result.SelectionColor = SelectionColor;
      result.IsCustomIconXAML = IsCustomIconXAML;
      result.HasCustomIcon = HasCustomIcon;
      // Icon is copied only when HasCustomIcon is true, matching the rule OnSave uses.
      if (HasCustomIcon)
      {
        result.Icon = Icon;
      }

      result.IsActivityStripOpen = IsActivityStripOpen;
      result.IsActionStripOpen = IsActionStripOpen;
      result.IsEventStripOpen = IsEventStripOpen;
      result.IsMinimized = IsMinimized;
      result.IsMinimizedLabelVisible = IsMinimizedLabelVisible;
      result.FloatingNameIsUnlocked = FloatingNameIsUnlocked;
      result.FloatingNameLocation = FloatingNameLocation;
      return result as T;
    }

    /// <summary>
    /// The IsDisposed check makes a repeated call do nothing. The event map and event collection
    /// are cleared and disposed only when disposing is true, while the field references are
    /// released in both cases before the base runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (IsDisposed)
      {
        return;
      }

      if (disposing)
      {
        if (_events != null)
        {
          _events.Clear();
        }

        if (_eventsLayoutData != null)
        {
          _eventsLayoutData.Dispose();
        }
      }

      _events = null;
      _eventsLayoutData = null;
      _icon = null;
      _name = null;
      base.Dispose(disposing);
    }

    /// <summary>
    /// Returns true when the Guid constructor accepts the string and false on any exception, so
    /// null, empty or malformed names all give false; any format the constructor accepts counts,
    /// not only the braces form.
    /// </summary>
    private bool CheckIfGuid(string guidString)
    {
      try
      {
        Guid result = new Guid(guidString);
        return true;
      }
      catch
      {
        return false;
      }
    }

    #region IEnumerable Members

    /// <summary>
    /// Enumeration walks the event layout entries and creates the collection first if it does not
    /// yet exist.
    /// </summary>
    public System.Collections.IEnumerator GetEnumerator()
    {
      return EventsLayoutData.GetEnumerator();
    }

    #endregion IEnumerable Members

    /// <summary>
    /// Constructor defaults for a new activity's size and location.
    /// </summary>
    public static readonly Size DefaultSize = new Size(190, 40);

    public static readonly Point DefaultLocation = new Point(200, 10);

    /// <summary>
    /// Copies only the custom-icon flag and icon onto the event's entry; EventLayoutData creates
    /// that entry first if it is missing.
    /// </summary>
    public void ApplyLayoutData(Event eventToApplyTo, ProcessViewEventLayoutData newLayoutData)
    {
      ProcessViewEventLayoutData layoutData = EventLayoutData(eventToApplyTo);
      layoutData.HasCustomIcon = newLayoutData.HasCustomIcon;
      layoutData.Icon = newLayoutData.Icon;
    }

    /// <summary>
    /// Copies the icon settings from one event's entry to another's; either entry is created if it
    /// does not exist yet.
    /// </summary>
    public void ApplyLayoutData(Event eventToUse, Event eventToApplyTo)
    {
      ProcessViewEventLayoutData layoutData1 = EventLayoutData(eventToUse);
      ProcessViewEventLayoutData layoutData2 = EventLayoutData(eventToApplyTo);
      layoutData2.HasCustomIcon = layoutData1.HasCustomIcon;
      layoutData2.Icon = layoutData1.Icon;
    }

    /// <summary>
    /// Lookup order: by the event's braces-form guid first; then by the event's name, in which case
    /// that entry is renamed to the guid so later lookups hit the first branch; otherwise a new
    /// entry is created, added and recorded in _events. For example, an entry named "Start" for an
    /// event named "Start" is renamed to that event's guid and returned. Because OnLoad discards
    /// entries whose names are not guids, the renamed entry survives a save and reload.
    /// </summary>
    public ProcessViewEventLayoutData EventLayoutData(Event @event)
    {
      ProcessViewEventLayoutData layoutData = null;
      string guid = @event.Guid.ToString("B");
      if (!EventsLayoutData.Contains(guid))
      {
        if (EventsLayoutData.Contains(@event.Name))
        {
          layoutData = EventsLayoutData[@event.Name];
          layoutData.Name = guid;
          return layoutData;
        }

        layoutData = new ProcessViewEventLayoutData(@event);
        EventsLayoutData.Add(layoutData);
        // The key check avoids the exception Dictionary.Add raises for a duplicate event and
        // overwrites that event's guid instead.
        if (_events.ContainsKey(@event))
        {
          _events[@event] = guid;
        }
        else
        {
          _events.Add(@event, guid);
        }
      }
      else
      {
        layoutData = EventsLayoutData[guid];
      }

      return layoutData;
    }
  }
}
