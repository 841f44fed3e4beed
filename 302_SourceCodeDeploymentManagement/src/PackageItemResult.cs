using System;
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.Management
{
    /// <summary>
    /// What a packaging run reports: whether items were packaged, the validation results of the
    /// items and of the model, and the server's model properties.
    /// </summary>
    [Serializable]
    public class PackageItemResult
    {
        public PackageItemResult(IValidationResults validationResults, bool itemsPackaged)
            : this(validationResults, null, itemsPackaged, null)
        {
        }

        public PackageItemResult(IValidationResults validationResults, IValidationResults modelValidationResults, bool itemsPackaged, IModelProperties serverModelProperties)
        {
            ValidationResults = validationResults;
            ModelValidationResults = modelValidationResults;
            ItemsPackaged = itemsPackaged;
            ServerModelProperties = serverModelProperties;
        }

        public IValidationResults ValidationResults { get; private set; }

        public IValidationResults ModelValidationResults { get; private set; }

        public bool ItemsPackaged { get; private set; }

        public IModelProperties ServerModelProperties { get; private set; }
    }
}
