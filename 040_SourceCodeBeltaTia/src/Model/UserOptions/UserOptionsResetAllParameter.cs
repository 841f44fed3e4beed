namespace SourceCode.BeltaTia.Model.UserOptions
{
  using System.ComponentModel.DataAnnotations;

  /// <summary>
  /// User Options Reset All Parameter class
  /// </summary>
  public class UserOptionsResetAllParameter : BaseParameterObject
  {
  }
}
