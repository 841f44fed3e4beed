/*
 * Holds the saved design settings for a SharePoint publishing page step, together with its web
 * part properties, field-integration items and check-in options. Every class follows the same
 * pattern. Constructors create default children parented to this object. OnSave writes only the
 * values that are set, and OnLoad reads back whichever properties are present. Clone copies values
 * onto the result of base.Clone, and Dispose releases owned children and then clears the
 * references. Setters pass the backing field by ref to OnNotifyPropertyChanged, and getters of
 * child objects build a new child when the field is null.
 */
using System.Collections.Generic;
using Framework = SourceCode.Framework;
using Authoring = SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    /// <summary>
    /// Collection of web part properties under a persistable container parent; name lookups use the
    /// override below.
    /// </summary>
    public class PublishingPageWebPartProperties : Framework.PersistableObjectCollectionBase<Framework.PersistableContainerObject, PublishingPageWebPartProperty>
    {
        public PublishingPageWebPartProperties( Framework.PersistableContainerObject Parent ) : base( Parent ) { }

        /// <summary>
        /// Linear, case-insensitive scan, so looking up "title" finds an item named "Title". With
        /// repeated names the first match wins, and an empty list or no match gives -1.
        /// </summary>
        protected override int GetItemIndexByName( string Name )
        {
            for( int i = 0 ; i < InnerList.Count ; i++ )
                if( string.Compare( ( (PublishingPageWebPartProperty)InnerList[i] ).Name, Name, true ) == 0 )
                    return i;
            return -1;
        }
    }

    /// <summary>
    /// A named, typed web part property whose value is a K2Field owned by this object.
    /// </summary>
    public class PublishingPageWebPartProperty : Framework.PersistableContainerObject
    {
        private string _name;
        private string _typeAsString;
        private Authoring.K2Field _k2Field;

        public PublishingPageWebPartProperty()
        {
            _name = string.Empty;
            _typeAsString = string.Empty;
            // Set through the property rather than the field, so the new field goes through the
            // same OnNotifyPropertyChanged path as any later assignment.
            K2Field = new Authoring.K2Field( this );
        }

        /// <summary>
        /// Chains to the default constructor, so the defaults exist before Container is assigned.
        /// </summary>
        public PublishingPageWebPartProperty( Framework.PersistableContainerObject Parent )
            :
            this()
        { Container = Parent; }

        /// <summary>
        /// Only keys present in the content replace the defaults. The strings go straight into
        /// their fields, while the K2Field goes through its setter.
        /// </summary>
        protected override void OnLoad( Framework.ISerializationInfo content )
        {
            base.OnLoad( content );
            if( content.HasProperty( "Name" ) )
                _name = content.GetPropertyAsString( "Name" );
            if( content.HasProperty( "TypeAsString" ) )
                _typeAsString = content.GetPropertyAsString( "TypeAsString" );
            if( content.HasProperty( "K2Field" ) )
                K2Field = (Authoring.K2Field)content.GetPropertyAsPersistableObject( "K2Field" );
        }

        /// <summary>
        /// Empty strings and empty fields are not written. On reload the missing key leaves the
        /// constructor default in place, so a Name saved as "" comes back as string.Empty, not
        /// null.
        /// </summary>
        protected override void OnSave( SourceCode.Framework.ISerializationInfo content )
        {
            base.OnSave( content );
            if( !string.IsNullOrEmpty( _name ) )
                content.SetProperty( "Name", _name );
            if( !string.IsNullOrEmpty( _typeAsString ) )
                content.SetProperty( "TypeAsString", _typeAsString );
            if( !Authoring.K2Field.IsNullOrEmpty( _k2Field ) )
                content.SetProperty( "K2Field", _k2Field );
        }

        /// <summary>
        /// Children are disposed only when disposing is true, but the references are cleared in
        /// both cases.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
                if( _k2Field != null )
                    _k2Field.Dispose();
            _k2Field = null;
            _name = null;
            _typeAsString = null;
            base.Dispose( disposing );
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged<string>( "Name", ref _name, value ); }
        }

        public string TypeAsString
        {
            get { return _typeAsString; }
            set { OnNotifyPropertyChanged<string>( "TypeAsString", ref _typeAsString, value ); }
        }

        public Authoring.K2Field K2Field
        {
            get
            {
                // After Dispose or a null assignment, reading this builds a new empty field
                // parented to this object instead of returning null.
                if( _k2Field == null ) K2Field = new Authoring.K2Field( this );
                return _k2Field;
            }
            set { OnNotifyPropertyChanged<Authoring.K2Field>( "K2Field", ref _k2Field, value ); }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            // Gives the base class the list of siblings, taken from the property collection of the
            // containing PublishingPageWebPart.
            get { return ( Container as PublishingPageWebPart ).PublishingPageWebPartProperties; }
        }

        /// <summary>
        /// Values are copied onto the base clone only when they are not empty, so skipped values
        /// stay as base.Clone left them. The K2Field is cloned rather than shared, so edits to one
        /// copy do not reach the other.
        /// </summary>
        public override T Clone<T>()
        {
            PublishingPageWebPartProperty clone = base.Clone<PublishingPageWebPartProperty>();
            if( !string.IsNullOrEmpty( _name ) )
                clone.Name = _name;
            if( !string.IsNullOrEmpty( _typeAsString ) )
                clone.TypeAsString = _typeAsString;
            if( !Authoring.K2Field.IsNullOrEmpty( _k2Field ) )
                clone.K2Field = _k2Field.Clone<Authoring.K2Field>();
            return clone as T;
        }
    }

    /// <summary>
    /// Pairs an Integrate flag with a named K2Field and uses the same load, save, clone and dispose
    /// pattern as the property class above.
    /// </summary>
    public class K2FieldIntegration : Framework.PersistableContainerObject
    {
        private bool _bIntegrate;
        private Workflow.Authoring.K2Field _k2Field;
        private string _name;

        public K2FieldIntegration()
        {
            _bIntegrate = false;
            // Goes through the setter, like the lazy getter below, so the field is parented to
            // this object from the start.
            K2Field = new Workflow.Authoring.K2Field( this );
            _name = string.Empty;
        }

        public K2FieldIntegration( Framework.PersistableContainerObject Parent )
            :
            this()
        {
            Container = Parent;
        }

        protected override void OnLoad( Framework.ISerializationInfo content )
        {
            base.OnLoad( content );
            if( content.HasProperty( "Integrate" ) )
                _bIntegrate = content.GetPropertyAsBoolean( "Integrate" );
            // The boolean is read directly into its field. The field object comes back from the
            // serializer and is assigned through the setter.
            if( content.HasProperty( "K2Field" ) )
                K2Field = (Workflow.Authoring.K2Field)content.GetPropertyAsPersistableObject( "K2Field" );
            if( content.HasProperty( "Name" ) )
                _name = content.GetPropertyAsString( "Name" );
        }

        protected override void OnSave( Framework.ISerializationInfo content )
        {
            base.OnSave( content );
            // Integrate is always written, even when false. The field and the name are written
            // only when set.
            content.SetProperty( "Integrate", _bIntegrate );
            if( !Authoring.K2Field.IsNullOrEmpty( _k2Field ) )
                content.SetProperty( "K2Field", _k2Field );
            if( !string.IsNullOrEmpty( _name ) )
                content.SetProperty( "Name", _name );
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            // This type exposes no sibling list to the base class.
            get { return null; }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
                if( _k2Field != null )
                    _k2Field.Dispose();
            _k2Field = null;
            _name = null;
            base.Dispose( disposing );
        }

        public bool Integrate
        {
            get { return _bIntegrate; }
            set { OnNotifyPropertyChanged<bool>( "Integrate", ref _bIntegrate, value ); }
        }

        public Authoring.K2Field K2Field
        {
            get
            {
                if( _k2Field == null ) K2Field = new Authoring.K2Field( this );
                return _k2Field;
            }
            set { OnNotifyPropertyChanged<Authoring.K2Field>( "K2Field", ref _k2Field, value ); }
        }

        public string Name
        {
            get { return _name; }
            set { OnNotifyPropertyChanged<string>( "Name", ref _name, value ); }
        }

        public override T Clone<T>()
        {
            K2FieldIntegration clone = base.Clone<K2FieldIntegration>();
            // The flag is copied every time. The field and the name follow the skip-if-empty rule.
            clone.Integrate = _bIntegrate;
            if( !Authoring.K2Field.IsNullOrEmpty( _k2Field ) )
                clone.K2Field = _k2Field.Clone<Authoring.K2Field>();
            if( !string.IsNullOrEmpty( _name ) )
                clone.Name = _name;
            return clone as T;
        }
    }

    /// <summary>
    /// Check-in options: the check-in type, keep-checked-out and moderation flags, and a comment
    /// held as a K2Field.
    /// </summary>
    public class PublishingCheckIn : Framework.PersistableContainerObject
    {
        public enum eCheckInType
        {
            UNDEF = 153,
            Minor = 1,
            Major = 2
        }

        private eCheckInType _checkInType;
        private bool _bKeepCheckOutStatus;
        private Authoring.K2Field _comment;
        private bool _bEnableModeration;

        public PublishingCheckIn()
        {
            _checkInType = 0;
            _bKeepCheckOutStatus = false;
            // The comment is created through its setter with this object as parent, matching the
            // lazy getter below.
            Comment = new Authoring.K2Field( this );
            _bEnableModeration = false;
        }

        public PublishingCheckIn( Framework.PersistableContainerObject Parent )
            :
            this()
        {
            Container = Parent;
        }

        public eCheckInType CheckInType
        {
            get { return _checkInType; }
            set { OnNotifyPropertyChanged<eCheckInType>( "CheckInType", ref _checkInType, value ); }
        }

        public bool KeepCheckOutStatus
        {
            get { return _bKeepCheckOutStatus; }
            set { OnNotifyPropertyChanged<bool>( "KeepCheckOutStatus", ref _bKeepCheckOutStatus, value ); }
        }

        public Authoring.K2Field Comment
        {
            get
            {
                // A null comment is replaced on read by a fresh empty field, so callers always get
                // an object.
                if( _comment == null ) Comment = new Authoring.K2Field( this );
                return _comment;
            }
            set { OnNotifyPropertyChanged<Authoring.K2Field>( "Comment", ref _comment, value ); }
        }

        public bool EnableModeration
        {
            get { return _bEnableModeration; }
            set { OnNotifyPropertyChanged<bool>( "EnableModeration", ref _bEnableModeration, value ); }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        protected override void OnLoad( Framework.ISerializationInfo content )
        {
            base.OnLoad( content );
            if( content.HasProperty( "CheckInType" ) )
                _checkInType = (eCheckInType)content.GetPropertyAsEnum( "CheckInType", typeof( eCheckInType ) );
            if( content.HasProperty( "KeepCheckOutStatus" ) )
                _bKeepCheckOutStatus = content.GetPropertyAsBoolean( "KeepCheckOutStatus" );
            if( content.HasProperty( "Comment" ) )
                Comment = (Authoring.K2Field)content.GetPropertyAsPersistableObject( "Comment" );
            if( content.HasProperty( "EnableModeration" ) )
                _bEnableModeration = content.GetPropertyAsBoolean( "EnableModeration" );
        }

        protected override void OnSave( Framework.ISerializationInfo content )
        {
            base.OnSave( content );
            // The three scalar settings are always written. Only the comment depends on being
            // non-empty.
            content.SetProperty( "CheckInType", _checkInType );
            content.SetProperty( "KeepCheckOutStatus", _bKeepCheckOutStatus );
            if( !Authoring.K2Field.IsNullOrEmpty( _comment ) )
                content.SetProperty( "Comment", _comment );
            content.SetProperty( "EnableModeration", _bEnableModeration );
        }

        protected override void Dispose( bool disposing )
        {
            // Only the comment is an owned disposable child. The scalar fields need no cleanup.
            if( disposing )
                if( _comment != null )
                    _comment.Dispose();
            _comment = null;
            base.Dispose( disposing );
        }

        public override T Clone<T>()
        {
            PublishingCheckIn clone = base.Clone<PublishingCheckIn>();
            // Scalars are copied directly, and the comment is cloned only when it is not empty.
            clone.CheckInType = _checkInType;
            clone.KeepCheckOutStatus = _bKeepCheckOutStatus;
            if( !Authoring.K2Field.IsNullOrEmpty( _comment ) )
                clone.Comment = _comment.Clone<Authoring.K2Field>();
            clone.EnableModeration = _bEnableModeration;
            return clone as T;
        }
    }

    /// <summary>
    /// Base settings for a publishing page: check-in options, the publishing server, the target
    /// page held as a K2Field, and a schedule, all owned by this object.
    /// </summary>
    public class PublishingPageBase : Framework.PersistableContainerObject
    {
        private PublishingCheckIn _checkIn;
        private PublishingServer _publishingServer;
        private Authoring.K2Field _sharePointPage;
        private PublishingSchedule _publishingSchedule;

        public PublishingPageBase()
        {
            // All four children are created with this object as parent, so a new page starts with
            // a full set of defaults.
            CheckIn = new PublishingCheckIn( this );
            PublishingServer = new PublishingServer( this );
            SharePointPage = new Authoring.K2Field( this );
            PublishingSchedule = new PublishingSchedule( this );
        }

        public PublishingPageBase( Framework.PersistableContainerObject Parent )
            :
            this()
        {
            Container = Parent;
        }

        protected override void OnLoad( Framework.ISerializationInfo content )
        {
            base.OnLoad( content );
            // The CheckIn and PublishingSchedule reads pass the current child as a second argument
            // to GetPropertyAsPersistableObject; the other two reads do not.
            if( content.HasProperty( "CheckIn" ) )
                CheckIn = (PublishingCheckIn)content.GetPropertyAsPersistableObject( "CheckIn", _checkIn );
            if( content.HasProperty( "PublishingServer" ) )
                PublishingServer = (PublishingServer)content.GetPropertyAsPersistableObject( "PublishingServer" );
            if( content.HasProperty( "SharePointPage" ) )
                SharePointPage = (Authoring.K2Field)content.GetPropertyAsPersistableObject( "SharePointPage" );
            if( content.HasProperty( "PublishingSchedule" ) )
                PublishingSchedule = (PublishingSchedule)content.GetPropertyAsPersistableObject( "PublishingSchedule", PublishingSchedule );
        }

        protected override void OnSave( Framework.ISerializationInfo content )
        {
            base.OnSave( content );
            // Child objects are written whenever they exist, whatever they contain. Only the page
            // field uses the emptiness check.
            if( _checkIn != null )
                content.SetProperty( "CheckIn", _checkIn );
            if( _publishingServer != null )
                content.SetProperty( "PublishingServer", _publishingServer );
            if( !Authoring.K2Field.IsNullOrEmpty( _sharePointPage ) )
                content.SetProperty( "SharePointPage", _sharePointPage );
            if( _publishingSchedule != null )
                content.SetProperty( "PublishingSchedule", _publishingSchedule );
        }

        protected override void Dispose( bool disposing )
        {
            // Each owned child is disposed once, and only on the disposing path.
            if( disposing )
            {
                if( _checkIn != null )
                    _checkIn.Dispose();
                if( _publishingServer != null )
                    _publishingServer.Dispose();
                if( _sharePointPage != null )
                    _sharePointPage.Dispose();
                if( _publishingSchedule != null )
                    _publishingSchedule.Dispose();
            }
            _checkIn = null;
            _publishingServer = null;
            _sharePointPage = null;
            _publishingSchedule = null;
            base.Dispose( disposing );
        }

        public virtual PublishingServerEvent Event
        {
            // Reaches the event through the container, taken as a PublishingServerEventItem, and
            // casts its Event to PublishingServerEvent.
            get { return ( Container as PublishingServerEventItem ).Event as PublishingServerEvent; }
        }

        public PublishingCheckIn CheckIn
        {
            get
            {
                // Each child getter follows the same rule: a null field is replaced by a new child
                // parented to this page.
                if( _checkIn == null ) CheckIn = new PublishingCheckIn( this );
                return _checkIn;
            }
            set { OnNotifyPropertyChanged<PublishingCheckIn>( "CheckIn", ref _checkIn, value ); }
        }

        public PublishingServer PublishingServer
        {
            get
            {
                if( _publishingServer == null ) PublishingServer = new PublishingServer( this );
                return _publishingServer;
            }
            set { OnNotifyPropertyChanged<PublishingServer>( "PublishingServer", ref _publishingServer, value ); }
        }

        public Authoring.K2Field SharePointPage
        {
            get
            {
                if( _sharePointPage == null ) SharePointPage = new Authoring.K2Field( this );
                return _sharePointPage;
            }
            set { OnNotifyPropertyChanged<Authoring.K2Field>( "SharePointPage", ref _sharePointPage, value ); }
        }

        public PublishingSchedule PublishingSchedule
        {
            get
            {
                if( _publishingSchedule == null ) PublishingSchedule = new PublishingSchedule( this );
                return _publishingSchedule;
            }
            set { OnNotifyPropertyChanged<PublishingSchedule>( "PublishingSchedule", ref _publishingSchedule, value ); }
        }

        /// <summary>
        /// No sibling list is exposed for a page.
        /// </summary>
        protected override System.Collections.IEnumerable ContainedList
        {
            get { return null; }
        }

        public override T Clone<T>()
        {
            PublishingPageBase clone = base.Clone<PublishingPageBase>();
            // Check-in, server and schedule are cloned from their backing fields without a null
            // check. Only the page field is guarded by the emptiness test.
            clone.CheckIn = _checkIn.Clone<PublishingCheckIn>();
            clone.PublishingServer = _publishingServer.Clone<PublishingServer>();
            if( !Authoring.K2Field.IsNullOrEmpty( _sharePointPage ) )
                clone.SharePointPage = _sharePointPage.Clone<Authoring.K2Field>();
            clone.PublishingSchedule = _publishingSchedule.Clone<PublishingSchedule>();
            return clone as T;
        }
    }
}
