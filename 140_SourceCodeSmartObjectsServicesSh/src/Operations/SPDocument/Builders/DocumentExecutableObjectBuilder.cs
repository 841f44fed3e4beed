/*
 * Builds the executable object for a document operation: Create wraps the operation context passed
 * to the constructor in a new DocumentExecutableObject. It returns that object and also exposes it
 * through Result as a one-item list.
 */
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders
{
    internal class DocumentExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        #region Constructors

        public DocumentExecutableObjectBuilder(IOperationContext executionInfo)
            : base(executionInfo)
        {

        }

        #endregion

        #region Properties

        /// <summary>
        /// Stays null until Create runs, and each call replaces it with a new list, so it holds
        /// only the latest object.
        /// </summary>
        public System.Collections.Generic.IList<IExecutableObject> Result { get; private set; }

        #endregion

        #region IExecutableObjectBuilder members

        public IExecutableObject Create()
        {
            var documentExecutableObject = new DocumentExecutableObject(OperationContext);
            Result = new System.Collections.Generic.List<IExecutableObject>() { documentExecutableObject };
            return documentExecutableObject;
        }

        #endregion
    }
}
