using System;
using System.Text;
using SourceCode.Forms.Client.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a form's validation group on the management server.
    /// </summary>
    public sealed class ValidationGroup : IClientObject, IClientObjectWithGuid, IClientObjectWithName
    {
        private Guid _guid;
        private string _name;
        private string _message;
        private LogicalExpressionCollection _conditions;
        private ValidationGroupControlCollection _controls;

        internal ValidationGroup()
        {
        }

        /// <summary>
        /// Gets the unique identifier for this item.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the name for this item.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets the error message for this item.
        /// </summary>
        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Gets the collection of conditions that must be met this item.
        /// </summary>
        public LogicalExpressionCollection Conditions
        {
            get { return _conditions; }
        }


        /// <summary>
        /// Gets the form controls that are a part of this validation group.
        /// </summary>
        public ValidationGroupControlCollection Controls
        {
            get
            {
                if (_controls == null)
                    _controls = new ValidationGroupControlCollection(this);
                return _controls;
            }
        }


        //*************************************
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Fields are read as guid, name and message, then two collections, each behind a
            // presence flag.
            _guid = ax.GetGuid();
            _name = ax.GetString();
            _message = ax.GetString();

            // With no conditions flag, Conditions stays null because it has no lazy default,
            // unlike Controls.
            if (ax.GetBool())
            {
                _conditions = new LogicalExpressionCollection();
                _conditions.Load(ax);
            }
            else
            {
                _conditions = null;
            }

            // When absent, the field is reset to null and the Controls getter later yields an
            // empty collection.
            if (ax.GetBool())
            {
                _controls = new ValidationGroupControlCollection(this);
                _controls.Load(ax);
            }
            else
            {
                _controls = null;
            }
        }
    }
}
