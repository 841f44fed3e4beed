/*
 * Three typed collections hold the check-in, check-out and undo-check-out items of one
 * DocumentEventItem. Each keeps a reference to its owning event, so its convenience Add overload
 * can build an item already attached to that event and pass it to the base Add. The indexers and
 * RemoveAt accept only indexes from 0 to Count-1; any other index throws a plain Exception with
 * the message "Index was out of bounds". Name lookup returns -1 for every name, and Dispose drops
 * the event reference before the base cleanup.
 */
using System;
using System.Collections.Generic;

using SourceCode.Framework;

using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design;


namespace SourceCode.Workflow.Design.SharePoint.Documents
{
    /// <summary>
    /// Holds the check-in entries of one document event.
    /// </summary>
    public class CheckInCollection : PersistableObjectCollectionBase<DocumentEventItem, CheckInItem>
    {
        /// <summary>
        /// Kept so that new items built by the convenience Add can be bound to the same event
        /// passed to the base constructor.
        /// </summary>
        DocumentEventItem _docEventItem;

        public CheckInCollection(DocumentEventItem docEvent):base(docEvent)
        {
               _docEventItem = docEvent;
        }

        /// <summary>
        /// Returning -1 for every name means this collection reports no item for any name.
        /// </summary>
        protected override int GetItemIndexByName( string name )
        {
            return -1;
        }

        /// <summary>
        /// Builds a CheckInItem bound to the owning event from the given settings and appends it
        /// through Add. The index that Add returns is discarded.
        /// </summary>
        public void Add( K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename,
             bool usePartOfProcessItems, K2Field processField, string processFieldName, bool checkInMinor, bool overwriteMinor, bool checkInMajor, bool keepCheckOut, K2Field comment )
        {
            CheckInItem item = new CheckInItem( _docEventItem, siteUrl, docLibFolder, docLibName, filename,
                                       usePartOfProcessItems, processField, processFieldName, checkInMinor, overwriteMinor, checkInMajor, keepCheckOut, comment );
            Add( item );
        }

        public override int Add( CheckInItem item )
        {
            return base.Add( item );
        }

        /// <summary>
        /// Checks the range before delegating to the base indexer. With Count 3, for example,
        /// indexes 0 to 2 pass, while -1 or 3 throw Exception.
        /// </summary>
        public CheckInItem this[int index]
        {
            get
            {
                if ( ( index > -1 ) && ( index < Count ) )
                    return base[index];
                else
                    throw new Exception( "Index was out of bounds" );
            }
            set
            {
                if ( ( index > -1 ) && ( index < Count ) )  
                    base[index] = value;
                else
                    throw new Exception( "Index was out of bounds" );
            }
        }

        public override void Remove( CheckInItem item )
        {
            base.Remove( item );
        }

        /// <summary>
        /// Finds the item at a checked index and removes it through Remove, so positional removal
        /// follows the same path as removal by item.
        /// </summary>
        public override void RemoveAt( int index )
        {
            if ( ( index > -1 ) && ( index < Count ) )
                Remove( base[index] );
            else
                throw new Exception( "Index was out of bounds" );

        }

        /// <summary>
        /// Clears the event reference before the base cleanup runs, regardless of the disposing
        /// flag.
        /// </summary>
        protected override void Dispose( bool disposing )
        {            
            _docEventItem = null; 

            base.Dispose( disposing );
        }
    }


    /// <summary>
    /// Holds the check-out entries of one document event, with the same range checks and name rules
    /// as CheckInCollection.
    /// </summary>
    public class CheckOutCollection : PersistableObjectCollectionBase<DocumentEventItem, CheckOutItem>
    {
        DocumentEventItem _docEventItem;
        public CheckOutCollection(DocumentEventItem docEvent):base(docEvent)
        {
            _docEventItem = docEvent;
        }

        protected override int GetItemIndexByName( string name )
        {
            return -1;
        }

