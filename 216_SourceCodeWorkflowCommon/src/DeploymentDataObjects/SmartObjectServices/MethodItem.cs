/*
 * Describes one smart object method by name, display name, description and a MethodType kind. The
 * constructor sets the strings to String.Empty and the kind to None. Disposal clears the strings,
 * keeps Type, and uses _isDisposed so that a second call does nothing.
 */
using System;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class MethodItem : IDisposable
    {
        /// <summary>
        /// None is declared first, so it equals zero; that makes it the default of an unassigned
        /// field as well as the value the constructor sets.
        /// </summary>
        public enum MethodType
        {
            None,
            Create,
            Delete,
            Execute,
            List,
            Read,
            Update,
            Report
        }

        #region Private Field Members
        private string _name;
        private string _displayname;
        private string _description;
        private MethodItem.MethodType _type;
        private bool _isDisposed;
        #endregion

        #region Construction
        public MethodItem()
        {
            Name = String.Empty;
            DisplayName = String.Empty;
            Description = String.Empty;
            Type = MethodItem.MethodType.None;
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

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public MethodItem.MethodType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        #endregion

        #region Desctructor & Dispose
        ~MethodItem()
        {
            Dispose(false);
            _isDisposed = true;
        }
        public void Dispose()
        {
            if (_isDisposed)
                return;
            Dispose(true);
            GC.SuppressFinalize(this);
            _isDisposed = true;
        }
        /// <summary>
        /// Type is an enum value that keeps its kind after disposal; only the three strings become
        /// null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _name = null;
            _displayname = null;
            _description = null;
        }
        public bool IsDisposed
        {
            get { return _isDisposed; }
        }
        #endregion
    }
}
