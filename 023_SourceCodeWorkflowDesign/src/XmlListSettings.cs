using System;
using System.Text;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// XmlListSettings.
    /// </summary>
	public class XmlListSettings : IDisposable
	{
        /// <summary>
        /// Names of the values inside each list item, written as elements or, with
        /// ChildAsAttribute, as attributes.
        /// </summary>
        string[] _childElementNames;

        string _rootName;

        string _elementName;

        bool _omitRoot;

        bool _childAsAttribute;

        bool _isDisposed;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlListSettings"/> class.
        /// </summary>
        public XmlListSettings()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlListSettings"/> class.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="childElementNames">The child element names.</param>
        public XmlListSettings(string elementName, params string[] childElementNames)
        {
            // Constructors without a root name leave the list unwrapped; supplying a root name
            // turns OmitRoot back off.
            _omitRoot = true;
            _elementName = elementName;
            _childElementNames = childElementNames;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XmlListSettings"/> class.
        /// </summary>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="childElementNames">The child element names.</param>
        /// <param name="childAsAttribute">if set to <c>true</c> [child as attribute].</param>
        public XmlListSettings(string elementName, string[] childElementNames, bool childAsAttribute)
            : this(elementName, childElementNames)
        {
            _childAsAttribute = childAsAttribute;
        }
		
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlListSettings"/> class.
        /// </summary>
        /// <param name="rootName">Name of the root.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="childElementNames">The child element names.</param>
        public XmlListSettings(string rootName, string elementName, string[] childElementNames)
            : this(elementName, childElementNames)
        {
            // Runs after the chained constructor has set OmitRoot to true, so this overrides it.
            _omitRoot = false;
            _rootName = rootName;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="XmlListSettings"/> class.
        /// </summary>
        /// <param name="rootName">Name of the root.</param>
        /// <param name="elementName">Name of the element.</param>
        /// <param name="childElementNames">The child element names.</param>
        /// <param name="childAsAttribute">if set to <c>true</c> [child as attribute].</param>
        public XmlListSettings(string rootName, string elementName, string[] childElementNames, bool childAsAttribute)
            : this(rootName, elementName, childElementNames)
        {
            _childAsAttribute = childAsAttribute;
        }

        #endregion
        #region Public Properties
        /// <summary>
        /// Gets or sets the child element names.
        /// </summary>
        /// <value>The child element names.</value>
        public string[] ChildElementNames
        {
            get
            {
                return _childElementNames;
            }
            set
            {
                _childElementNames = value;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether to [omit root].
        /// </summary>
        /// <value><c>true</c> if [omit root]; otherwise, <c>false</c>.</value>
        public bool OmitRoot
        {
            get
            {
                return _omitRoot;
            }
            set
            {
                _omitRoot = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a list's values should be placed as the same child element or as an attribute.
        /// </summary>
        /// <value><c>true</c> if [child as attribute]; otherwise, <c>false</c>.</value>
        public bool ChildAsAttribute
        {
            get
            {
                return _childAsAttribute;
            }
            set
            {
                _childAsAttribute = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the root.
        /// </summary>
        /// <value>The name of the root.</value>
        public string RootName
        {
            get
            {
                return _rootName;
            }
            set
            {
                _rootName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the element.
        /// </summary>
        /// <value>The name of the element.</value>
        public string ElementName
        {
            get
            {
                return _elementName;
            }
            set
            {
                _elementName = value;
            }
        }
        #endregion 
        #region Public Methods

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.</returns>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // RootName is left out when the root is omitted, so the text form depends on OmitRoot
            // as well as on the names.
            if (!_omitRoot)
            {
                stringBuilder.AppendFormat("RootName={0};", this._rootName);
            }

            stringBuilder.AppendFormat("ElementName={0};", this._elementName);
            stringBuilder.AppendFormat("ChildAsAttribute={0};", this._childAsAttribute);
            
            // Names are joined with colons; a null or empty array adds nothing. Example: names
            // {"A","B"} give "ChildElementNames=A:B".
            if (null != _childElementNames)
            {
                if (_childElementNames.Length > 0)
                {
                    stringBuilder.Append("ChildElementNames=");
                }

                for (int i = 0; i < _childElementNames.Length; i++)
                {
                    stringBuilder.Append(_childElementNames[i]);

                    if (i < _childElementNames.Length - 1)
                    {
                        stringBuilder.Append(":");
                    }
                }
            }

            return stringBuilder.ToString();
        }
        #endregion
        #region Deconstructor

        /// <summary>
        /// Finalizes an instance of the <see cref="XmlListSettings"/> class.
        /// </summary>
        ~XmlListSettings()
        {
            // Do not re-create Dispose clean-up code here.
            // Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
            // The flag is set after Dispose(false), so IsDisposed is already true if the object is
            // reached again during finalization.
            _isDisposed = true;
        }

        #region IDisposable Implementation


        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            if (_isDisposed)
            {
                // Repeated calls are ignored after the first disposal.
                return;
            }

            Dispose(true);
            // Finalization is suppressed because cleanup has already run once.
            GC.SuppressFinalize(this);

            _isDisposed = true;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            {
                // Only the names array is released; the string settings stay readable after
                // disposal.
                _childElementNames = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has been disposed.
        /// </summary>
        /// <value><c>true</c> if disposed; otherwise, <c>false</c>.</value>
        public bool IsDisposed
        {
            get
            {
                return _isDisposed;
            }
        }
        #endregion
        #endregion
    }
}
