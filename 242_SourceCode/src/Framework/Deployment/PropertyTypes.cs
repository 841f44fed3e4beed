using System.ComponentModel.Design;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;
using Microsoft.Build.Execution;
using Microsoft.Build.Evaluation;

namespace SourceCode.Framework.Deployment
{
    /// <summary>
    /// Defines the type of a <see cref="DeploymentProperty" />
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// Defines an input property on a deployable.
        /// </summary>
        Input,
        /// <summary>
        /// Defines an output property on a deployable.
        /// </summary>
        Output,
        /// <summary>
        /// Defines a reserved property on a deployable.
        /// </summary>
        Reserved,
    }

    /// <summary>
    /// Defines the value of a <see cref="DeploymentProperty" />
    /// </summary>
    public enum PropertyValueType
    {
        /// <summary>
        /// The value is a variable.
        /// </summary>
        Variable,
        /// <summary>
        /// The value is a constant.
        /// </summary>
        Constant
    }
}
