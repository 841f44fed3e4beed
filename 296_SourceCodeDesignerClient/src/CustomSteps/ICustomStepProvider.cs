using System.Collections.Generic;

namespace SourceCode.Designer.Client.CustomSteps
{
  public interface ICustomStepProvider
  {
        /// <summary>
        /// Returns custom step metadata from the repository.
        /// </summary>
        /// <param name="toolboxPath">Toolbox path of the step to be found.</param>
        /// <param name="name">Name of the step to be found.</param>
        /// <returns>Matching instance of ICustomStep</returns>
    ICustomStep GetCustomStep(string toolboxPath, string name);

        /// <summary>
        /// Returns custom step metadata from the repository.
        /// </summary>
        /// <param name="toolboxPath">Toolbox path used to filter the step objects that get returned.</param>
        /// <returns>Matching instance of ICustomStep</returns>
      IEnumerable<ICustomStep> GetCustomSteps(string toolboxPath = null);
  }
}
