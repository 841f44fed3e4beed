namespace SourceCode.WebDesigner.ServerProvider
{
  using System;
  using System.Data;

  /// <summary>
  /// The data reader extensions.
  /// </summary>
  public static class DataReaderExt
  {
    #region Public Methods

    /// <summary>
    /// The safe get string.
    /// </summary>
    /// <param name="reader">
    /// The reader.
    /// </param>
    /// <param name="columnName">
    /// The column name.
    /// </param>
    /// <returns>
    /// The <see cref="string"/>.
    /// </returns>
    public static string SafeGetString(this IDataReader reader, string columnName)
    {
      // Indexing by a missing column name throws; only DBNull is mapped.
      var obj = reader[columnName];
      if (obj == DBNull.Value)
      {
        return string.Empty;
      }

      // A non-string column throws InvalidCastException.
      return (string)obj;
    }

    /// <summary>
    /// The safe get int.
    /// </summary>
    /// <param name="reader">
    /// The reader.
    /// </param>
    /// <param name="columnName">
    /// The column name.
    /// </param>
    /// <returns>
    /// The <see cref="int"/>.
    /// </returns>
    public static int SafeGetInt(this IDataReader reader, string columnName)
    {
      var obj = reader[columnName];
      if (obj == DBNull.Value)
      {
        // int.MinValue stands for NULL, so a real value of int.MinValue cannot be told apart from
        // it.
        return int.MinValue;
      }

      return (int)obj;
    }
    #endregion
  }
}
