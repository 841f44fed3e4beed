/*
 * Exception for runtime failures whose message can be assembled from where the error happened. The
 * detailed constructor and the parameterless one pass their context to BuildMessage, which writes
 * an HTML fragment of lines separated by <br/>, logs it and returns it as the exception message.
 */
using System;
using SourceCode.Forms.Client;
using SourceCode.Forms.Client.Eventing;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework
{
  public class RuntimeException : Exception
  {
    /// <summary>
    /// With no context, BuildMessage returns only the opening error line.
    /// </summary>
    public RuntimeException() : base (BuildMessage(null,Guid.Empty,null,null,null))
    {
    }

    public RuntimeException(string message)
        : base(message)
    {
    }

    public RuntimeException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public RuntimeException(string location, Guid control, Event errEvent, Form errForm, View errView, Exception innerException)
      : this (BuildMessage(location,control,errEvent,errForm,errView), innerException)
    {
    }

    /// <summary>
    /// Each argument that is set adds a line; a failure while building is logged, and whatever text
    /// was built before it is returned.
    /// </summary>
    public static string BuildMessage(string location, Guid control, Event errEvent, Form errForm, View errView)
    {
      string errLine = String.Empty;

      try
      {
        errLine = RuntimeMessages.RuntimeErrorOccurred + "<br/> ";

        if (control != Guid.Empty)
        {
          // The control GUID is resolved to a display name through the forms helper and shown with
          // the raw GUID in brackets.
          errLine = string.Format("{0}<br/>{2} <b>{1}</b> ({3})", errLine, ConnectionClass.GetFormsHelper(Global.EnabledFeatures).ResolveGuidToName(control, ItemType.SmartObject), RuntimeMessages.ControlNotFound, control);
        }

        if (errEvent != null)
        {
          // A RuleFriendlyName property takes precedence over the event name, and an event
          // Location property replaces the location argument, which is why the event is handled
          // before the location line.
          string ruleFriendlyName = (errEvent.Properties["RuleFriendlyName"] ?? errEvent.Name);
          // check for new Event.Location property 
          if (errEvent.Properties["Location"] != null)
            location = errEvent.Properties["Location"];
          errLine = string.Format("{0}<br/>{3} {1} ({2})", errLine, ruleFriendlyName, errEvent.Guid, RuntimeMessages.ErrorEventName);
        }

        if (!string.IsNullOrEmpty(location))
        {
          errLine = String.Format("{0}<br/>{2} {1}", errLine, location, RuntimeMessages.ErrorLocation);
        }

        if (errForm != null)
        {
          errLine = String.Format("{0}<br/>{3} {1} ({2})", errLine, errForm.Name, errForm.Guid, RuntimeMessages.ErrorFormName);
        }

        if (errView != null)
        {
          errLine = String.Format("{0}<br/>{3} {1} ({2})", errLine, errView.Name, errView.Guid, RuntimeMessages.ErrorViewName);
        }

        Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, errLine, LogType.Information);
      }
      catch (Exception ex)
      {
        Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, ex.Message, LogType.Information);
      }

      return errLine;
    }
  }
}
