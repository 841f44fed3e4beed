using System;
using System.Text;
using SourceCode.Forms.Client.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
    /// <summary>
    /// Represents a form control that is part of a form's validation group on the management server.
    /// </summary>
    public sealed class ValidationGroupControl : IClientObjectWithGuid
    {
        private Guid _guid;
        private Guid _contextGuid;
        private Guid? _controlGuid;
        private string _controlName;
        private string _controlDisplayName;
        private bool _isRequired;
        private ValidationGroup _validationGroup;
        private LogicalExpressionCollection _conditions;
        private Guid _instanceGuid;
        
        private ValidationGroupControl()
        {
        }

        internal ValidationGroupControl(ValidationGroup eventObject)
        {
            _validationGroup = eventObject;
        }

        /// <summary>
        /// Gets the unique identifier for this item.
        /// </summary>
        public Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// Gets the unique identifier of the control row.
        /// </summary>
        public Guid ContextGuid
        {
            get { return _contextGuid; }
        }

        /// <summary>
        /// Gets the unique identifier for the form control.
        /// </summary>
        public Guid? ControlGuid
        {
            get { return _controlGuid; }
        }

        /// <summary>
        /// Gets the name of the control.
        /// </summary>
        public string ControlName
        {
            get { return _controlName; }
        }

        /// <summary>
        /// Gets the display name of the control.
        /// </summary>
        public string ControlDisplayName
        {
            get { return _controlDisplayName; }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
        }

        /// <summary>
        /// Gets the <see cref="ValidationGroup"/> where this control is located.
        /// </summary>
        public ValidationGroup ValidationGroup
        {
            get { return _validationGroup; }
        }

        /// <summary>
        /// Gets the collection of conditions that must be met this item.
        /// </summary>
        public LogicalExpressionCollection Conditions
        {
            get { return _conditions; }
        }

        /// <summary>
        /// Gets the unique identtifier of an instance of the control.
        /// </summary>
        public Guid InstanceGuid
        {
            get { return _instanceGuid; }
        }

        //*************************************
        internal void Load(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // Order is guid, context guid, required flag, optional control guid, name, display
            // name, instance guid, then optional conditions.
            _guid = ax.GetGuid();
            _contextGuid = ax.GetGuid();
            _isRequired = ax.GetBool();

            // The control guid is in the archive only when its flag is set; otherwise it is null
            // rather than an empty guid.
            if (ax.GetBool())
                _controlGuid = ax.GetGuid();
            else
                _controlGuid = null;

            _controlName = ax.GetString();
            _controlDisplayName = ax.GetString();
            _instanceGuid = ax.GetGuid();

            // Without this flag Conditions stays null, so callers must check for null before
            // enumerating.
            if (ax.GetBool())
            {
                _conditions = new LogicalExpressionCollection();
                _conditions.Load(ax);
            }
            else
            {
                _conditions = null;
            }
        }
    }
}
