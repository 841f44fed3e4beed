/*
 * Writes generation debugging artifacts to a database log, each stored as a named file entry
 * through one stored procedure. A caller first calls Enable to pick lite or verbose mode; until
 * then every method does nothing. Lite mode records parsed app definitions, exceptions and timing
 * rows, and verbose mode adds view, form and SmartObject definitions. Timings build up in memory
 * between NewStopwatch and WriteStopwatch and are stored by WriteStopwatchLog. Every write goes
 * through WriteToDebugLog under appSystemName.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Services.AppWizard.Generation;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;

namespace SourceCode.SmartObjects.Services.AppWizard.Debugging;

internal class DebugOutput
{
  /// <summary>
  /// Used as the AppName of every log entry; nothing in this class assigns it, so it must be set
  /// before anything is written.
  /// </summary>
  internal string appSystemName;
  /// <summary>
  /// Only Enable sets these flags and nothing clears them, so calling Enable(true) and then
  /// Enable(false) leaves both on.
  /// </summary>
  protected bool _logLite;
  protected bool _logVerbose;
  /// <summary>
  /// CSV text appended by WriteStopwatch, one row per timing; it is never cleared, so each
  /// WriteStopwatchLog stores every row gathered so far.
  /// </summary>
  protected string _stopwatchLog = string.Empty;

  /// <summary>
  /// Frame 0 is this method and frame 1 is its caller; NoInlining keeps this method as its own
  /// frame so that frame 1 stays the caller. Called from ReserializeSchemaObject it returns
  /// "DebugOutput.ReserializeSchemaObject".
  /// </summary>
  [MethodImpl(MethodImplOptions.NoInlining)]
  internal static string GetCurrentMethod()
  {
    StackTrace st = new StackTrace();
    StackFrame sf = st.GetFrame(1);

    return sf.GetMethod().DeclaringType.Name + "." + sf.GetMethod().Name;
  }

  /// <summary>
  /// Returns the caller's source line, which StackFrame reports as 0 when no debug symbols are
  /// available.
  /// </summary>
  internal static int GetLineNumber()
  {
    StackFrame frame = new StackFrame(1, true);

    return frame.GetFileLineNumber();
  }

  /// <summary>
  /// true turns on verbose logging and false turns on lite logging; verbose-gated methods stay
  /// silent in lite mode, while lite-gated ones run in both modes.
  /// </summary>
  internal void Enable(bool verbose)
  {
    if (verbose)
    {
      _logVerbose = true;
    }
    else
    {
      _logLite = true;
    }
  }

  /// <summary>
  /// Stores the parsed app object as an InputXML entry in either mode; GetCurrentMethod is called
  /// from here, so the name reads
  /// "_AppDefinition_DebugOutput.ReserializeSchemaObject_PostParseSchema_&lt;n&gt;.xml".
  /// </summary>
  internal void ReserializeSchemaObject(XmlAppObject xmlApp)
  {
    if (_logVerbose || _logLite)
    {
      //Generate XML
      string fileName = "_AppDefinition_" + GetCurrentMethod() + "_PostParseSchema_" + GetLineNumber() + ".xml";
      XmlSerializer xmlGenerator = new XmlSerializer(typeof(XmlAppObject));
      string fileDefinition;
      // The StringWriter turns the serialized XML into a string, which the log procedure takes as
      // FileContent.
      using (StringWriter sw = new StringWriter())
      {
        xmlGenerator.Serialize(sw, xmlApp);
        fileDefinition = sw.ToString();
      }

      WriteToDebugLog(appSystemName, fileName, fileDefinition, ArtifactType.InputXML);
    }
  }

  internal void WriteDefinitionToDebugLog(ArtifactType artifactType, Guid guid, string method, string name, int line, bool isK2Incoming)
  {
    if (_logVerbose)
    {
      string content = string.Empty;

      // Only views and forms are fetched from the forms server; any other artifact type leaves
      // content empty, and the IsNullOrEmpty check below then writes nothing.
      switch (artifactType)
      {
        case ArtifactType.Artefact_View:
          content = ConnectionSettings.FormsManager.GetViewDefinition(guid);
          break;
        case ArtifactType.Artefact_Form:
          content = ConnectionSettings.FormsManager.GetFormDefinition(guid);
          break;
        default:
          break;
      }

      if (!string.IsNullOrEmpty(content))
      {
        WriteStringToDebugLog(artifactType, content, method, name, line, isK2Incoming);
      }
    }
  }

  internal void WriteStringToDebugLog(ArtifactType artifactType, string content, string method, string name, int line, bool isK2Incoming)
  {
    if (_logVerbose)
    {
      string direction = isK2Incoming ? "in" : "out";
      string fileName = method + "_" + name + "_" + line + "_" + direction + ".xml";
      WriteToDebugLog(appSystemName, fileName, content, artifactType);
    }
  }

  internal void WritePublishedSmartObjects(IntermediateApp iApp)
  {
    if (_logVerbose)
    {
      foreach (IntermediateAppComponent iAppComponent in iApp.AppComponents)
      {
        foreach (IntermediateSmartObject iSmartObject in iAppComponent.IntermediateSmartObjects)
        {
          // Each SmartObject is fetched again from the server and written as an outgoing
          // Artefact_SMO entry, one round trip per object, named after this method and the
          // object's SystemName.
          WriteStringToDebugLog(ArtifactType.Artefact_SMO, ConnectionSettings.SmartObjectClientServer.GetSmartObject(iSmartObject.Guid).ToXml(), GetCurrentMethod(), iSmartObject.SystemName, GetLineNumber(), false);
        }
      }
    }
  }

  internal void SerializeToXML(ViewInfo viewInfo, string method, int line)
  {
    if (_logVerbose)
    {
      var serializer = new XmlSerializer(typeof(XmlViewInfo));

      string fileName = method + "_" + viewInfo.Name + "_" + line + "_out.xml";
      // Copies ViewInfo into plain public fields that XmlSerializer can write; Source stays null
      // when absent, while States and Parameters are reduced to their ToString text.
      XmlViewInfo xmlInfo = new XmlViewInfo
      {
        Guid = viewInfo.Guid,
        Type = viewInfo.Type,
        Name = viewInfo.Name,
        DisplayName = viewInfo.DisplayName,
        Description = viewInfo.Description,
        Source = viewInfo.Source?.ToString(),
        CreatedBy = viewInfo.CreatedBy,
        CreatedDate = viewInfo.CreatedDate,
        ModifiedBy = viewInfo.ModifiedBy,
        ModifiedDate = viewInfo.ModifiedDate,
        Version = viewInfo.Version,
        IsCheckedOut = viewInfo.IsCheckedOut,
        CheckedOutBy = viewInfo.CheckedOutBy,
        IsSystem = viewInfo.IsSystem,
        IsInternal = viewInfo.IsInternal,
        IsAnonymous = viewInfo.IsAnonymous,
        IsOffline = viewInfo.IsOffline,
        States = viewInfo.States.ToString(),
        Parameters = viewInfo.Parameters.ToString(),
        CreationMethod = viewInfo.CreationMethod
      };

      string fileDefinition;
      using (StringWriter sw = new StringWriter())
      {
        serializer.Serialize(sw, xmlInfo);
        fileDefinition = sw.ToString();
      }

      WriteToDebugLog(appSystemName, fileName, fileDefinition, ArtifactType.Artefact_View);
    }
  }

  internal void SerializeException(string message, string detail, string trace)
  {
    if (_logLite || _logVerbose)
    {
      // One fixed name per app, so every exception logged for that app carries the same file name.
      string fileName = "_EXCEPTION." + appSystemName + ".xml";
      XmlException xmlException = new XmlException
      {
        message = message,
        detail = detail,
        trace = trace
      };

      XmlExceptionApp xmlExceptionApp = new XmlExceptionApp
      {
        exception = xmlException
      };

      //serialize with reflection, could be handled programmatically and less elegantly
      XmlSerializer xmlGenerator = new XmlSerializer(typeof(XmlExceptionApp));
      string fileDefinition;
      using (StringWriter sw = new StringWriter())
      {
        xmlGenerator.Serialize(sw, xmlExceptionApp);
        fileDefinition = sw.ToString();
      }

      WriteToDebugLog(appSystemName, fileName, fileDefinition, ArtifactType.ExceptionXML);
    }
  }

  /// <summary>
  /// Returns a running stopwatch, or null when logging is off; WriteStopwatch checks the same flags
  /// before stopping it, so while the mode is unchanged a null from here is never touched.
  /// </summary>
  internal Stopwatch NewStopwatch()
  {
    if (_logLite || _logVerbose)
    {
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();
      return stopwatch;
    }
    else
    {
      return null;
    }
  }

  internal void WriteStopwatch(string context, string objectName, Stopwatch stopwatch)
  {
    if (_logLite || _logVerbose)
    {
      stopwatch.Stop();
      // Appends a CSV row of milliseconds, context and object name; 1250 ms with context
      // "CreateView" and object "Orders" adds "1250,CreateView,Orders".
      _stopwatchLog += stopwatch.ElapsedMilliseconds.ToString() + "," + context + "," + objectName + System.Environment.NewLine;
    }
  }

  internal void WriteStopwatchLog()
  {
    if (_logLite || _logVerbose)
    {
      WriteToDebugLog(appSystemName, "_GenerationPerformance.csv", _stopwatchLog, ArtifactType.AppGenSummary);
    }
  }

  /// <summary>
  /// Static, so the app name arrives as an argument; each call opens its own connection under the
  /// thread user and passes the artifact type to the stored procedure as its enum name.
  /// </summary>
  private static void WriteToDebugLog(string appName, string fileName, string fileContent, ArtifactType artifactType)
  {
    SourceCode.Data.DacSettings settings = new SourceCode.Data.DacSettings();
    settings.ConnectionString = CreateXMLFromDatabase.BuildConnectionString();
    settings.CommandTimeout = Constants.CommandTimeout;
    settings.UseThreadUserForConnection = true;

    using (SourceCode.Data.Dac dac = settings.Create())
    {
      dac.ExecuteNonQuery("[AppWizard].[AddDebugLogEntry]",
          "AppName", appName,
          "FileName", fileName,
          "FileContent", fileContent,
          "ArtifactType", artifactType.ToString()
      );
    }
  }
}

/// <summary>
/// Field-only copy of a view's metadata; XmlSerializer writes each public field as a child element
/// of the XmlViewInfo root.
/// </summary>
public class XmlViewInfo
{
  public Guid Guid;
  public ViewType Type;
  public string Name;
  public string DisplayName;
  public string Description;
  public string Source;
  public string CreatedBy;
  public DateTime CreatedDate;
  public string ModifiedBy;
  public DateTime ModifiedDate;
  public int Version;
  public bool IsCheckedOut;
  public string CheckedOutBy;
  public bool IsSystem;
  public bool IsInternal;
  public bool IsAnonymous;
  public bool IsOffline;
  public CreationMethod CreationMethod;
  public string States;
  public string Parameters;
}

public class XmlExceptionApp //not elemnt to serialize into xml as attribute, so needed to wap it with the class that matches as container
{
  /// <summary>
  /// Serializes as an exception element, holding message, detail and trace elements, under the
  /// XmlExceptionApp root.
  /// </summary>
  public XmlException exception;
}

public class XmlException
{
  public string message;
  public string detail;
  public string trace;
}
