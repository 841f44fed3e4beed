/*
 * Turns the inherited operation context into the single executable object that runs a user/group
 * field operation, and keeps that object in Result.
 */
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders
{
    class UserGroupFieldExecutableObjectBuilder : ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
    {
        public IList<IExecutableObject> Result { get; private set; }

        public UserGroupFieldExecutableObjectBuilder(IOperationContext executionInfo) : base(executionInfo)
        {
        }

        /// <summary>
        /// Each call builds a new executable object from OperationContext and replaces Result with
        /// a one-element list holding it. Result is null until the first call and afterwards holds
        /// only the latest object.
        /// </summary>
        public IExecutableObject Create()
        {
            var executableObject = new UserGroupFieldExecutableObject(OperationContext);
            Result = new List<IExecutableObject>
            {
                executableObject
            };

            return executableObject;
        }
    }
}
