/*
 * Holds two persistable settings objects: a schedule (a page flag, start, end and interval fields,
 * and three mode enums) and a target made of site, list and folder fields. Both follow one
 * pattern. Constructors give each field slot an empty K2Field owned by the object. OnSave writes a
 * field only when it is neither null nor empty, and OnLoad replaces a slot only when the stored
 * content has that property. Clone copies the non-empty fields into a new instance, and getters
 * recreate a missing field, so readers never get null.
 */
using System;
using System.Collections;

using SourceCode.Framework;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    #region PublishingSchedule

    /// <summary>
    /// A schedule built with the parameterless constructor has its enum fields at 0, which is none
    /// of the named members. Only loading or setting the properties gives them a named value.
    /// </summary>
    public class PublishingSchedule : PersistableContainerObject
    {
        #region Declarations

        private bool _bSchedulePage;

        /// <summary>
        /// Each K2Field is created with this schedule as its owner. Each is disposed together with
        /// the schedule.
        /// </summary>
        private K2Field _start;
        private K2Field _end;
        private K2Field _k2Interval;

        private ePublishingStart _publishingStart;
        private ePublishingEnd _publishingEnd;
        private eK2IntervalType _k2IntervalType;

        #endregion

        #region Constructors/Destructor

        /// <summary>
        /// Setting the fields through the properties rather than the backing fields sends each new
        /// K2Field through OnNotifyPropertyChanged.
        /// </summary>
        public PublishingSchedule()
        {
            _bSchedulePage = false;

            this.Start = new K2Field(this);
            this.End = new K2Field(this);
            this.K2Interval = new K2Field(this);

            // 0 matches no declared member of these enums, where UNDEF is 153 and the choices
            // start at 1, so a new schedule is not UNDEF.
            _publishingStart = 0;
            _publishingEnd = 0;
            _k2IntervalType = 0;
        }

        /// <summary>
        /// this() runs first, so the three fields already exist, owned by this object, before
        /// Container is set to the parent.
        /// </summary>
        public PublishingSchedule(PersistableContainerObject Parent)
            : this()
        {
            this.Container = Parent;
        }

        #endregion

        #region PersistableContainerObject Members

        /// <summary>
        /// Any property absent from the content leaves the value from the constructor in place. A
        /// field that was empty at save time therefore loads back as the fresh K2Field made in the
        /// constructor.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("SchedulePage"))
                _bSchedulePage = content.GetPropertyAsBoolean("SchedulePage");

            // Assigning through the property instead of _start routes the loaded field through
            // OnNotifyPropertyChanged, as the setter does.
            if (content.HasProperty("Start"))
                Start = (K2Field)content.GetPropertyAsPersistableObject("Start");

            if (content.HasProperty("End"))
                End = (K2Field)content.GetPropertyAsPersistableObject("End");

            if (content.HasProperty("K2Interval"))
                K2Interval = (K2Field)content.GetPropertyAsPersistableObject("K2Interval");

            if (content.HasProperty("PublishingStart"))
                _publishingStart = (ePublishingStart)content.GetPropertyAsEnum("PublishingStart", typeof(ePublishingStart));

            if (content.HasProperty("PublishingEnd"))
                _publishingEnd = (ePublishingEnd)content.GetPropertyAsEnum("PublishingEnd", typeof(ePublishingEnd));

            if (content.HasProperty("K2IntervalType"))
                _k2IntervalType = (eK2IntervalType)content.GetPropertyAsEnum("K2IntervalType", typeof(eK2IntervalType));
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // SchedulePage and the three enums are always written, even at their default values.
            // The fields are written only when they have content.
            content.SetProperty("SchedulePage", this.SchedulePage);

            // Skipping null or empty fields keeps them out of the saved content. OnLoad then finds
            // no "Start" property and keeps its own empty field.
            if (!K2Field.IsNullOrEmpty(_start))
                content.SetProperty("Start", _start);

            if (!K2Field.IsNullOrEmpty(_end))
                content.SetProperty("End", _end);

            if (!K2Field.IsNullOrEmpty(_k2Interval))
                content.SetProperty("K2Interval", _k2Interval);

            content.SetProperty("PublishingStart", _publishingStart);
            content.SetProperty("PublishingEnd", _publishingEnd);
            content.SetProperty("K2IntervalType", _k2IntervalType);
        }

        #endregion

        #region PersistableObject Members

        /// <summary>
        /// Child fields are disposed only on an explicit dispose, but the references are cleared in
        /// both paths. Reading Start, End or K2Interval afterwards makes a new empty field through
        /// the lazy getters.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_start != null)
                    _start.Dispose();

                if (_end != null)
                    _end.Dispose();

                if (_k2Interval != null)
                    _k2Interval.Dispose();
            }

            _start = null;
            _end = null;
            _k2Interval = null;

            // The base dispose runs last, after the children are released and the references
            // cleared.
            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        public bool SchedulePage
        {
            get { return _bSchedulePage; }
            set { OnNotifyPropertyChanged("SchedulePage", ref _bSchedulePage, value); }
        }

        public K2Field Start
        {
            // If the field has been cleared, for example by Dispose, the getter builds a new one
            // owned by this object. Callers can then use the result without a null check.
            get
            {
                if (_start == null)
                    this.Start = new K2Field(this);

                return _start;
            }
            set { OnNotifyPropertyChanged("Start", ref _start, value); }
        }

        public K2Field End
        {
            get
            {
                if (_end == null)
                    this.End = new K2Field(this);

                return _end;
            }
            set { OnNotifyPropertyChanged("End", ref _end, value); }
        }

        public K2Field K2Interval
        {
            get
            {
                if (_k2Interval == null)
                    this.K2Interval = new K2Field(this);

                return _k2Interval;
            }
            set { OnNotifyPropertyChanged("K2Interval", ref _k2Interval, value); }
        }

        public ePublishingStart PublishingStart
        {
            get { return _publishingStart; }
            // The generic overload is used for the enum properties, while the bool and K2Field
            // setters call the non-generic form.
            set { OnNotifyPropertyChanged<ePublishingStart>("PublishingStart", ref _publishingStart, value); }
        }

        public ePublishingEnd PublishingEnd
        {
            get { return _publishingEnd; }
            set { OnNotifyPropertyChanged<ePublishingEnd>("PublishingEnd", ref _publishingEnd, value); }
        }

        public eK2IntervalType K2IntervalType
        {
            get { return _k2IntervalType; }
            set { OnNotifyPropertyChanged<eK2IntervalType>("K2IntervalType", ref _k2IntervalType, value); }
        }

        /// <summary>
        /// Returns null, so this object lists no contained items through this member even though it
        /// owns three K2Field values.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        #endregion

        #region Enumerations

        public enum ePublishingStart
        {
            /// <summary>
            /// UNDEF is given its own value apart from the numbered choices. PublishingStart.On is
            /// 2 and PublishingEnd.On is 3, so the two "On" members are not interchangeable by
            /// number.
            /// </summary>
            UNDEF = 153,
            Immediately = 1,
            On = 2
        }

        public enum ePublishingEnd
        {
            UNDEF = 153,
            Never = 1,
            K2Interval = 2,
            On = 3
        }

        public enum eK2IntervalType
        {
            UNDEF = 153,
            Minutes = 1,
            Hours = 2,
            Days = 3
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Starts from base.Clone and then assigns every property through the setters, so the copy
        /// gets the same notification path as a normal edit.
        /// </summary>
        public override T Clone<T>()
        {
            var clone = base.Clone<PublishingSchedule>();

            clone.SchedulePage = _bSchedulePage;

            // Only non-empty fields are cloned. An empty or null source field leaves the clone's
            // slot as base.Clone produced it, and the clone's getter makes a new empty one if that
            // slot is null.
            if (!K2Field.IsNullOrEmpty(_start))
                clone.Start = _start.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_end))
                clone.End = _end.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_k2Interval))
                clone.K2Interval = _k2Interval.Clone<K2Field>();

            clone.PublishingStart = _publishingStart;
            clone.PublishingEnd = _publishingEnd;
            clone.K2IntervalType = _k2IntervalType;

            // The clone is made as PublishingSchedule and cast with "as". A T that a
            // PublishingSchedule cannot be converted to gives null rather than an exception.
            return clone as T;
        }

        #endregion
    }

    #endregion

    #region PublishingServer : PersistableContainerObject

    /// <summary>
    /// Owns three K2Field values for the site, list and folder. It saves, loads, disposes and
    /// clones them with the same rules as PublishingSchedule.
    /// </summary>
    public class PublishingServer : PersistableContainerObject
    {
        #region Declarations

        private K2Field _sharePointSite;
        private K2Field _sharePointList;
        private K2Field _sharePointFolder;

        #endregion

        #region Constructors/Destructor

        public PublishingServer()
        {
            this.SharePointSite = new K2Field(this);
            this.SharePointList = new K2Field(this);
            this.SharePointFolder = new K2Field(this);
        }

        /// <summary>
        /// The fields are created by this() before the parent is attached as Container.
        /// </summary>
        public PublishingServer(PersistableContainerObject Parent)
            : this()
        {
            this.Container = Parent;
        }

        #endregion

        #region PersistableContainerObject Members

        /// <summary>
        /// Missing properties keep the empty fields made in the constructor, so a partial document
        /// still leaves every slot non-null.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("SharePointSite"))
                this.SharePointSite = (K2Field)content.GetPropertyAsPersistableObject("SharePointSite");

            if (content.HasProperty("SharePointList"))
                this.SharePointList = (K2Field)content.GetPropertyAsPersistableObject("SharePointList");

            if (content.HasProperty("SharePointFolder"))
                this.SharePointFolder = (K2Field)content.GetPropertyAsPersistableObject("SharePointFolder");
        }

        /// <summary>
        /// Unlike the schedule, this object has no value fields. When all three K2Field values are
        /// empty, nothing beyond the base content is written.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_sharePointSite))
                content.SetProperty("SharePointSite", _sharePointSite);

            if (!K2Field.IsNullOrEmpty(_sharePointList))
                content.SetProperty("SharePointList", _sharePointList);

            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
                content.SetProperty("SharePointFolder", _sharePointFolder);
        }

        #endregion

        #region PersistableObject Members

        /// <summary>
        /// Disposes the owned fields only when disposing is true. The references are nulled in
        /// every case, and the getters rebuild them on a later read.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_sharePointSite != null)
                    _sharePointSite.Dispose();

                if (_sharePointList != null)
                    _sharePointList.Dispose();

                if (_sharePointFolder != null)
                    _sharePointFolder.Dispose();
            }

            _sharePointSite = null;
            _sharePointList = null;
            _sharePointFolder = null;

            base.Dispose(disposing);
        }

        #endregion

        #region Properties

        public K2Field SharePointSite
        {
            get
            {
                // Lazy re-creation goes through the setter, so even this implicit creation passes
                // through OnNotifyPropertyChanged.
                if (_sharePointSite == null)
                    this.SharePointSite = new K2Field(this);

                return _sharePointSite;
            }
            set { OnNotifyPropertyChanged("SharePointSite", ref _sharePointSite, value); }
        }

        public K2Field SharePointList
        {
            get
            {
                if (_sharePointList == null)
                    this.SharePointList = new K2Field(this);

                return _sharePointList;
            }
            set { OnNotifyPropertyChanged("SharePointList", ref _sharePointList, value); }
        }

        public K2Field SharePointFolder
        {
            get
            {
                if (_sharePointFolder == null)
                    this.SharePointFolder = new K2Field(this);

                return _sharePointFolder;
            }
            set { OnNotifyPropertyChanged("SharePointFolder", ref _sharePointFolder, value); }
        }

        /// <summary>
        /// Returns null, matching PublishingSchedule. The owned fields are not listed here.
        /// </summary>
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Deep-copies only the fields that have content and leaves the rest of the clone as
        /// base.Clone returned it. The "as T" cast yields null for an unrelated T.
        /// </summary>
        public override T Clone<T>()
        {
            PublishingServer clone = base.Clone<PublishingServer>();

            if (!K2Field.IsNullOrEmpty(_sharePointSite))
                clone.SharePointSite = _sharePointSite.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_sharePointList))
                clone.SharePointList = _sharePointList.Clone<K2Field>();

            if (!K2Field.IsNullOrEmpty(_sharePointFolder))
                clone.SharePointFolder = _sharePointFolder.Clone<K2Field>();

            return clone as T;
        }

        #endregion
    }

    #endregion
}
