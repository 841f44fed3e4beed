/*
 * Three outcomes for a transaction step: continue, stop or roll back.
 */
using SourceCode.ComponentModel.Services;

namespace SourceCode.Runtime.Services.SmartObjects
{
  #region Enums

  public enum TransactionType
  {
    Continue,
    Stop,
    Rollback
  }
  #endregion
}