        /// <summary>
        /// Builds a CheckOutItem attached to the owning event and appends it. The returned index is
        /// not kept.
        /// </summary>
        public void Add( K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename,
             bool usePartOfProcessItems, K2Field processField, string processFieldName )
        {
            CheckOutItem item = new CheckOutItem( _docEventItem, siteUrl, docLibName, docLibFolder, filename,
                               usePartOfProcessItems, processField, processFieldName );
            Add( item );
        }

        public override int Add( CheckOutItem item )
        {
            return base.Add( item );
        }

        /// <summary>
        /// Reads and writes only within 0 to Count-1 and throws Exception for any other index.
        /// </summary>
        public override CheckOutItem this[int index]
        {
            get
            {
                if ( ( index > -1 ) && ( index < Count ) )
                    return base[index];
                else
                    throw new Exception( "Index was out of bounds" );
            }
            set
            {
                if ( ( index > -1 ) && ( index < Count ) )
                    base[index] = value;
                else
                    throw new Exception( "Index was out of bounds" );
            }
        }

        public override void Remove( CheckOutItem item )
        {
            base.Remove( item );
        }

        /// <summary>
        /// A valid index is turned into its item and removed through Remove; an index outside 0 to
        /// Count-1 throws before anything is removed.
        /// </summary>
        public override void RemoveAt( int index )
        {
            if ( ( index > -1 ) && ( index < Count ) )
                Remove( base[index] );
            else
                throw new Exception( "Index was out of bounds" );

        }

        protected override void Dispose( bool disposing )
        {
            _docEventItem = null;
            base.Dispose( disposing );
        }
    }


    /// <summary>
    /// Holds the undo-check-out entries of one document event, with the same rules as the other two
    /// collections.
    /// </summary>
    public class UndoCheckOutCollection : PersistableObjectCollectionBase<DocumentEventItem, UndoCheckOutItem>
    {
        DocumentEventItem _docEventItem;

        public UndoCheckOutCollection( DocumentEventItem docEvent )
            : base( docEvent )
        {
            _docEventItem = docEvent;
        }

        protected override int GetItemIndexByName( string name )
        {
            return -1;
        }

        /// <summary>
        /// Creates an UndoCheckOutItem bound to the owning event and adds it through the typed Add.
        /// </summary>
        public void Add( K2Field siteUrl, K2Field docLibName, K2Field docLibFolder, K2Field filename,
             bool usePartOfProcessItems, K2Field processField, string processFieldName )
        {
            UndoCheckOutItem item = new UndoCheckOutItem( _docEventItem, siteUrl, docLibName, docLibFolder, filename,
                                usePartOfProcessItems, processField, processFieldName );
            Add( item );
        }

        public override int Add( UndoCheckOutItem item )
        {
            return base.Add( item );
        }

        /// <summary>
        /// Range-checked access: an index from 0 to Count-1 reaches the base indexer, and any other
        /// index throws Exception.
        /// </summary>
        public UndoCheckOutItem this[int index]
        {
            get
            {
                if ( ( index > -1 ) && ( index < Count ) )
                    return base[index];
                else
                    throw new Exception( "Index was out of bounds" );
            }
            set
            {
                if ( ( index > -1 ) && ( index < Count ) )
                    base[index] = value;
                else
                    throw new Exception( "Index was out of bounds" );
            }
        }

        public override void Remove( UndoCheckOutItem item )
        {
            base.Remove( item );
        }

        /// <summary>
        /// Removes by item after checking the index, so the Remove override is called for
        /// positional removal too.
        /// </summary>
        public override void RemoveAt( int index )
        {
            if ( ( index > -1 ) && ( index < Count ) )
                Remove( base[index] );
            else
                throw new Exception( "Index was out of bounds" );

        }

        /// <summary>
        /// Drops the reference to the owning event, then lets the base collection finish its
        /// disposal.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            _docEventItem = null;
            base.Dispose( disposing );
        }
    }
}
