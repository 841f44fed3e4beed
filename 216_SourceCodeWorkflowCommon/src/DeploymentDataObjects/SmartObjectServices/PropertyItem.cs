/*
 * Describes one smart object property: name, display name and its postfix, a description, a
 * PropertyDataType, a system flag and a metadata string. The constructor fills Name, DisplayName
 * and Description with String.Empty, sets DataType to None and sets IsSystem to false.
 * DisplayNamePostFix and MetaData stay null until assigned. Dispose nulls all five strings and
 * keeps the data type and flag.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class PropertyItem : IDisposable
    {
        /// <summary>
        /// None is declared first, so it equals zero, the default of an unassigned field; the
        /// constructor also sets it explicitly.
        /// </summary>
        public enum PropertyDataType
        {
            None,
            Autonumber,
            Datetime,
            Decimal,
            File,
            Image,
            Memo,
            Multivalue,
            Number,
            Text,
            Yesno,
            Xml,
            Money,
            TimeSpan,
            Container
        }

        #region Private Field Members
        private string _name;
        private string _displayname;
        private string _displaynamepostfix;
        private string _description;
        private PropertyItem.PropertyDataType _datatype;
        private bool _issystem;
        private string _metadata;
        private bool _isDisposed;
        #endregion

        #region Construction
        /// <summary>
        /// DisplayNamePostFix and MetaData are not set here, so code that reads them must allow for
        /// null.
        /// </summary>
        public PropertyItem()
        {
            Name = string.Empty;
            DisplayName = string.Empty;
            Description = string.Empty;
            DataType = PropertyItem.PropertyDataType.None;
            IsSystem = false;
        }
        #endregion

        #region Properties
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string DisplayName
        {
            get { return _displayname; }
            set { _displayname = value; }
        }

        public string DisplayNamePostFix
        {
            get { return _displaynamepostfix;}
            set { _displaynamepostfix = value;}
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public PropertyDataType DataType
        {
            get { return _datatype; }
            set { _datatype = value; }
        }

        public bool IsSystem
        {
            get { return _issystem; }
            set { _issystem = value; }
        }

        public string MetaData
        {
            get { return _metadata; }
            set { _metadata = value; }
        }
        #endregion

        #region Destructor & Dispose
        ~PropertyItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        /// <summary>
        /// _isDisposed short-circuits a second call, and SuppressFinalize stops the finalizer from
        /// clearing the fields again.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Clears every string field, including the two the constructor left null; DataType and
        /// IsSystem stay readable afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _name = null;
            _displayname = null;
            _displaynamepostfix = null;
            _description = null;
            _metadata = null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
