/*
 * Forwards service-object-model backend calls to a SOAP web service that is discovered at call
 * time from its WSDL. CommunicationInterface is the outer object the host sees: it declares three
 * string connection settings, exposes a logo from an embedded resource, and hands out one nested
 * server instance that it creates in its constructor. That server does the work in ProceedRequest.
 * It sorts the model parameters by direction and parses the target URL and bare method name out of
 * the packed method string. It then builds a proxy from the WSDL and converts each input into the
 * proxy's own types. After invoking the proxy, it converts the return value and by-ref outputs
 * back into model objects. Most other backend operations either return a constant or throw an
 * exception saying the feature is not supported.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection ;
using System.Net ;

using System.Web.Services;
using System.Web.Services.Protocols;
using System.Data;

namespace SourceCode.ServiceObjectModel.WebServices
{
  //*****************************************************************
  // Communicationinterface
  //*****************************************************************
	[Serializable()]
	public class CommunicationInterface:SourceCode.ServiceObjectModel.Server.Runtime.Backend.ICommunicationInterface
	{


     /// <summary>
     /// These are the keys of the three connection settings. GetDefinedConnectionParameters
     /// declares them and GetSessionConnection reads them back by the same keys, so renaming one
     /// changes the setting name on both sides.
     /// </summary>
     public const string SERVERURL = "SERVERURL" ;
     public const string PORT = "PORT" ;
     public const string CONNECTIONSTRING = "CONNECTIONSTRING" ;

     /// <summary>
     /// Created once in the constructor and returned as-is by GetServiceObjectModelServerInstance,
     /// so every caller of this interface instance shares one server, with its flags and last
     /// target URL.
     /// </summary>
     private myServiceObjectModelServer _ServiceObjectModelServer ;

     public CommunicationInterface()
     {
       _ServiceObjectModelServer = new myServiceObjectModelServer();
     }

     	// *****************************************************************
		//	returns the ServiceObjectModelServer instance
		// *****************************************************************
    public SourceCode.ServiceObjectModel.Server.Runtime.Backend.ServiceObjectModelServer GetServiceObjectModelServerInstance()
    {
       // Returns the field itself rather than a new server, so state set through the returned
       // object lasts as long as this interface instance.
       return _ServiceObjectModelServer;
    }


		public SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages GetSupportedPackages()
		{
      // Only the backend-method package is reported; the query and report overrides in the nested
      // server throw.
      return SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.BackendMethods;
		}



    public SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList GetDefinedConnectionParameters()
    {
       // A new list is built on each call, holding three string-typed settings that each have an
       // empty default value.
       SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList _params = new SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList() ;
       _params.Add(new SourceCode.ServiceObjectModel.Server.Runtime.Classes.DestinationProxyparam( SERVERURL, "string" ,""));
       _params.Add(new SourceCode.ServiceObjectModel.Server.Runtime.Classes.DestinationProxyparam( PORT, "string" ,""));
       _params.Add(new SourceCode.ServiceObjectModel.Server.Runtime.Classes.DestinationProxyparam( CONNECTIONSTRING, "string" ,""));
       return _params ;
    }

		public SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList GetCollectionByParamName( SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList _params , string _name )
		{
			// Returns null whatever list or name is passed in.
			return null ;
		}


    // *****************************************************************
		// GetLogoBitmap
    // returns the Bitmap in the Extension Module
    // *****************************************************************
    public Image GetLogoBitmap()
    {
      // The resource name must match exactly. GetManifestResourceStream returns null when no
      // resource of that name is embedded, and Image.FromStream then throws instead of returning
      // an empty image.
      return Image.FromStream(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.bmp"));
    }


    // *****************************************************************
    // SoaphttpBackend
    // *****************************************************************
    public class myServiceObjectModelServer : SourceCode.ServiceObjectModel.Server.Runtime.Backend.ServiceObjectModelServer
    {

      /// <summary>
      /// Set by HoldConnection and cleared by ReleaseConnection, which the finalizer also calls.
      /// </summary>
      private bool bHoldConnection ;
      /// <summary>
      /// Holds the last value given to SetBackendDebug.
      /// </summary>
      private bool bDebug ;
      /// <summary>
      /// Overwritten at the start of every ProceedRequest with the TargetUrl parsed from the method
      /// string, so it holds the URL of the most recent call.
      /// </summary>
      private string _TargetUrl = string.Empty ;


      /// <summary>
      /// Splits on ';' into sections and each section on '='. Names are compared
      /// case-insensitively, the first match wins, and an empty string comes back when no section
      /// matches. Example: "TargetUrl=X;MethodName=Add" with "methodname" gives "Add". Names are
      /// not trimmed, so " MethodName=Add" after a space would not match.
      /// </summary>
      private string GetParameter(string ConnectionString, string ParameterName)
      {
        foreach(string ConnectionStringSection in ConnectionString.Split(';'))
        {
          string[] ConnectionParameter = ConnectionStringSection.Split('=');
          // A section whose value itself contains '=' splits into three or more parts and is
          // skipped entirely, not truncated.
          if (ConnectionParameter.Length == 2)
          {
            if (ConnectionParameter[0].ToString().ToUpper() == ParameterName.ToUpper())
            {
              return ConnectionParameter[1];
            }
          }
        }
        return "" ;
      }



      /// <summary>
      /// Reads the three settings by their keys, and the request it returns is left unassigned.
      /// </summary>
      private HttpWebRequest GetSessionConnection( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation )
      {
        SourceCode.ServiceObjectModel.Server.Runtime.Classes.ProxyParameterList _params ;
        _params = _connectionInformation.GetConnectionSettings();

        string _serverurl = _params[SERVERURL].Value ;
        string _port = _params[PORT].Value;
        string connectionstring = _params[CONNECTIONSTRING].Value;

        // The ticket is appended after a single space only when it is neither null nor empty. For
        // example, "A=1" with ticket "T" becomes "A=1 T".
        if (_connectionInformation.GetLoginticket() !=null && _connectionInformation.GetLoginticket() !="")
        {
          connectionstring = connectionstring + " " + _connectionInformation.GetLoginticket();
        }

        HttpWebRequest _request = null;

        return _request;
      }





			private object ConvertParameter_Set(object param, int Length, int Decimals, object DefaultValue)
			{
				// The length, decimals and default value are ignored; the value passes through
				// unchanged.
				return param ;   
			}


			/// <summary>
			/// If the modeltype parameter is not the same as the expected parameter, the parameter needs to be converted to the excpected wsdl type exposed to the calling client.
			/// </summary>
			private object ConvertParameter_Get(Type expected, object param)
			{
				// Passing the value through unchanged means SetFlatParameter and
				// SetStructureParameter store proxy values without any type conversion.
				return param;
			}




      /// <summary>
      /// Converts with Convert.ChangeType to Expected, or to its element type when Expected is an
      /// array, pointer or by-ref type. For example, "42" with Expected int[] yields the int 42. A
      /// value that is not IConvertible, or null with a value-type target, makes ChangeType throw.
      /// Null with a reference-type target yields null.
      /// </summary>
      private object GetFlatParameter(Type Expected, object Value)
      {
        return Convert.ChangeType(Value, (Expected.HasElementType == true ? Expected.GetElementType() : Expected));
      }






      /// <summary>
      /// Turns a model structure into a generated proxy object. It creates Expected with its
      /// parameterless constructor, then walks the source's public properties and skips names on
      /// the structure's excluded list. For each property carrying a ServiceObjectModelProperty
      /// attribute, it copies the value into the proxy field named by that attribute's Name. Null
      /// input stays null.
      /// </summary>
      private object GetStructureParameter(Type Expected, object Value)
      {
        if (Value == null)
        {
          return null;
        }
        else
        {
          object Structure = Activator.CreateInstance(Expected) ;
          // Value must be a ServiceObjectModelStructure; otherwise this cast throws
          // InvalidCastException.
          SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure Source = (SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelStructure)Value ;

          foreach(PropertyInfo info in Value.GetType().GetProperties()) 
          {
            if (!SourceCode.ServiceObjectModel.Core.Runtime.ServiceObjectModelInvokeEnhancements.Excluded.Find(Source.GetExcludedParams(), info.Name))
            {
              object[] AttributeArray  = info.GetCustomAttributes(typeof(SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty) , false) ;
              if (AttributeArray !=null &&  AttributeArray.Length != 0)
              {
                SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty prop = (SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty)AttributeArray[0];
                object PropertyValue = Value.GetType().GetProperty(info.Name).GetValue(Value , null);
                // The proxy side is matched on public fields, not properties, using the
                // attribute's Name. If no such field exists the value is dropped without an error,
                // and the value is stored as-is, so the field type must accept it.
                FieldInfo f = Structure.GetType().GetField(prop.Name) ;
                if (f != null)
                {
                  f.SetValue(Structure, PropertyValue);
                }
              }
            }
          }
          return Structure;
        }
      }





      /// <summary>
      /// Expected is the proxy array type. The source collection's items are converted one by one
      /// with GetStructureParameter into an array of the collection's length. For example, 3 items
      /// with Expected Item[] give an Item[3]. Null stays null, and a cast failure throws if Value
      /// is not a ServiceObjectModelCollection.
      /// </summary>
      private object GetCollectionParameter(Type Expected, object Value)
      {
        if (Value == null)
        {
          return null;
        }
        else
        {
          SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection _collection = (SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection)Value ;
          if (_collection.Count > 0 )
          {
            // Activator.CreateInstance with an array type and one int argument creates an array of
            // that length. The as-cast to object[] relies on array covariance, so it works for
            // reference-type elements.
            object[] _Newbuffer = Activator.CreateInstance(Expected, new object[] {_collection.Count}) as object[] ;
            for ( int i = 0 ; i < _collection.Count ;i++ )
            {
              object _structure = _collection.GetAt(i) ;                    
              _Newbuffer[i] = this.GetStructureParameter(Expected.GetElementType(), _structure);
            }
            return _Newbuffer ;
          }
          else
          {
            // An empty collection yields a zero-length array rather than null, so the proxy always
            // receives an array for a non-null input.
            return Activator.CreateInstance(Expected, new object[] {0}) as object[] ;
          }            
        }
      }


      private object SetFlatParameter(object Source, Type DestinationType)
        {
          // DestinationType is passed along only for ConvertParameter_Get, which returns the
          // source value unchanged.
          return ConvertParameter_Get(DestinationType, Source);
      }






      /// <summary>
      /// This is the reverse of GetStructureParameter. It creates the destination when none is
      /// given, and it returns that destination untouched when Source is null. For each destination
      /// property carrying the attribute, it reads the proxy field named by the attribute's Name.
      /// The excluded list is not consulted in this direction.
      /// </summary>
      private object SetStructureParameter(object Source, object Destination, Type DestinationType)
      {
        if (Destination == null)
        {
          Destination = Activator.CreateInstance(DestinationType);
        }

        if (Source == null)
        {
          return Destination;
        }

        foreach(PropertyInfo info in Destination.GetType().GetProperties()) 
        {
          object[] AttributeArray  = info.GetCustomAttributes(typeof(SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty) , false) ;
          if (AttributeArray !=null &&  AttributeArray.Length != 0)
          {
            SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty prop = (SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelProperty)AttributeArray[0];
            // Each attributed destination property needs a public field of that name on the
            // source, because the lookup result is used without a null check.
            object PropertyValue = Source.GetType().GetField(prop.Name).GetValue(Source);
            Destination.GetType().GetProperty(info.Name).SetValue(Destination, ConvertParameter_Get(info.PropertyType, PropertyValue), null);
          }
        }
        return Destination;
      }




      /// <summary>
      /// Creates the destination collection when none is given and treats a null source as empty.
      /// Each source item is converted to the collection's element type and appended. Items already
      /// in a passed-in destination are kept, so in-out collections grow rather than being
      /// replaced.
      /// </summary>
      private object SetCollectionParameter(object[] Source, object Destination, Type DestinationType)
      {
        if (Destination == null)
        {
          Destination = Activator.CreateInstance(DestinationType);
        }

        foreach(object obj in Source ?? new object[0])
        {
          object Destination_Item = this.SetStructureParameter(obj, null, ((SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection)Destination).GetElementType());
          ((SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelCollection)Destination).Add(Destination_Item);
        }
        return Destination;
      }




      /// <summary>
      /// Returns the index of the first entry whose name matches exactly, case-sensitively, or -1.
      /// ProceedRequest uses the result directly as an index, so each name it looks up must be
      /// present.
      /// </summary>
      private int GetParameterPosition(string Name, ArrayList ParameterInfoList)
      {
        int _i = 0;
        foreach(ParameterInfo info in ParameterInfoList)
        {
          if (info.Name == Name)
          {
            return _i;
          }
          else
          {
            _i++;
          }
        }
        return -1;
      }


      /// <summary>
      /// Same search as the ArrayList overload, over the proxy method's parameter array.
      /// </summary>
      private int GetParameterPosition(string Name, ParameterInfo[] ParameterInfoList)
      {
        int _i = 0;
        foreach(ParameterInfo info in ParameterInfoList)
        {
          if (info.Name == Name)
          {
            return _i;
          }
          else
          {
            _i++;
          }
        }
        return -1;
      }




      public override void HoldConnection()
      {
        // Only records the flag; no connection is opened here.
        bHoldConnection = true;
      }




      public override void ReleaseConnection()
      {
        // Only clears the flag; no resource is released here.
        bHoldConnection = false;
      }




      public override void SetBackendDebug(bool SwitchOn)
      {
        // Only stores the switch.
        bDebug = SwitchOn;
      }




      public override bool CallFunction(SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation , string FunctionName, SourceCode.ServiceObjectModel.Server.Runtime.Backend.ParamStructureCollection importParameters, ref SourceCode.ServiceObjectModel.Server.Runtime.Backend.ParamStructureCollection ExportParameters)
      {
        // Returns false without contacting any service; ProceedRequest is the path that calls the
        // web service.
        return false;
      }


      public override object[] ProceedRequest(SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation , string MethodName , System.Reflection.ParameterInfo[] ParameterInfoList, ref object[] Parameters)
      {

        // Will hold one converted value per Out parameter, in the order those parameters appear in
        // ParameterInfoList.
        object[] returnvalue = null;

        try
        {
          // The import list holds In and InOut parameters in declaration order. Parameters is
          // indexed by position in this list, both when reading inputs and when writing back
          // in-out results.
          ArrayList _ArrayListImport = new ArrayList();
          // The export list holds only Out parameters; the result list holds only InOut
          // parameters, whose new values go back into Parameters.
          ArrayList _ArrayListExport = new ArrayList();
          ArrayList _ArrayListResult = new ArrayList();

          foreach(ParameterInfo inf in ParameterInfoList)
          {
            // The [0] index means every model parameter must carry
            // ServiceObjectModelMethodParameter, or an IndexOutOfRangeException is thrown. An
            // InOut parameter lands in both the import and the result list.
            SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter _objectmodelparam =  (SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter)inf.GetCustomAttributes(typeof(SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter), false)[0];

            if
            (_objectmodelparam.Direction == SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.In
              || _objectmodelparam.Direction == SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.InOut
            )
            {
              _ArrayListImport.Add(inf);
            }

            if
            (
              _objectmodelparam.Direction == SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.Out
            )
            {
              _ArrayListExport.Add(inf);
            }

            if
            (
              _objectmodelparam.Direction == SourceCode.ServiceObjectModel.Server.Runtime.Classes.InterfaceDirection.InOut
            )
            {
              _ArrayListResult.Add(inf);
            }

          }

          // MethodName arrives as a packed "TargetUrl=...;MethodName=..." string. The URL must be
          // read before MethodName is overwritten with the bare name.
          _TargetUrl =	GetParameter(MethodName,"TargetUrl");
          MethodName = GetParameter(MethodName, "MethodName");

          SourceCode.ServiceObjectModel.Core.Runtime.WebServices.WsdlHandler _wsdlhandler = new SourceCode.ServiceObjectModel.Core.Runtime.WebServices.WsdlHandler();
          // The handler turns the WSDL fetched from the target URL into a proxy class type, which
          // is created with its parameterless constructor. The as-cast yields null if that type is
          // not a SoapHttpClientProtocol.
          string Wsdl = _wsdlhandler.GetWsdl(_TargetUrl, null);
          SoapHttpClientProtocol WebServiceProxy = Activator.CreateInstance(_wsdlhandler.GetSoapServiceClass(Wsdl, _TargetUrl)) as SoapHttpClientProtocol;

          // GetMethod(string) returns null for an unknown name and throws AmbiguousMatchException
          // when the proxy has overloads of that name.
          ParameterInfo[] _proxyparameterinfo	= WebServiceProxy.GetType().GetMethod(MethodName).GetParameters();

          // There is one slot per proxy parameter, and out slots stay null going in. InvokeMember
          // writes by-ref results back into this array, which is why output values are later read
          // from it.
          object[] _TransferObjects = new Object[_proxyparameterinfo.Length];
          int _i = 0;
          foreach(ParameterInfo info in _proxyparameterinfo)
          {
             
            if (!info.IsOut)
            {
              Type _type = info.ParameterType;

              // Reflection names by-ref types with a trailing "&", as in "Item&". The element type
              // is taken so the conversion targets Item itself.
              if (info.ParameterType.Name.IndexOf("&") > -1)
              {
                _type = info.ParameterType.GetElementType();
              }

              // Types in this namespace are treated as generated complex types: arrays go through
              // the collection converter and everything else through the structure converter.
              // Other types are scalars. The model value is picked by name, so proxy parameters
              // (a, b) with import order (b, a) take Parameters[1] for a.
              if (_type.Namespace == "DummyProxy.SourceCode.ServiceObjectModel.WebServices")
              {
                if (_type.IsArray)
                {
                  _TransferObjects[_i]=this.GetCollectionParameter(_type, Parameters[this.GetParameterPosition(info.Name, _ArrayListImport)]);
                }
                else
                {
                  _TransferObjects[_i]=this.GetStructureParameter(_type, Parameters[this.GetParameterPosition(info.Name, _ArrayListImport)]);
                }
              }
              else
              {
                _TransferObjects[_i]=this.GetFlatParameter(_type, Parameters[this.GetParameterPosition(info.Name, _ArrayListImport)]);
              }
            }
            _i++;
          }
          //**********************************************************************************
          // Call special dummyproxy function
          //**********************************************************************************
          object Result = WebServiceProxy.GetType().InvokeMember(MethodName, BindingFlags.InvokeMethod, null, WebServiceProxy, _TransferObjects);
        

          //*************************************************************
          // Set Values into the modelcall, wich will be checked by the Database Provider.
          // ArrayList must be the exact same positions from the Database provider side to verify the paramterlist
          //*************************************************************
			
          returnvalue = new Object[_ArrayListExport.Count];
          // _i is reused as the write index into returnvalue, so results keep the export list's
          // order.
          _i = 0;
          foreach(ParameterInfo info in _ArrayListExport)
          {
            SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter param = (SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter)info.GetCustomAttributes(typeof(SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter), false)[0];
            object __transferObject = null;

            // The name "ResultValue" marks the model parameter that takes the proxy method's
            // return value. Any other name is looked up among the proxy parameters and read from
            // the post-call argument array.
            if (param.Name == "ResultValue")
            {
              __transferObject = Result;
            }
            else
            {
              int _p_i = this.GetParameterPosition(param.Name, _proxyparameterinfo);
              __transferObject = _TransferObjects[_p_i];
            }

            // The converter is chosen by the model type in the attribute. For a by-ref declared
            // type such as T&, GetElementType gives T. The flat case passes the declared type,
            // which ConvertParameter_Get ignores.
            switch (param.Type)
            {
              case (SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Collection):
              {
                returnvalue[_i] = this.SetCollectionParameter(__transferObject as object[], null, info.ParameterType.GetElementType());
                break ;
              }

              case (SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Structure):
              {
                returnvalue[_i] = this.SetStructureParameter(__transferObject, null, info.ParameterType.GetElementType());
                break;
              }

              default:
              {
                returnvalue[_i] = this.SetFlatParameter(__transferObject, info.ParameterType);
                break;
              }
            }
            _i++;
          }


          // Each InOut parameter was added to the import list above, so this search always stops
          // at a match. That leaves _i2 as the slot in Parameters to overwrite, and the updated
          // value reaches the caller through the ref array.
          foreach(ParameterInfo info in _ArrayListResult)
          {
            int _i2 = 0;
            for (_i2=0;_i2<_ArrayListImport.Count;_i2++)
            {
              if 
              (
                ((System.Reflection.ParameterInfo)_ArrayListImport[_i2]).Name == info.Name 
              )
              {
                break ;
              }
            }
          
            object __transferObject = null;
            SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter param = (SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter)info.GetCustomAttributes(typeof(SourceCode.ServiceObjectModel.Server.Runtime.Attributes.ServiceObjectModelMethodParameter), false)[0];
            if (param.Name == "ResultValue")
            {
              __transferObject = Result;
            }
            else
            {
              int _p_i = this.GetParameterPosition(param.Name, _proxyparameterinfo);
              __transferObject = _TransferObjects[_p_i];
            }

            // Same mapping as for Out parameters, except the current Parameters entry is passed as
            // the destination. Structures are filled in place and collections have items appended.
            switch (param.Type)
            {
              case (SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Collection):
              {
                Parameters[_i2] = this.SetCollectionParameter(__transferObject as object[], Parameters[_i2], info.ParameterType.GetElementType());
                break ;
              }

              case (SourceCode.ServiceObjectModel.Server.Runtime.Classes.ServiceObjectModelTypes.Structure):
              {
                Parameters[_i2] = this.SetStructureParameter(__transferObject, Parameters[_i2], info.ParameterType.GetElementType());
                break;
              }

              default:
              {
                Parameters[_i2] = this.SetFlatParameter(__transferObject, info.ParameterType);
                break;
              }
            }	  	
          }
        }
        finally
        {
        }
        // Only Out values travel in the returned array; InOut values reach the caller through
        // Parameters. An exception from any step propagates, because the finally block is empty
        // and nothing is caught.
        return returnvalue;
      }




      public override bool TestConnection(SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation)
      {
        // Reports success without contacting the target service or reading the connection
        // settings.
        return true ;

      }



      public override string GetLastXMLString(SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation)
      {
        // Throws on every call, so callers must not expect XML output from this connector.
        throw new Exception("Xml Results are not supported by this connector.");
      }




      public override bool CommitWork(SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation)
      {
        // Throws on every call; each web service call stands alone, with nothing to commit.
        throw new Exception("Transactions are not supported by this connector.");
      }




      public override bool Rollback(SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _connectionInformation)
      {
        // Throws on every call; there is no pending work to undo.
        throw new Exception("Transactions are not supported by this connector.");
      }

      ~myServiceObjectModelServer()
      {
        // Runs during garbage collection and only clears the hold flag.
        this.ReleaseConnection();
      }


      #region Not supported functions

      public override SourceCode.ServiceObjectModel.Selections.Report.eReportOutput ExecuteCommand( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Selections.Report.eReport report , SourceCode.ServiceObjectModel.Selections.Report.eReportCommand Command )
      {
        // Every override in this region throws a plain Exception whose message names the
        // unsupported feature.
        throw new Exception("Reports are not supported by this connector.");
      }


      /// <summary>
      /// returns a resultset related to the properties given in _pi
      /// </summary>
      /// <param name="query">core query information</param>
      /// <param name="_pi">collection properties wich belongs to the query</param>
      /// <param name="MaxLines">maximum number of result lines</param>
      public override System.Data.DataTable GetQueryResultset( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation query , SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection _pi , int MaxLines )
      {
        // Throws before reading the query, properties or line limit.
        throw new Exception("Queries are not supported by this connector.");
      }


      /// <summary>
      /// Returns the selection screen information from query or report
      /// </summary>
      public override SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection  GetQuerySelectionScreen( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation query )
      {
        // Throws on every call.
        throw new Exception("Queries are not supported by this connector.");
      }


      /// <summary>
      /// returns a report resultset related to the properties given in _pi
      /// </summary>
      /// <param name="report">reference to the existing report parameter objects</param>
      /// <param name="_pi">collection properties wich belongs to the query</param>
      public override SourceCode.ServiceObjectModel.Selections.Report.eReportOutput GetReportResultset( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Selections.Report.eReport report , SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection _pi )
      {
        // Throws on every call.
        throw new Exception("Reports are not supported by this connector.");
      }


      public override SourceCode.ServiceObjectModel.Selections.Query.QuerySelectionScreen GetReportSelectionScreen( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Selections.Report.eReport report )
      {
        // Throws on every call.
        throw new Exception("Queries are not supported by this connector.");
      }



      /// <summary>
      /// It Generates a help selection, displaying the results
      /// in tree strucuture
      /// </summary>
      public override void GetQueryHelpvalues( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Core.Metadata.QueryInformation query , ref SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection _pi )
      {
        // Throws on every call, leaving the ref collection unchanged.
        throw new Exception("Queries are not supported by this connector.");
      }


      /// <summary>
      /// It Generates a help selection, displaying the results
      /// in tree strucuture
      /// </summary>
      public override void GetReportHelpvalues( SourceCode.ServiceObjectModel.Server.Runtime.Classes.BackendConnectionInformation _ci , SourceCode.ServiceObjectModel.Selections.Report.eReport report , ref SourceCode.ServiceObjectModel.Selections.Query.SelectionOptionsCollection _pi )
      {
        // Throws on every call, leaving the ref collection unchanged.
        throw new Exception("Reports are not supported by this connector.");
      }

      #endregion
    }
	}
}
