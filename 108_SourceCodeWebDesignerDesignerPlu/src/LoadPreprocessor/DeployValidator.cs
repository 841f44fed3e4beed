/*
 * Validates a process before deploy by combining a synchronous check with an asynchronous web
 * service round trip. StartAsynchronousValidation clears the shared _result list and checks that
 * each dynamic SmartObject item template points at a reference field with matching method details.
 * It then uses the UI dispatcher to call the SOAP service for the current environment's
 * environment fields. The completion handler writes each returned value into the process, checks
 * each environment field template in use against the returned list, and hands _result to the base
 * completion method.
 */
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using SourceCode.WebDesigner.DesignerPlugin.General.Service;
using SourceCode.WebDesigner.DesignerPlugin.General.Controls;
using System;
using System.ServiceModel;
using System.Windows;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.General.LoadPreprocessor
{
  public class DeployValidator : PluginProcessValidatorBase
  {
    /// <summary>
    /// Kinds of finding; AddError picks the message format from this value.
    /// </summary>
    private enum ErrorTypes
    {
      EnvironmentFieldEmpty,
      EmptyEnvironmentFieldUsed,
      EnvironmentFieldDoesntExist,
      InvalidReferenceField,
      NoReference
    }

    /// <summary>
    /// Messages gathered during one validation run. The list is replaced at the start of each run
    /// and passed whole to the base completion method.
    /// </summary>
    private List<string> _result = new List<string>();
    /// <summary>
    /// Cached value of the SmartObjectServer property, sent in a custom header. It is read from the
    /// input data only while empty, so the same instance keeps it across later runs.
    /// </summary>
    private string smoConnectionString = string.Empty;
    public DeployValidator()
    {
      // Marks this validator as asynchronous; its results are reported later through
      // OnAsynchronouseValidationCompleted.
      _isAsynchronousValidation = true;
    }

    /// <summary>
    /// Builds a basic HTTP binding for the service. The caller picks Transport security for https
    /// addresses and None otherwise.
    /// </summary>
    private BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
    {
      BasicHttpBinding binding = new BasicHttpBinding(securityMode);

      try
      {
        // The size limits are raised to the int maximum so that large service responses are not
        // rejected for their size.
        binding.MaxBufferSize = int.MaxValue;
        binding.MaxReceivedMessageSize = 2147483647;
        binding.CloseTimeout = new TimeSpan(0, 59, 0);
        binding.OpenTimeout = new TimeSpan(0, 53, 0);
        binding.ReceiveTimeout = new TimeSpan(0, 30, 0);
        binding.SendTimeout = new TimeSpan(0, 21, 0);
        binding.Security.Mode = securityMode;
        return binding;
      }
      finally
      {
        if (binding != null)
        {
          binding = null;
        }
      }
    }

    public override void StartAsynchronousValidation(Process process, string xmlData)
    {
      // A new list for each run, so messages from an earlier run are not reported again.
      _result = new List<string>();
      // Reference field checks run synchronously first, so their messages are already in _result
      // when the service completion adds its own.
      ValidateItemreferences(process);
      base.StartAsynchronousValidation(process, xmlData);
      // The service call is queued on the main control's dispatcher. This method returns before
      // the call is made, and completion arrives later in the handler.
      MainApplication.MainApplicationControl.Dispatcher.BeginInvoke(
      () =>
      {
        string webServiceUrl = MainApplication.MainApplicationControl.RootURL + (!MainApplication.MainApplicationControl.RootURL.EndsWith("/") ? "/" : "") + "EventWeb/SilverlightService.asmx";
        EndpointAddress addr = null;
        try
        {
          // Reads the Value element beside the Name element equal to "SmartObjectServer" under a
          // Property element. Single throws if there is no such Name or more than one, and that
          // exception lands in the catch below.
          string sharepointSiteURL = XDocument.Parse(MainApplication.MainApplicationControl.InputData).
            Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name" && tmp.Value == "SmartObjectServer")).Parent.Element("Value").Value;
          // Same lookup for the CurrentEnvironment property, which is sent as the first argument
          // of the service call.
          string currentEnvironment = XDocument.Parse(MainApplication.MainApplicationControl.InputData).
            Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name" && tmp.Value == "CurrentEnvironment")).Parent.Element("Value").Value;
          addr = new EndpointAddress(webServiceUrl);
          // The scheme test is lowercased, so an address starting "HTTPS" also gets Transport
          // security.
          SilverlightServiceSoapClient soapClient = new SilverlightServiceSoapClient(GetWebServiceBinding(addr.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None), addr);
          if (string.IsNullOrEmpty(smoConnectionString))
          {
            smoConnectionString = XDocument.Parse(MainApplication.MainApplicationControl.InputData).
            Root.Elements("Property").Elements().Single(tmp => (tmp.Name == "Name" && tmp.Value == "SmartObjectServer")).Parent.Element("Value").Value;
          }
          // Adds a behavior that carries the SmartObjectServer value with the request.
          soapClient.Endpoint.Behaviors.Add(new CustomHeaderBehavior(smoConnectionString));
          // The handler is attached before the async call starts so that the completion is not
          // missed.
          soapClient.getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted += new EventHandler<getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs>(soapClient_getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted);
          soapClient.getSharePointSiteAndRecordCentresEnvironmentFieldsAsync(currentEnvironment, sharepointSiteURL);
        }
        catch (Exception error)
        {
          // Any error before the async call is recorded as a message. The completion handler is
          // then never attached, so completion is reported here instead.
          _result.Add(error.Message);
          base.OnAsynchronouseValidationCompleted(_result);
        }
        finally
        {
          addr = null;
        }
      });
    }

    void soapClient_getSharePointSiteAndRecordCentresEnvironmentFieldsCompleted(object sender, getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs e)
    {
      try
      {
        // A service-side failure can come back as a successful result starting with "<Error>". It
        // is treated like a transport error, and its message is the element's inner text.
        if (e.Error != null || e.Result.StartsWith("<Error>"))
        {
          string errorMessage = string.Empty;
          if (e.Error != null)
          {
            errorMessage = e.Error.Message;
          }
          else
          {
            errorMessage = XElement.Parse(e.Result).Value;
          }
          _result.Add(errorMessage);
        }
        else
        {
          // The expected result is a root element whose children each hold a Name and a Value
          // element.
          var o = XDocument.Parse(e.Result);
          foreach (var xelement in o.Root.Elements())
          {
            var value = xelement.Element("Value").Value;
            var key = xelement.Element("Name").Value;
            // Each returned value is written into the process before the empty-name check, so even
            // a nameless entry is passed on.
            MainApplication.MainApplicationControl.Process.ChangeDroppedTemplateDesigntimeValue("EnvironmentFields", key, value);
            if (string.IsNullOrEmpty(key))
            {
              // A field with no name gets a message with no location, through the short AddError
              // overload.
              AddError(ref _result, key, ErrorTypes.EnvironmentFieldEmpty);
            }
          }

          foreach (var environmentFieldUsage in MainApplication.MainApplicationControl.Process.FindDroppedTemplates("EnvironmentFields"))
          {
            bool found = false;
            bool emptyEnvironmentFieldFound = false;
            string[] extraDataItems = environmentFieldUsage.ExtraData.Split('~');
            // ExtraData is separated by '~'. Its third segment is the field name that the usage
            // refers to, or empty if there are fewer than three segments.
            string environmentFieldFolderUsed = extraDataItems.Length >= 3 ? extraDataItems[2] : string.Empty;
            foreach (var environmentField in o.Root.Elements())
            {
              if (environmentField.Element("Name").Value == environmentFieldUsage.PropertyName)
              {
                if (string.IsNullOrEmpty(environmentField.Element("Value").Value))
                {
                  // The flag limits the empty-value message to one per usage, even if the result
                  // lists the same name more than once.
                  if (!emptyEnvironmentFieldFound)
                  {
                    emptyEnvironmentFieldFound = true;
                    AddError(ref _result, environmentFieldUsage.PropertyName, ErrorTypes.EmptyEnvironmentFieldUsed, environmentFieldUsage.AssociatedObject, environmentFieldUsage.DroppedTemplateMetaDataAssociatedObjectType, "");
                  }
                }
              }
              // Existence is judged by the ExtraData segment, while the empty-value test above
              // matches on PropertyName.
              if (environmentFieldFolderUsed == environmentField.Element("Name").Value)
              {
                found = true;
              }
            }
            // Example: the result lists only "A" and "B"; a usage whose third segment is "C"
            // yields EnvironmentFieldDoesntExist for "C".
            if (!found)
            {
              AddError(ref _result, environmentFieldFolderUsed, ErrorTypes.EnvironmentFieldDoesntExist, environmentFieldUsage.AssociatedObject, environmentFieldUsage.DroppedTemplateMetaDataAssociatedObjectType, "");
            }
          }

        }
      }
      catch (Exception error)
      {
        // Parsing or lookup failures become messages. Completion is still reported below, so the
        // base receives a result on this path too.
        this._result.Add(error.Message);
      }

      base.OnAsynchronouseValidationCompleted(_result);
    }

    /// <summary>
    /// Builds the text that says where a template is used by walking from the associated object up
    /// through its parents. The returned string fills the location placeholder of the AddError
    /// messages.
    /// </summary>
    private string GetAssociatedObject(object associatedObject, Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType)
    {
      string error = string.Empty;
      Activity activity = null;
      ContextRule rule = null;
      Line line = null;
      Destination destination = null;
      DestinationSet destinationSet = null;
      Escalation escalation = null;

      switch (droppedTemplateMetaDataAssociatedObjectType)
      {
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestination:
          destination = associatedObject as Destination;
          destinationSet = destination.Parent as DestinationSet;
          activity = destinationSet.Parent as Activity;
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_ActivityDestination, activity.DisplayName, destinationSet.Name, destination.Name);
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityDestinationRule:
          rule = associatedObject as ContextRule;
          destinationSet = rule.Parent as DestinationSet;
          activity = destinationSet.Parent as Activity;
          // Uses the same format as a destination, but the third value is the rule's position in
          // its destination set's Rules list instead of a destination name.
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_ActivityDestination, activity.DisplayName, destinationSet.Name, destinationSet.Rules.IndexOf(rule));
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEmail:
          activity = associatedObject as Activity;
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_ActivityEmail, activity.DisplayName);
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityEscalation:
          escalation = associatedObject as Escalation;
          activity = escalation.Parent as Activity;
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_ActivityEscalation, activity.DisplayName, escalation.EscalationName);
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivityServerEvent:
          activity = associatedObject as Activity;
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_ActivityServerEvent, activity.DisplayName);
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ActivitySettings:
          activity = associatedObject as Activity;
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_ActivitySettings, activity.DisplayName);
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.OutcomeRule:
          rule = associatedObject as ContextRule;
          line = rule.Parent as Line;
          // An outcome line with no target uses a fixed resource text in place of the target's
          // name.
          error = string.Format(Resources.LoadPreprocessor_EnvFieldUsed_OutcomeRule, 
            line.DisplayName, line.From.DisplayName, line.To != null ? line.To.DisplayName : Resources.LoadPreprocessor_EnvFieldUsed_OutcomeRuleUndefinedTo);
          break;
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.ProcessSettings:
          error = Resources.LoadPreprocessor_EnvFieldUsed_ProcessSettings;
          break;
        // No location applies, so an empty string is returned.
        case Process.DroppedTemplateMetaDataAssociatedObjectTypes.NotApplicable:
        default:
          
          break;
      }

      return error;
    }
    /// <summary>
    /// Chooses a resource format by error type and fills it. The placeholder order is field then
    /// location, except for InvalidReferenceField, which puts the reference name between them.
    /// </summary>
    private void AddError(ref List<string> result, string fieldName, ErrorTypes errorType, 
      object associatedObject, Process.DroppedTemplateMetaDataAssociatedObjectTypes droppedTemplateMetaDataAssociatedObjectType, string referenceName)
    {
      string error = string.Empty;
      if (errorType == ErrorTypes.EnvironmentFieldDoesntExist)
      {
        error = Resources.LoadPreprocessor_EnvironmentFieldDoesNotExist;
        result.Add(string.Format(error, fieldName, GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)));
      }
      else if (errorType == ErrorTypes.InvalidReferenceField)
      {
        error = Resources.LoadPreprocessor_InvalidReferenceField;
        result.Add(string.Format(error, fieldName, referenceName, GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)));
      }
      else if (errorType == ErrorTypes.NoReference)
      {
        error = Resources.LoadPreprocessor_NoReference;
        result.Add(string.Format(error, fieldName, GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)));
      }
      else
      {
        // Both empty-field kinds land here. With NotApplicable the plain empty-field text is used;
        // otherwise the text that names where the field is used.
        error = (droppedTemplateMetaDataAssociatedObjectType == Process.DroppedTemplateMetaDataAssociatedObjectTypes.NotApplicable) ? Resources.LoadPreprocessor_EnvironmentFieldEmpty :
          Resources.LoadPreprocessor_EnvironmentFieldEmptyUsed;
        result.Add(String.Format(error, fieldName, GetAssociatedObject(associatedObject, droppedTemplateMetaDataAssociatedObjectType)));
      }
    }

    /// <summary>
    /// Shorthand for findings with no location; NotApplicable makes GetAssociatedObject return an
    /// empty string.
    /// </summary>
    private void AddError(ref List<string> result, string fieldName, ErrorTypes errorType)
    {
      AddError(ref result, fieldName, errorType, null, Process.DroppedTemplateMetaDataAssociatedObjectTypes.NotApplicable, "");
    }

    /// <summary>
    /// Checks each dynamic SmartObject item template against the process's reference fields and
    /// adds NoReference or InvalidReferenceField messages to _result.
    /// </summary>
    private void ValidateItemreferences(Process process)
    {
      foreach (Process.DroppedTemplateMetaData smartObjectItemdynamic in process.FindDroppedTemplates("SmartObjectItemDynamic"))
      {
        string[] extraDataItems = smartObjectItemdynamic.ExtraData.Split('~');
        // The fifth '~' segment is split on '|'; templates with fewer than five segments are
        // skipped.
        string[] extraDataItems2 = extraDataItems.Length >= 5 ? extraDataItems[4].Split('|') : null;
        if (extraDataItems2 != null)
        {
          // Each of the four parts needs at least nine '|' parts; with fewer, targetName is empty
          // and the template is skipped. Example: "x|Obj|y|Get|z|z|z|Read|Ref1" gives object Obj,
          // method Get, type Read and target Ref1.
          string targetName = extraDataItems2.Length >= 9 ? extraDataItems2[8] : string.Empty;
          string smartObjectMethodObjectName = extraDataItems2.Length >= 9 ? extraDataItems2[1] : string.Empty;
          string smartObjectMethodName = extraDataItems2.Length >= 9 ? extraDataItems2[3] : string.Empty;
          string smartObjectMethodType = extraDataItems2.Length >= 9 ? extraDataItems2[7] : string.Empty;

          if (!string.IsNullOrEmpty(targetName))
          {
            // Retrieve the ReferenceFields involved inside the process
            IEnumerable<ReferenceField> refFields = process.ReferenceFields.ToArray();
            // The match on Name is exact and case-sensitive; the result is null when no field has
            // that name.
            ReferenceField field = refFields.Count() == 0 ? null : refFields.FirstOrDefault(refField => refField.Name.Equals(targetName));

            // Validate the required ReferenceField has been set.
            if (field == null)
            {
              AddError(ref this._result, smartObjectItemdynamic.FriendlyName, ErrorTypes.NoReference, smartObjectItemdynamic.AssociatedObject, smartObjectItemdynamic.DroppedTemplateMetaDataAssociatedObjectType, "");
              continue;
            }

            // Validate the ReferenceField contains the matching SmartObjectMethod details
            bool isInvalidTarget = true;
            // The setting elements are gathered under one root so that the method element's
            // children can be read by name.
            XElement settingsElement = new XElement("settings");
            foreach (XElement settingItem in field.EnumSettings)
            {
              settingsElement.Add(settingItem);
            }

            string smartObjectNameInReference = settingsElement.Element("method").Element("objectName").Value;
            string smartObjectMethodNameInReference = settingsElement.Element("method").Element("methodName").Value;
            string smartObjectMethodTypeInReference = settingsElement.Element("method").Element("methodType").Value;

            // All three parts must match, ignoring case with the invariant culture; the target
            // name itself was matched case-sensitively above.
            if (smartObjectNameInReference.Equals(smartObjectMethodObjectName, StringComparison.InvariantCultureIgnoreCase) &&
                smartObjectMethodNameInReference.Equals(smartObjectMethodName, StringComparison.InvariantCultureIgnoreCase) &&
                smartObjectMethodTypeInReference.Equals(smartObjectMethodType, StringComparison.InvariantCultureIgnoreCase))
            {
              isInvalidTarget = false;
            }

            // If a valid match wasn't found, add an error
            if (isInvalidTarget)
            {
              AddError(ref this._result, smartObjectItemdynamic.FriendlyName, ErrorTypes.InvalidReferenceField, smartObjectItemdynamic.AssociatedObject, smartObjectItemdynamic.DroppedTemplateMetaDataAssociatedObjectType, field.DisplayName);
            }
          }
        }
      }
    }
  }
}
