/*
 * Describes one validation finding: a message, a warning flag, an optional help keyword and the
 * persistable object it concerns. FileName is not stored. Each read finds it by climbing from the
 * owner through its containers to the nearest IProjectFile.
 */
namespace SourceCode.Framework
{
    public sealed class ValidationError : System.IDisposable
    {
        #region Fields

        private bool _isWarning;
        private string _message;
        private string _helpKeyword;
        private PersistableObject _owner;

        #endregion

        #region Constructors

        /// <summary>
        /// With only a message, Owner is null and IsWarning is false, so FileName returns an empty
        /// string.
        /// </summary>
        public ValidationError(string message)
        {
            _message = message;
        }

        public ValidationError(string message, PersistableObject owner) : this(message)
        {
            Owner = owner;
            IsWarning = false;
        }
        
        public ValidationError(string message, bool isWarning, PersistableObject owner) : this(message, owner)
        {
            IsWarning = isWarning;
        }

        public ValidationError(string message, bool isWarning, PersistableObject owner, string helpKeyword) : this(message, isWarning, owner)
        {
            HelpKeyword = helpKeyword;
        }

        public ValidationError(string message, PersistableObject owner, string helpKeyword) : this(message, false, owner, helpKeyword)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts at the owner if it is itself a container, otherwise at the owner's container,
        /// then follows Container upward until it reaches an IProjectFile or null. For example, an
        /// owner inside a wizard inside a project file resolves to that file, while a null owner
        /// gives null.
        /// </summary>
        private IProjectFile GetProjectFile()
        {
            PersistableContainerObject container = null;
            if (_owner is PersistableContainerObject)
            {
                container = _owner as PersistableContainerObject;
            }
            else if (_owner != null)
            {
                container = _owner.Container;
            }

            while(container != null && !(container is IProjectFile))
            {
                container = container.Container;
            }

            return container as IProjectFile;
        }

        #endregion

        #region Properties

        public string FileName
        {
            get
            {
                IProjectFile file = GetProjectFile();
                if(file == null)
                {
                    return string.Empty;
                }

                return file.FullFileName;
            }
        }

        public string HelpKeyword
        {
            set { _helpKeyword = value;}
            get { return _helpKeyword;}
        }

        public PersistableObject Owner
        {
            set { _owner = value; }
            get { return _owner;}
        }

        public string Message
        {
            set { _message = value; }
            get { return _message; }
        }

        public bool IsWarning
        {
            set { _isWarning = value; }
            get { return _isWarning;}
        }
        #endregion
        /// <summary>
        /// Clears the message, help keyword and owner. There is no disposed flag, so repeated calls
        /// just clear again, and FileName then returns an empty string.
        /// </summary>
        public void Dispose()
        {
            _message = null;
            _helpKeyword = null;
            _owner = null;
            System.GC.SuppressFinalize(this);
        }
    }
}
