using System.ComponentModel.Design;
using SourceCode.Framework;
using SourceCode.ProjectSystem;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Provides data for the copy paste command processing event.
    /// </summary>
    public class CopyPasteCommandEventArgs : ViewCommandEventArgs
    {
        /// <summary>
        /// The result starts as Unsupported until a handler changes it.
        /// </summary>
        QueryCommandResult _result;
        ViewCopyObject _viewCopyObject;

        /// <summary>
        /// Creates a new instance of the <see cref="CopyPasteCommandEventArgs"/> class.
        /// </summary>
        public CopyPasteCommandEventArgs(CommandID commandID, ViewCopyObject viewCopyObject) : base(commandID) 
        { 
            // The copy object is stored as given and may be null.
            _viewCopyObject = viewCopyObject;
            _result = QueryCommandResult.Unsupported;
        }

        /// <summary>
        /// Gets the copy object.
        /// </summary>
        public ViewCopyObject ViewCopyObject 
        {
            get
            {
                return _viewCopyObject;
            }
        }


        /// <summary>
        /// Gets or sets the query result.
        /// </summary>
        public QueryCommandResult Result
        {
            get { return _result; }
            set { _result = value; }
        }
    }
}
