/*
 * Gathers form and view parameter values for a runtime page, either as a Parameters XML document
 * or into ServerData dictionaries. BuildServerDataParameters fills ServerData from the request.
 * BuildCurrentParameters writes the XML, taking values from ServerData when it is given and
 * otherwise from the request. A value comes from the request, then the parameter default, and for
 * a view parameter, from the default of a form parameter with the same name.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Utilities;
using Newtonsoft.Json;
using FormParameterCollection = SourceCode.Forms.Client.FormParameterCollection;
using ViewParameterCollection = SourceCode.Forms.Client.ViewParameterCollection;
using ParameterDataType = SourceCode.Forms.Client.ParameterDataType;
using FormParameter = SourceCode.Forms.Client.FormParameter;
using ViewParameter = SourceCode.Forms.Client.ViewParameter;

namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
  class Parameters
  {

    /// <summary>
    /// The output is a Parameters element holding one Controller per view that has parameters, then
    /// one FormParameters element. A standalone view gets a Controller with no InstanceID, and its
    /// FormParameters holds only ManagedUser or SharedUser, if the request carries them.
    /// </summary>
    internal static string BuildCurrentParameters(Form form, View view, HttpRequest request, ServerData serverData)
    {
      if (view == null && form == null)
      {
        return string.Empty;
      }

      StringBuilder builder = new StringBuilder();

      using (var writer = XmlHelper.CreateXmlWriter(builder))
      {
        writer.WriteStartElement("Parameters");
        if (view != null)
        {
          WriteViewParameters(view.Parameters, request, writer, form, serverData);
          // The collection is null here, so only the user entries taken from the request can
          // appear.
          WriteFormParameters(writer, null, request, serverData);
        }
        else  //form level parameters
        {
          // Each view instance is tagged with its area item guid as the InstanceID.
          foreach (ViewInstance viewInstance in form.ViewInstances)
          {
            //view parameters for each view instance
            WriteViewParameters(viewInstance.View.Parameters, request, writer, form, serverData, viewInstance.AreaItem.Guid.ToString());
          }
          //form parameters
          WriteFormParameters(writer, form.Parameters, request, serverData);
        }
        writer.WriteEndElement();
      }

      return builder.ToString();
    }

    private static void WriteViewParameters(ViewParameterCollection parameters, HttpRequest request, XmlWriter writer, Form form, ServerData serverData, string instanceID = "")
    {
      // A view without parameters writes nothing, not even an empty Controller.
      if (parameters.Count > 0)
      {
        writer.WriteStartElement("Controller");
        if (!String.IsNullOrEmpty(instanceID))
        {
          writer.WriteAttributeString("InstanceID", instanceID);
        }
        writer.WriteStartElement("ViewParameters");
        foreach (ViewParameter viewParameter in parameters)
        {
          WriteParameter(writer, request, "ViewParameter", viewParameter.Name, viewParameter.DataType.ToString(), viewParameter.DefaultValue, viewParameter.Guid.ToString(), form, serverData, instanceID);
        }
        writer.WriteEndElement();
        writer.WriteEndElement();
      }
    }

    internal static void WriteFormParameters(XmlWriter writer, FormParameterCollection parameters, HttpRequest request, ServerData serverData)
    {
      writer.WriteStartElement("FormParameters");

      if (parameters?.Count > 0)
      {
        foreach (FormParameter formParam in parameters)
        {
          WriteParameter(writer, request, "FormParameter", formParam.Name, formParam.DataType.ToString(), formParam.DefaultValue, formParam.Guid.ToString(), serverData: serverData);
        }
      }

      // These values are read from the request, because no serverData is passed to WriteParameter,
      // and are then copied into serverData when it is present.
      string managedUser = request["ManagedUser"];
      string sharedUser = request["SharedUser"];

      if (!String.IsNullOrEmpty(managedUser))
      {
        WriteParameter(writer, request, "FormParameter", "ManagedUser", $"{ParameterDataType.Text}", managedUser, "");
        serverData?.FormParameters.Add("ManagedUser", managedUser);
      }

      if (!String.IsNullOrEmpty(sharedUser))
      {
        WriteParameter(writer, request, "FormParameter", "SharedUser", $"{ParameterDataType.Text}", sharedUser, "");
        serverData?.FormParameters.Add("SharedUser", sharedUser);
      }

      writer.WriteEndElement();
    }

    /// <summary>
    /// ID, Name and Type are lower-cased. The value is written as CDATA, so markup characters
    /// survive. When serverData is given, it is the only source, and a missing entry gives an empty
    /// string.
    /// </summary>
    private static void WriteParameter(XmlWriter writer, HttpRequest request, string parameterType, string name, string dataType, string defaultValue, string ID = "", Form form = null, ServerData serverData = null, string instanceID = null)
    {
      writer.WriteStartElement(parameterType);
      if (ID.Length > 0)
        writer.WriteAttributeString("ID", ID.ToLowerInvariant());

      writer.WriteAttributeString("Name", name.ToLowerInvariant());
      writer.WriteAttributeString("Type", dataType.ToLowerInvariant());

      string parameterValue = String.Empty;
      if (serverData != null)
      {
        parameterValue = GetParameterValueFromServerData(parameterType, name, serverData, instanceID);
      }
      else
      {
        parameterValue = GetParameterValue(request, parameterType, name, defaultValue, form);
      }

      writer.WriteCData(parameterValue);
      writer.WriteEndElement();
    }

    private static string GetParameterValueFromServerData(string parameterType, string name, ServerData serverData, string instanceID)
    {
      string paramValue = String.Empty;
      if (parameterType == "ViewParameter")
      {
        if (serverData.ViewParameters.Count > 0)
        {
          RuntimeServerDataItems viewParameters;
          // An empty instance ID maps to the empty guid, which is the key
          // BuildServerDataParameters uses for a standalone view.
          if (string.IsNullOrEmpty(instanceID))
          {
            Guid emptyGuid = Guid.Empty;
            instanceID = emptyGuid.ToString();
          }

          viewParameters = serverData.ViewParameters.EnsureCollectionItems(instanceID);
          if (viewParameters.Count > 0 && viewParameters.ContainsKey(name))
          {
            paramValue = viewParameters[name];
          }
        }
      }
      else
      {
        if (serverData.FormParameters.ContainsKey(name))
        {
          paramValue = serverData.FormParameters[name];
        }
      }
      return paramValue;
    }

    /// <summary>
    /// A non-empty request value wins and is XML-encoded; defaults are returned as stored. Example:
    /// the request lacks id, the view parameter default is empty, and a form parameter ID defaults
    /// to 5, so the result is 5.
    /// </summary>
    internal static string GetParameterValue(HttpRequest request, string parameterType, string name, string defaultValue, Form form = null)
    {
      string paramValue = request[name];
      if (String.IsNullOrEmpty(paramValue))
      {
        paramValue = defaultValue;
        if (String.IsNullOrEmpty(paramValue) && parameterType == "ViewParameter"
          && form != null)
        {
          FormParameter formParameter = form.Parameters.FirstOrDefault(p => p.Name.Equals(name,
            StringComparison.InvariantCultureIgnoreCase));

          if (formParameter != null)
          {
            paramValue = formParameter.DefaultValue;
          }
        }
      }
      else
      {
        paramValue = XmlHelper.XmlEncode(paramValue);
      }
      return paramValue;
    }

    /// <summary>
    /// The form takes precedence: when both a form and a view are given, only the form's view
    /// instances and parameters are used. View instances are keyed by their own guid, and a
    /// standalone view by the empty guid.
    /// </summary>
    internal static void BuildServerDataParameters(ServerData serverData, Form form, View view, HttpRequest request)
    {
      if (form != null)
      {
        foreach (ViewInstance viewInstance in form.ViewInstances)
        {
          //view parameters for each view instance
          BuildServerViewParameters(form, request, serverData.ViewParameters, viewInstance.View, viewInstance.Guid.ToString());
        }

        if (form.Parameters.Count > 0)
        {
          foreach (FormParameter formPara in form.Parameters)
          {
            serverData.FormParameters.Add(formPara.Name, GetParameterValue(request, "FormParameter", formPara.Name, formPara.DefaultValue));
          }
        }
      }

      else if (view != null)
      {
        BuildServerViewParameters(form, request, serverData.ViewParameters, view, Guid.Empty.ToString());
      }
    }

    private static void BuildServerViewParameters(Form form, HttpRequest request, RuntimeServerDataCollection viewParameterCollection, View view, string instanceId)
    {
      // Parameter names are matched with case ignored, and a view with no parameters adds no entry
      // for its instance.
      if (view.Parameters.Count > 0)
      {
        RuntimeServerDataItems viewParameters = new RuntimeServerDataItems(StringComparer.InvariantCultureIgnoreCase);

        foreach (ViewParameter viewPara in view.Parameters)
        {
          viewParameters.Add(viewPara.Name, GetParameterValue(request, "ViewParameter", viewPara.Name, viewPara.DefaultValue, form));
        }
        viewParameterCollection.Add(instanceId, viewParameters);
      }
    }
  }
}
