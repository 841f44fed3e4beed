/*
 * Describes backend call parameters and dispatches invocations of runtime classes to backend
 * operations. ParamStructure holds one parameter's metadata and value, with nested entries in
 * Definition and a lazily built DataTable whose columns follow that definition.
 * ServiceObjectModelBackendCall is a remotable base whose virtual operations return null or false,
 * or do nothing, until a subclass overrides them. ServiceObjectModelServer reads a runtime
 * object's communication mode attribute and finds the requested method by reflection. It then
 * routes the call to ProceedRequest, the query operations or the report operations, and RFC calls
 * are first stripped of the parameters the object excludes.
 */
using System;
using System.Data;
using System.Reflection;
using System.Collections;

using SourceCode.ServiceObjectModel.Server.Config;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Selections.Query;
using SourceCode.ServiceObjectModel.Selections.Report;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using System.Collections.Generic;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Backend
{
	[Serializable()]
	public class ParamStructure
	{
		#region Variables
		string _Name;
		string _Description;
		ServiceObjectModelType _Datatype;
		object _Value;
		bool _isOptional;
		bool _isTable;
		ParamStructure _parent;
		ParamStructureCollection _Definition;
		DataTable _datatable;
		#endregion
		#region Public Methods (visible at GUI level)
		/// <summary>
		/// Mode 0 copies the structure without its value; any other mode also assigns Value as is.
		/// Definition and Parent are shared references, so changing a nested definition through the
		/// clone changes it in the source too.
		/// </summary>
		public ParamStructure Clone(int iMode){
            //Mode==0 Clone Structure
            //Mode==1 Clone Structure+Values
			ParamStructure mydummy=new ParamStructure();
			// Leaving this null makes the clone rebuild its table from Definition on the first
			// read.
			mydummy.Datatable=null;
			mydummy.Datatype=Datatype;
            mydummy.Definition=Definition;
			mydummy.IsOptional=IsOptional;
			mydummy.IsTable=IsTable;
			mydummy.Name=Name;
			mydummy.Description=Description;
			mydummy.Parent=Parent;
            mydummy.Value=(iMode==0)?null:Value;
			return mydummy;
		}	
		#endregion

		#region Properties
		public string Name{
			get{
				// Name and Description are trimmed on read and never return null; an unset value
				// reads as an empty string.
				return (_Name!=null)?_Name.Trim():"";
			}
			set{
				_Name=value;
			}
		}
        public string Description{
            get{
                return (_Description != null) ? _Description.Trim() : "";
            }
            set{
				_Description=value;
			}
		}
		public ParamStructure Parent{
			get{
				return _parent;
			}
			set{
				_parent=value;
			}
		}
		public ServiceObjectModelType Datatype{
			get{
				return _Datatype;
			}
			set{
				_Datatype=value;
			}
		}
		public object Value{
			get{
                return _Value;
			}
			set{
				_Value=value;
			}
		}
		public bool IsOptional{
			get{
				return _isOptional;
			}
			set{
				_isOptional=value;
			}
		}
		public bool IsTable{
			get{
				return _isTable;
			}
			set{
				_isTable=value;
			}
		}
		public ParamStructureCollection Definition{
			get{
				return _Definition;
			}
			set{
				_Definition=value;
			}
		}
		/// <summary>
		/// Built once from Definition on the first read and then cached; assigning null forces a
		/// rebuild on the next read. Definition must be set by then, since the build iterates it.
		/// </summary>
		public DataTable Datatable{
			get{
				if(_datatable==null){
					_datatable=SetStructureToDG();
				}
				return _datatable;
			}
			set{
				_datatable=value;
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The type id is cast to DataTypes to pick a default. Text gives an empty string,
		/// date-time gives today's date as a short date string in the current culture, and every
		/// other type gives the integer 0.
		/// </summary>
		private object GetDefaultValue(ParamStructure param) {
            DataTypes eType = (DataTypes)param.Datatype.UniqueDataTypeId;
			switch (eType) {
				case DataTypes.SCText:
					return "";
				case DataTypes.SCDateTime:
					return DateTime.Now.ToShortDateString();
			}
            return 0;
		}
		/// <summary>
		/// Turns each Definition entry into one nullable column named after the entry and typed by
		/// its Datatype.Datatype. Text entries with a positive Length also set MaxLength: a text
		/// entry NAME with Length 30 gives a column NAME limited to 30, while Length 0 leaves the
		/// limit unset.
		/// </summary>
		private DataTable SetStructureToDG() {
            DataTable dg=new DataTable(Name);
			dg.CaseSensitive=false;
            foreach (ParamStructure param in Definition) {
                DataColumn dCol = dg.Columns.Add(param.Name, param.Datatype.Datatype);
                dCol.AllowDBNull = true;
                if (param.Datatype.UniqueDataTypeId == (int)DataTypes.SCText && param.Datatype.Length > 0) {
                    dCol.MaxLength = param.Datatype.Length;
                }
			}
			return dg;
		}
		#endregion
	}

	[Serializable()]
	public class ParamStructureCollection : System.Collections.CollectionBase
	{
		/// <summary>
		/// The indexer casts each stored entry, so only ParamStructure objects should be added; Add
		/// returns the new index.
		/// </summary>
		public ParamStructure this[int Index]
		{
			get
			{
				return((ParamStructure)(this.InnerList[Index]));
			}
		}

		public int Add(ParamStructure ParameterStructure)
		{
			return this.InnerList.Add(ParameterStructure);
		}
	}

	/// <summary>
	/// Deriving from MarshalByRefObject lets remoting callers use an instance by reference across
	/// application domains. Each operation here is a virtual default that returns null or false, or
	/// does nothing, and a backend subclass supplies the real behaviour by overriding it.
	/// </summary>
	public class ServiceObjectModelBackendCall : System.MarshalByRefObject
	{
		#region Constructor / Destructor
        public ServiceObjectModelBackendCall() { }
		#endregion

		#region Interface Constraint Wrapper Methods
		#region Proto / RFC Call
		/// <summary>
		/// Receives the backend function name and the parameters left after exclusions; the value
		/// array is passed by ref so an override can replace it.
		/// </summary>
		public virtual object[] ProceedRequest(BackendConnectionInformation _connectionInformation, string MethodName, ParameterInfo[] ParameterInfo, ref object[] Parameters)
		{
			return null;
		}
		#endregion
		#region Connection control
		
		#region Connection Test
			public virtual bool TestConnection(BackendConnectionInformation _connectionInformation)
			{
				return false;
			}
			#endregion
			#region Connection Hold / Release
		public virtual void HoldConnection(){}
		public virtual void ReleaseConnection(){}
			#endregion
			#region SSO
		public virtual object GetSSOTicket(BackendConnectionInformation _connectionInformation)
		{
			return null;
		}
		
		// Must be exectued _after_ the connection instantiation
		public virtual bool SetSSOTicket(object SSOTicket)
		{
			return false;
		}
			#endregion

			#region Transactions
			public virtual string GetLastXMLString(BackendConnectionInformation _connectionInformation)
			{
				return null;
			}
			
			public virtual bool CommitWork(BackendConnectionInformation _connectionInformation)
			{
				return false;
			}

			public virtual bool Rollback(BackendConnectionInformation _connectionInformation)
			{
				return false;
			}
		#endregion
		#endregion

		#region Function Call
		/// <summary>
		/// Exports come back by ref, so an override can replace the whole collection as well as
		/// fill it.
		/// </summary>
		public virtual bool CallFunction(BackendConnectionInformation _connectionInformation, string FunctionName, ParamStructureCollection ImportParameters, ref ParamStructureCollection ExportParameters)
		{
			return false;
		}
	
		// Enables/Disables Debugging mode in the backend - never call it from external
		public virtual void SetBackendDebug(bool SwitchOn)
		{

		}
		#endregion

		#region Query
		// Searches for all Queries with connectionsubtype and filter conditions 
		public virtual Usergroups SearchForQueries(BackendConnectionInformation _connectionInformation, FunctionFilter Filter, QuerySearchDeep SearchDeep)
		{
			return null;
		}

		// Executes the Query Resultset
	    public virtual DataTable GetQueryResultset(BackendConnectionInformation _connectionInformation, QueryInformation Query, SelectionOptionsCollection SelectionOptions, int MaxLines)
		{
			return null;
		}

		// Returns the Query Selection Screen for End-User selection
		public virtual SelectionOptionsCollection GetQuerySelectionScreen(BackendConnectionInformation _connectionInformation, QueryInformation Query)
		{
			return null;
		}

        // Loads Helpvalues (F4) for fields of the query selection screen (called when clicking the browse field button)
        public virtual void GetQueryHelpvalues(BackendConnectionInformation _connectionInformation, QueryInformation Query, ref SelectionOptionsCollection SelectionOptions)
		{
		}
		#endregion
	
		#region Reports
		public virtual eReportOutput GetReportResultset(BackendConnectionInformation _connectionInformation, eReport Report, SelectionOptionsCollection SelectionOptions)
		{
			return null;
		}

		// Returns the Report Selection Screen for End-User selection
		public virtual QuerySelectionScreen GetReportSelectionScreen(BackendConnectionInformation _connectionInformation, eReport Report)
		{
			return null;
		}

        // Loads Helpvalues (F4) for fields of the report selection screen (called when clicking the browse field button)
        public virtual void GetReportHelpvalues(BackendConnectionInformation _connectionInformation, eReport Report, ref SelectionOptionsCollection SelectionOptions)
		{
		}
	
		public virtual eReportOutput ExecuteCommand(BackendConnectionInformation _connectionInformation, eReport Report, eReportCommand Command)
		{
			return null;
		}
		#endregion
		#endregion
	}

    public class ServiceObjectModelServer : ServiceObjectModelBackendCall
	{
        public ServiceObjectModelServer() : base() {
        }

		/// <summary>
		/// Returns null when the mode is not one of the three handled strings or the method name
		/// matches no branch. It also returns null for the branches that only change state:
		/// SetSelectionFields and both LoadHelpvalues branches.
		/// </summary>
		public object[] ServiceObjectModelInvoke(object ServiceRuntimeClass, string MethodName, BackendConnectionInformation _connectionInformation, object[] ParameterList)
		{
			object[] ReturnValues = null;
			string tmpProperty = null;
			// Index 0 is read directly, so the runtime class must carry
			// ServiceObjectModelCommunicationMode for the call to proceed.
			object tmpCustomAttribute = ServiceRuntimeClass.GetType().GetCustomAttributes(typeof(ServiceObjectModelCommunicationMode), false)[0];
			if (tmpCustomAttribute != null)
				tmpProperty = ((ServiceObjectModelCommunicationMode)tmpCustomAttribute).Mode;

			if (tmpProperty != null)
			{
				MethodInfo mMethodInfo=null;

				if (tmpProperty == "RFC")
				{
					// The backend receives the name stored in the method's
					// ServiceObjectModelMethod attribute, not the .NET method name, so the two may
					// differ.
					mMethodInfo=GetMethodInfo(ServiceRuntimeClass.GetType(),MethodName);
					string rMethodName = ((ServiceObjectModelMethod)mMethodInfo.GetCustomAttributes(typeof(ServiceObjectModelMethod), false)[0]).Name;

					ParameterInfo[] paramInfo = mMethodInfo.GetParameters();
					// The runtime class is passed as mClass here, so the ServiceItem check
					// inside RemoveExcludes decides whether anything is removed.
					RemoveExcludes(ServiceRuntimeClass,ref paramInfo,ref ParameterList);
    				// Parameter infos and values both pass through RemoveExcludes first, so the
    				// backend sees only the remaining parameters; the base ProceedRequest returns
    				// null.
    				ReturnValues = this.ProceedRequest(_connectionInformation,rMethodName, paramInfo, ref ParameterList);
				}
			
				if (tmpProperty == "QUERY")
				{
					mMethodInfo=GetMethodInfo(ServiceRuntimeClass.GetType(),MethodName);
                    // QUERY mode needs public instance fields named QueryInformation and
                    // SelectionFields on the runtime class. Both are read before the method name
                    // is checked, even when the branch taken does not use them.
                    QueryInformation runtimeQuery = ServiceRuntimeClass.GetType().GetField("QueryInformation").GetValue(ServiceRuntimeClass) as QueryInformation;
					FieldInfo FIselectionOptions=ServiceRuntimeClass.GetType().GetField("SelectionFields");
                    SelectionOptionsCollection selectionOptions = FIselectionOptions.GetValue(ServiceRuntimeClass) as SelectionOptionsCollection;

                    if (mMethodInfo.Name == "GetQueryInformation")
                    {
                        ReturnValues = new object[1];
                        ReturnValues[0] = runtimeQuery;
                    }
					if (mMethodInfo.Name == "GetSelectionFields")
					{
						ReturnValues = new object[1];
                        ReturnValues[0] = selectionOptions;
					}
					
					if (mMethodInfo.Name == "SetSelectionFields")
					{
						// Stores the caller's first argument straight into the SelectionFields
						// field, so later GetResultSet and LoadHelpvalues calls use it; nothing is
						// returned.
						FIselectionOptions.SetValue(ServiceRuntimeClass,ParameterList[0]);
					}
					if (mMethodInfo.Name == "GetResultSet")
					{
						// Both arguments are optional. A missing or unconvertible first argument
						// leaves the query's Variant unchanged, and a missing or unconvertible
						// second argument leaves lines at 0. For example, parameters {"V1", "500"}
						// set Variant to V1 and pass 500 as MaxLines.
						int lines=0;
                        try {
                            runtimeQuery.Variant = Convert.ToString(ParameterList[0]);
                        } catch { }
                        try {
                            lines = Convert.ToInt32(ParameterList[1]);
                        } catch { }
                       ReturnValues = new object[1];
                       ReturnValues[0] = GetQueryResultset(_connectionInformation, runtimeQuery, selectionOptions,lines);
					}
					if (mMethodInfo.Name == "LoadHelpvalues")
					{
                        GetQueryHelpvalues(_connectionInformation, runtimeQuery, ref selectionOptions);
					}
				}
				if (tmpProperty == "REPORT")
				{
					mMethodInfo=GetMethodInfo(ServiceRuntimeClass.GetType(),MethodName);
					// REPORT mode reads public properties rather than fields: SelectionOptions and
					// ReportInformation, both cast directly.
					SelectionOptionsCollection selectionOptions=(SelectionOptionsCollection)ServiceRuntimeClass.GetType().GetProperty("SelectionOptions").GetValue(ServiceRuntimeClass,null);
					eReport reportInformation=(eReport)ServiceRuntimeClass.GetType().GetProperty("ReportInformation").GetValue(ServiceRuntimeClass,null);

					if(mMethodInfo.Name=="ExecuteReport")
					{
						ReturnValues=new object[1];
						ReturnValues[0]=GetReportResultset(_connectionInformation, reportInformation,selectionOptions);
					}
					if(mMethodInfo.Name=="LoadHelpvalues")	
					{
						GetReportHelpvalues(_connectionInformation, reportInformation, ref selectionOptions);
					}
					if(mMethodInfo.Name=="SelectLine")
					{
						ReturnValues=new object[1];	
						// The first argument is converted to an int and passed as the third
						// argument of a PICK command; GoBack sends a BACK command with every
						// number zero.
						ReturnValues[0]=ExecuteCommand(_connectionInformation,reportInformation,new eReportCommand("PICK",0,Convert.ToInt32(ParameterList[0]),0));
					}
					if(mMethodInfo.Name=="GoBack")
					{
						ReturnValues=new object[1];	
						ReturnValues[0]=ExecuteCommand(_connectionInformation,reportInformation,new eReportCommand("BACK",0,0,0));
					}	
				}
			}
			return ReturnValues;
		}
		
		/// <summary>
		/// Searches only instance methods declared on the type itself, public or not, so inherited
		/// methods are not found. A method with the right name but no ServiceObjectModelMethod
		/// makes the [0] lookup throw; that is caught and the search moves on. The first match with
		/// the attribute wins, and null means none qualified.
		/// </summary>
		private MethodInfo GetMethodInfo(Type _type, string _name){
			MethodInfo mMethodInfo=null;
			foreach (MethodInfo mi in _type.GetMethods(BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance|BindingFlags.DeclaredOnly))
			{
				if (mi.Name == _name){
					try{
                        if (mi.GetCustomAttributes(typeof(ServiceObjectModelMethod), false)[0] != null)
                        {
                            mMethodInfo = mi;
							return mMethodInfo; // Found!
						}
					}catch{}
				}
			}
			return null;
		}
		
		/// <summary>
		/// This method gets rid off all parameters which are defined to 
		/// be excluded in the Backend Instance. This method will make 
		/// sure it only deletes the parameter in piArray which display a
		/// name which exists in the Exclusion-List. The length will also
		/// be adjusted and all parameters which will be deleted from piArray
		/// will be deleted the same time from parameterList.
		/// </summary>
		/// <param name="mClass">The BackendInstance class which is supposed to fill.</param>
		/// <param name="piArray">The source parameterInfo array which can be excluded</param>
		/// <param name="parameterList">The parameters for the method call, the length should be the same as the parameterInfo Array.</param>
		private void RemoveExcludes(object mClass, ref ParameterInfo[] piArray, ref object[] parameterList){
			try{
				if(piArray==null || piArray.Length==0){
					return;
				}
				if(parameterList==null || parameterList.Length==0){
					return;
				}
				if(mClass is ServiceItem){
					string[] _excludedParams=((ServiceItem)mClass).GetExcludedParams();
					if(_excludedParams!=null && _excludedParams.Length>0){
						ArrayList returnParams=new ArrayList();
						ArrayList parameterValues=new ArrayList();
						int parametercounter=0;
						// parametercounter advances only on non-out parameters, so parameterList
						// holds values for the in and ref parameters in order, while out
						// parameters stay in piArray with no value. Example: parameters (a, out b,
						// c) with values {1, 2} and c excluded give piArray (a, b) and
						// parameterList {1}.
						for(int j=0;j<piArray.Length;j++){
							ParameterInfo piInfo=piArray[j];
							if(!piInfo.IsOut)
							{
								if(!ServiceObjectModelInvokeEnhancements.Excluded.Find(_excludedParams,piInfo.Name)){
									returnParams.Add(piArray[j]);
									parameterValues.Add(parameterList[parametercounter]);
								}
								parametercounter++;
							}
							else
							{
								returnParams.Add(piArray[j]);
							}
						}
						// Both arrays are rebuilt only when at least one exclusion name is set.
						// Any exception in this method is swallowed, so the call goes on with the
						// arrays as they then stand.
						piArray=new ParameterInfo[returnParams.Count];
						for(int k=0;k<returnParams.Count;k++){
							piArray[k]=(ParameterInfo)returnParams[k];
						}
						parameterList=new object[parameterValues.Count];
						for(int k=0;k<parameterValues.Count;k++){
							parameterList[k]=parameterValues[k];
						}
					}
				}
			}catch{
			}			
		}

	}
}
