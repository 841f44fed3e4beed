/*
 * Holds the outcome of an operation as a success flag and a message, and writes it into a result
 * DataTable as one row whose columns are named by the two constants.
 */
using System.Data;
using SourceCode.SmartObjects.Services.AzureActiveDirectory.Extensions;

namespace SourceCode.SmartObjects.Services.AzureActiveDirectory
{
  public class ReturnStatus
  {
    #region Properties
    private const string _statusMessage = "StatusMessage";
    private const string _succeeded = "Succeeded";

    public static string MessageProperty
    {
      get
      {
        return _statusMessage;
      }
    }

    public static string SucceededProperty
    {
      get
      {
        return _succeeded;
      }
    }

    public string Message
    {
      get;
      set;
    }

    public bool Success
    {
      get;
      set;
    }
    #endregion

    #region Methods

    public static void AddRow(DataTable dataTable, ReturnStatus status)
    {
      // A null status adds no row.
      if (status == null)
      {
        return;
      }
      DataRow dataRow = dataTable.NewRow();
      dataRow.SetValue(ReturnStatus._succeeded, status.Success);
      dataRow.SetValue(ReturnStatus._statusMessage, status.Message);
      dataTable.Rows.Add(dataRow);
    }

    public static ReturnStatus Create(bool success, string message, params object[] args)
    {
      // The message is formatted only when arguments are given, so a message with literal braces
      // and no arguments passes through unchanged; Create(false, "Failed {0}", "x") gives "Failed
      // x".
      if (args != null && args.Length != 0)
      {
        message = string.Format(message, args);
      }
      return new ReturnStatus()
      {
        Success = success,
        Message = message
      };
    }

    public static ReturnStatus CreateFail(string message, params object[] args)
    {
      return ReturnStatus.Create(false, message, args);
    }

    public static ReturnStatus CreateSuccess(string message, params object[] args)
    {
      return ReturnStatus.Create(true, message, args);
    }
    #endregion
    public ReturnStatus()
    {
    }
  }
}
