namespace SourceCode.Designer.Client.CustomSteps
{
    public interface ICustomStepManager
  {
    /// <summary>
    /// The result also carries the SVG analysis of the step icon.
    /// </summary>
    ICustomStepResult SaveCustomStep(ICustomStep customStep);

      /// <summary>
      /// Deletes a custom step from the repository.
      /// </summary>
      /// <param name="customStep">The custom step to delete.</param>
      /// <returns>A value indicating if the deletion was successful.</returns>
    bool DeleteCustomStep(ICustomStep customStep);
  }
}
