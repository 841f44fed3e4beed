namespace SourceCode.Install.Package.Targets
{
   /// <summary>
   /// Event arguments for target completed
   /// </summary>
   public class TargetCompletedEventArgs : System.EventArgs
   {
      /// <summary>
      /// The target that completed
      /// </summary>
      public Target Target { get; set; }

      /// <summary>
      /// Indicates if the target completed successfully.
      /// </summary>
      public bool Success { get; set; }

      /// <summary>
      /// Initializes a new instance of the <see cref="TargetCompletedEventArgs"/> class.
      /// </summary>
      /// <param name="target">The target.</param>
      /// <param name="success">if set to <c>true</c> [success].</param>
      public TargetCompletedEventArgs(Target target, bool success)
      {
         // Success is stored as given, so a false value still reports the target as completed,
         // only not successfully.
         this.Target = target;
         this.Success = success;
      }
   }
}
