/*
 * Holds one exception day for a WorkingHours owner: a day and month, a from/to hour-and-minute
 * span, an enabled flag, a name and metadata. Most setters go through the base
 * OnNotifyPropertyChanged, which receives the field by reference. OnSave writes only values that
 * differ from their defaults, and OnLoad reads back only the keys that are present. ContainedList
 * exposes the owner's ExceptionDays so the base class can reach the sibling days. Clone copies the
 * value fields through their setters, and Dispose drops the references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Wrapper Class for all ExceptionDays
    /// </summary>
    [Serializable]
    public sealed class ExceptionDay : PersistableContainerObject
    {
        #region Fields

        /// <summary>
        /// Day, Month and the hour and minute fields are plain shorts; nothing in this class checks
        /// their ranges or that the from time is before the to time.
        /// </summary>
        short _day;
        short _fromHour;
        short _fromMinute;
        short _month;
        string _metaData;
        short _toHour;
        short _toMinute;
        bool _enabled;
        string _name;

        /// <summary>
        /// The owning WorkingHours, set internally. OnSave never writes it, so it is not part of
        /// this object's saved form.
        /// </summary>
        WorkingHours _workingHours;

        #endregion Fields

        #region constructor

        /// <summary>
        /// creates an instance of ExceptionDay
        /// </summary>
        public ExceptionDay()
        {
            IsPublicCreatable = false;
            // A newly built instance starts out unmodified, so creating an empty day does not
            // count as a change.
            SetModified(false);
        }

        #endregion

        #region Property

        /// <summary>
        /// Gets or Sets the Name of the ExceptionDay
        /// </summary>
        public string Name
        {
            get { return _name; }
            // The field is passed by reference so the base class can assign it and raise the
            // change notification named by nameof(Name).
            set { OnNotifyPropertyChanged(nameof(Name), ref _name, value); }
        }

        /// <summary>
        /// Gets or Sets the Day
        /// </summary>
        public short Day
        {
            get { return _day; }
            set { OnNotifyPropertyChanged(nameof(Day), ref _day, value); }
        }

        /// <summary>
        /// Gets the associated WorkingHours Object
        /// </summary>
        public WorkingHours WorkingHours
        {
            get { return _workingHours; }
            // Assigned directly, without the OnNotifyPropertyChanged call that every other setter
            // makes.
            internal set { _workingHours = value; }
        }

        /// <summary>
        /// Gets or Sets the FromHour
        /// </summary>
        public short FromHour
        {
            get { return _fromHour; }
            set { OnNotifyPropertyChanged(nameof(FromHour), ref _fromHour, value); }
        }

        /// <summary>
        /// Gets or Sets the FromMinute
        /// </summary>
        public short FromMinute
        {
            get { return _fromMinute; }
            set { OnNotifyPropertyChanged(nameof(FromMinute), ref _fromMinute, value); }
        }

        /// <summary>
        /// Gets or Sets the MetaData
        /// </summary>
        public string MetaData
        {
            get { return _metaData; }
            set { OnNotifyPropertyChanged(nameof(MetaData), ref _metaData, value); }
        }

        /// <summary>
        /// Gets or Sets the Month
        /// </summary>
        public short Month
        {
            get { return _month; }
            set { OnNotifyPropertyChanged(nameof(Month), ref _month, value); }
        }

        /// <summary>
        /// Gets or Sets the ToHour
        /// </summary>
        public short ToHour
        {
            get { return _toHour; }
            set { OnNotifyPropertyChanged(nameof(ToHour), ref _toHour, value); }
        }

        /// <summary>
        /// Gets or Sets the ToMinute
        /// </summary>
        public short ToMinute
        {
            get { return _toMinute; }
            set { OnNotifyPropertyChanged(nameof(ToMinute), ref _toMinute, value); }
        }

        /// <summary>
        /// Gets or Sets the enabled boolean
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { OnNotifyPropertyChanged(nameof(Enabled), ref _enabled, value); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Onsave this object
        /// </summary>
        /// <param name="content">Serialization information</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Zero, false and null-or-empty values are left out of the output. This works because
            // OnLoad leaves a field at its default when its key is missing. For example, with
            // FromHour 0 and ToHour 17, only ToHour is written; on load, FromHour stays 0.
            if (_day != 0)
                content.SetProperty(nameof(Day), _day);

            if (_fromHour != 0)
                content.SetProperty(nameof(FromHour), _fromHour);

            if (_fromMinute != 0)
                content.SetProperty(nameof(FromMinute), _fromMinute);

            if (_month != 0)
                content.SetProperty(nameof(Month), _month);

            if (!string.IsNullOrEmpty(_metaData))
                content.SetProperty(nameof(MetaData), _metaData);

            if (_toHour != 0)
                content.SetProperty(nameof(ToHour), _toHour);

            if (_toMinute != 0)
                content.SetProperty(nameof(ToMinute), _toMinute);

            // Only true is written, since false is the default for a fresh instance.
            if (_enabled)
                content.SetProperty(nameof(Enabled), _enabled);

            if (!string.IsNullOrEmpty(_name))
                content.SetProperty(nameof(Name), _name);
        }

        /// <summary>
        /// Clone this Instance
        /// </summary>
        /// <typeparam name="T">Object Type</typeparam>
        /// <returns>returns a clone</returns>
        public override T Clone<T>()
        {
            // The base clone supplies the new instance, and each value is then copied through the
            // public setters. The closing `as T` returns null if T is not compatible with
            // ExceptionDay. The WorkingHours link is not copied in this method.
            var clone = base.Clone<ExceptionDay>();
            clone.Day = this.Day;
            clone.FromHour = this.FromHour;
            clone.FromMinute = this.FromMinute;
            clone.Month = this.Month;
            clone.MetaData = this.MetaData;
            clone.ToHour = this.ToHour;
            clone.ToMinute = this.ToMinute;
            clone.Enabled = this.Enabled;
            clone.Name = this.Name;
            return clone as T;
        }

        /// <summary>
        /// On Load of this object
        /// </summary>
        /// <param name="content">Serialization information</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Runs after the base load. Each value is applied only if its key exists, so an absent
            // key leaves the constructor default in place. Values go through the setters rather
            // than straight into the fields.
            base.OnLoad(content);

            if (content.HasProperty(nameof(MetaData)))
                MetaData = content.GetPropertyAsString(nameof(MetaData));

            if (content.HasProperty(nameof(Day)))
                Day = content.GetPropertyAsShort(nameof(Day));

            if (content.HasProperty(nameof(FromHour)))
                FromHour = content.GetPropertyAsShort(nameof(FromHour));

            if (content.HasProperty(nameof(FromMinute)))
                FromMinute = content.GetPropertyAsShort(nameof(FromMinute));

            if (content.HasProperty(nameof(Month)))
                Month = content.GetPropertyAsShort(nameof(Month));

            if (content.HasProperty(nameof(ToHour)))
                ToHour = content.GetPropertyAsShort(nameof(ToHour));

            if (content.HasProperty(nameof(ToMinute)))
                ToMinute = content.GetPropertyAsShort(nameof(ToMinute));

            // A stored Enabled key can only hold true, because OnSave omits false.
            if (content.HasProperty(nameof(Enabled)))
                Enabled = content.GetPropertyAsBoolean(nameof(Enabled));

            if (content.HasProperty(nameof(Name)))
                Name = content.GetPropertyAsString(nameof(Name));
        }

        /// <summary>
        /// On dispose
        /// </summary>
        /// <param name="disposing">bool to show if disposing has been called.</param>
        protected override void Dispose(bool disposing)
        {
            // The early return makes a second Dispose call a no-op. The fields are cleared whether
            // or not disposing is true.
            if (IsDisposed)
                return;

            this._metaData = null;
            this._name = null;
            // Only the reference to the owner is dropped; the WorkingHours object itself is not
            // disposed here.
            this._workingHours = null;

            base.Dispose(disposing);
        }

        #endregion Overrides

        #region Contained List

        /// <summary>
        /// Gets the Contained List
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get
            {
                // Returns null until the day is attached to a WorkingHours. After that it returns
                // the owner's ExceptionDays, the list holding this day and its siblings.
                return WorkingHours == null ? null : WorkingHours.ExceptionDays;
            }
        }

        #endregion Contained List
    }
}
