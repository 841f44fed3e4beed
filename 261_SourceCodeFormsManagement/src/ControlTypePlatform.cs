namespace SourceCode.Forms.Management {
    /// <summary>
    /// Specifies the platform under which an implementation is located, whether it's
    /// ASPNET or a Custom Control, this will help the view designer.
    /// </summary>
    /// <remarks>
    /// New entries must be added at the end of the enum and the previous values
    /// cannot be modified.
    /// </remarks>
  public enum ControlTypePlatform {
      /// <summary>
        /// This designates the <see cref="ControlTypeImplementationInfo.Id"/> property should match ASPX.CS.
        /// </summary>
            ASPNET = 0,

        /// <summary>
        /// This control type is used for controls created with the Forms Control Wizard.
        /// </summary>
        CustomControl,
    }
}
