/*
 * Builds service object model metadata from a backend's query and RFC definitions and turns each
 * into Reflected* objects. The constructor sets up one remoting connection and a Reflector over
 * it. The query path hands that same connection to a ServiceObjectModelFunctionApi to read the
 * selection screen, while the structure, key field and RFC function paths ask the Reflector for
 * definitions. GenerateFromRfcFunction calls GenerateFromRfcStructure for every structured
 * parameter and merges the result into a caller-supplied ReflectedStructures collection, so that
 * collection is state shared across successive calls.
 */
using System;
using System.Collections.Generic;

using SourceCode.ServiceObjectModel.Development.SDK;
using SourceCode.ServiceObjectModel.Development.SDK.BusinessObjects.Types;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Runtime;
using SourceCode.ServiceObjectModel.Server.Repository.Information;
using SourceCode.ServiceObjectModel.Selections.Query;
using SourceCode.ServiceObjectModel.Server.Runtime.Generics;

namespace Vsip.ServiceObjectModelComposer.Editor
{
    /// <summary>
    /// Uses the Reflector SDK class to generate a Reflected Module and all it's underlining RflectedItems.
    /// </summary>
    public class GenerateMetadata
    {
        /// <summary>
        /// Passed as the first argument of every BeautifyName call, so one instance either
        /// beautifies all backend-derived friendly names or none of them.
        /// </summary>
        private bool bBeautifyNames;
        /// <summary>
        /// Reads structure definitions, RFC function lists and function interfaces, and is shared
        /// by GenerateFromRfcStructure, GenerateFromKeyField and GenerateFromRfcFunction.
        /// </summary>
        private Reflector _reflector;
        /// <summary>
        /// Built once here and also handed to the query API in GenerateFromQueryInfo, so both kinds
        /// of read go through the same destination settings.
        /// </summary>
        private RemotingConnection _remoteConnection;
        /// <summary>
        /// Supplies the SqlId and the connection string used for both the Reflector and the query
        /// API.
        /// </summary>
        private Vsip.ServiceObjectModelComposer.Helper.DestinationDetails _destinationDetails;

        public GenerateMetadata(Vsip.ServiceObjectModelComposer.Helper.DestinationDetails dd, bool bBeautifyNames)
        {
            this.bBeautifyNames = bBeautifyNames;
            _destinationDetails = dd;

            // The connection is flagged as running locally and given the destination's SqlId
            // before it is passed to the Reflector, so the Reflector receives it already
            // configured.
            _remoteConnection = new RemotingConnection();
            _remoteConnection.isLocalRunning = true;
            _remoteConnection.tmpDestinationId = _destinationDetails.SqlId;

            _reflector = new Reflector(_remoteConnection, _destinationDetails.GetConnectionString());
        }

        /// <summary>
        /// Populate the ReflectedModule with information for the Query.
        /// </summary>
        /// <param name="_query">QueryInformation to populate the ReflectedModule with Information for Query.</param>
        /// <returns>A fully populated ReflectedModule with Information for the intended Query.</returns>
        public ReflectedModule GenerateFromQueryInfo(QueryInformation _query)
        {
            ReflectedQuery Query = new ReflectedQuery();
            Query.Name = _query.Name;
            // A non-empty variant is appended with an underscore before beautifying: Name "SALES"
            // with Variant "V1" gives "SALES_V1", and with Variant "" just "SALES". A null Variant
            // does not equal "", so it yields "SALES_".
            Query.FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, _query.Name + (_query.Variant == "" ? "" : "_" + _query.Variant));
            Query.Usergroup = _query.Usergroup;
            Query.Workspace = _query.Workspace;
            Query.Variant = _query.Variant;

            // A fresh API object is created for each call and pointed at the shared remote
            // connection. GetSelectionScreen then returns the query's selection options, and
            // GenerateFromQuerySelectOption converts each one.
            ServiceObjectModelFunctionApi query = new ServiceObjectModelFunctionApi();
            query.SetConnection(_remoteConnection, _destinationDetails.GetConnectionString());

            foreach (SelectionOptions Field in query.GetSelectionScreen(_query))
            {
                Query.SelectionFields.Add(GenerateFromQuerySelectOption(Field));
            }            

            // The module holds the single query plus the five fixed functions defined below. Its
            // generator name is the query's friendly name, so it carries the variant suffix too.
            ReflectedModule queryModule = new ReflectedModule() { PackageType = SourceCode.ServiceObjectModel.Server.Runtime.Backend.SupportedPackages.Option8 };
            queryModule.GeneratorInformation.Name = Query.FriendlyName;
            queryModule.ReflectedQueries.Add(Query);

            // Both variables are reassigned to new instances in each region before use, so every
            // function added to the module owns its own parameter objects.
            ReflectedFunction function = null;
            ReflectedParameter parameter = null;            

            #region Get Query information
            // Each fixed function sets Name and FriendlyName to the same literal without
            // BeautifyName. The Datatype values below are fixed ids that are stored unchanged.
            function = new ReflectedFunction();
            function.Name = function.FriendlyName = "GetQueryInformation";
            function.Documentation = "Gets the specified information about this query.";
            parameter = new ReflectedParameter();
            parameter.Datatype = 1000;
            parameter.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Writer;
            parameter.Name = parameter.FriendlyName = "QueryInformation";
            parameter.TypeDeclarer = Types.Normal;
            parameter.Documentation = "Query Information.";
            function.Parameters.Add(parameter);
            queryModule.ReflectedFunctions.Add(function);
            #endregion

            #region Load Selection Screen - GET
            function = new ReflectedFunction();
            function.Name = function.FriendlyName = "GetSelectionFields";
            function.Documentation = "Gets the specified selection fields to run the Query.";
            parameter = new ReflectedParameter();
            parameter.Datatype = 1001;
            parameter.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Writer;
            parameter.Name = parameter.FriendlyName = "SelectionFields";
            parameter.TypeDeclarer = Types.Normal;
            parameter.Documentation = "Return the collection of selection fields.";
            function.Parameters.Add(parameter);
            queryModule.ReflectedFunctions.Add(function);
            #endregion

            #region Load Selection Screen - SET
            // Mirrors GetSelectionFields with the same parameter name and Datatype. The only
            // difference is the Reader direction instead of Writer, so the collection flows in
            // rather than out.
            function = new ReflectedFunction();
            function.Name = function.FriendlyName = "SetSelectionFields";
            function.Documentation = "Sets the specified selection fields to run the Query.";
            parameter = new ReflectedParameter();
            parameter.Datatype = 1001;
            parameter.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Reader;
            parameter.Name = parameter.FriendlyName = "SelectionFields";
            parameter.TypeDeclarer = Types.Normal;
            parameter.Documentation = "Collection of selection fields.";
            function.Parameters.Add(parameter);
            queryModule.ReflectedFunctions.Add(function);
            #endregion

            #region Load Helpvalues
            // LoadHelpvalues has no parameters, because nothing is added to its Parameters
            // collection.
            function = new ReflectedFunction();
            function.Name = function.FriendlyName = "LoadHelpvalues";
            function.Documentation = "Automatically fetches out all helpvalues for the Selection fields.";
            queryModule.ReflectedFunctions.Add(function);
            #endregion

            #region Load Result Set

            // GetResultSet is the only fixed function with more than one parameter. It has two
            // Reader inputs, the variant and the maximum line count, followed by one Writer output
            // for the result table.
            function = new ReflectedFunction();
            function.Name = function.FriendlyName = "GetResultSet";
            function.Documentation = "Runs the Query and return the Datatable resultset.";
            parameter = new ReflectedParameter();
            parameter.Datatype = 130;
            parameter.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Reader;
            parameter.Name = parameter.FriendlyName = "QueryVariant";
            parameter.TypeDeclarer = Types.Normal;
            parameter.Documentation = "Specifies the query variant.";
            function.Parameters.Add(parameter);
            parameter = new ReflectedParameter();
            parameter.Datatype = 3;
            parameter.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Reader;
            parameter.Name = parameter.FriendlyName = "MaxLines";
            parameter.TypeDeclarer = Types.Normal;
            parameter.Documentation = "Maximum number of lines.";
            function.Parameters.Add(parameter);
            parameter = new ReflectedParameter();
            parameter.Datatype = 1002;
            parameter.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Writer;
            parameter.Name = parameter.FriendlyName = "QueryResult";
            parameter.TypeDeclarer = Types.Normal;
            parameter.Documentation = "Return the Query Datatable from SAP.";
            function.Parameters.Add(parameter);            
            queryModule.ReflectedFunctions.Add(function);
            #endregion

            return queryModule;
        }

        /// <summary>
        /// Creates a ReflectedSelectionField from a Query SelectionOption field rule.
        /// </summary>
        /// <param name="Field">Selection Option field rule from Query.</param>
        /// <returns>Selection Field based upon Query rule.</returns>
        public ReflectedSelectionField GenerateFromQuerySelectOption(SelectionOptions Field)
        {
            // Every selection field becomes an optional Reader input that is not selected by
            // default. Name, datatype, length and scale come from the option's original values,
            // and the help value identifier and radio group name are carried over unchanged.
            ReflectedSelectionField _return = new ReflectedSelectionField()
            {
                Name = Field.OriginalFieldname,
                FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, Field.OriginalFieldname),
                Datatype = Field.OriginalDatatype,                
                SelectionType = Field.SelectionType,
                Length = Field.Length,
                NumericScale = Field.NumericScale,
                Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Reader,
            };

            _return.Documentation = Field.Description;
            _return.IsOptional = true;
            _return.IsSelected = false;
            _return.Helpvalueidentifier = Field.HelpvalueIdentifier;
            _return.RadiobuttonGroup = Field.RadioGroupName;

            return _return;
        }

        /// <summary>
        /// Generate a RseflectedStructure for a given RFC Structure.
        /// </summary>
        /// <param name="structureName">RFC Stucture Name.</param>
        /// <returns>ReflectedStructure fully populated with Structure information.</returns>
        public ReflectedStructure GenerateFromRfcStructure(string structureName)
        {
            ReflectedStructure rs = new ReflectedStructure();
            rs.Name = structureName;
            rs.FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, structureName);

            int structureLength = 0;
            collectionFields fields = null;
            // GetStructureDefinition fills structureLength and fields through ref parameters. The
            // length is not used afterwards; only the field list is.
            _reflector.GetStructureDefinition(structureName, ref structureLength, ref fields);

            foreach (Fields field in fields)
            {
                if (field.AbapDataType != "L") //datatype L is a sap datatype that should not be sent onwards to metadata.  Is usally a fix length chactor.
                {
                    ReflectedParameter rp = new ReflectedParameter();
                    rp.FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, field.fieldName);
                    rp.Name = field.fieldName;

                    // Converter maps the ABAP type, together with the field length and decimals,
                    // to a model type, and only its UniqueDataTypeId is stored. Length and
                    // decimals are also kept on the parameter itself.
                    rp.Datatype = Converter.ToServiceObjectModelType(field.AbapDataType, field.fieldLength, field.decimals).UniqueDataTypeId;
                    rp.NumericScale = field.decimals;
                    rp.Length = field.fieldLength;
                    rp.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Reader;
                    rp.TypeDeclarer = Types.Normal;
                    rs.Fields.Add(rp);
                }
            }

            return rs;
        }

        /// <summary>
        /// Generates a ReflectedParameter for the Keyfields
        /// </summary>
        /// <param name="KeyField">Abap Keyfield definition.</param>
        /// <returns>ReflectedParameter that defines the Keyfield.</returns>
        public ReflectedParameter GenerateFromKeyField(KeyFields KeyField)
        {
            // Key fields are always required, selected Reader inputs with precision 0 and no
            // structure identifier. Their type is taken from the referenced structure field found
            // below.
            ReflectedParameter rp = new ReflectedParameter();
            rp.Documentation = KeyField.DESCRIPT;
            rp.Direction = SourceCode.ServiceObjectModel.Core.Metadata.Direction.Reader;
            rp.FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, KeyField.KEYFIELD);
            rp.Name = KeyField.KEYFIELD;
            rp.IsOptional = false;
            rp.IsSelected = true;
            rp.Precision = 0;
            rp.StructureIdentifier = null;
            rp.TypeDeclarer = Types.Normal;           

            collectionFields fields = null;
            int structureLength = 0;
            // The referenced structure is looked up by REFSTRUCT with surrounding spaces removed,
            // and its fields are then searched for REFFIELD.
            _reflector.GetStructureDefinition(KeyField.REFSTRUCT.Trim(), ref structureLength, ref fields);
            foreach (Fields fl in fields)
            {
                // The comparison ignores case and surrounding spaces, so "matnr " matches "MATNR",
                // and the first match wins. If no field matches, Datatype, Length and NumericScale
                // keep whatever a new ReflectedParameter starts with.
                if (fl.fieldName.Trim().ToLower() == KeyField.REFFIELD.Trim().ToLower())
                {
                    rp.Datatype = Converter.ToServiceObjectModelType(fl.AbapDataType, fl.fieldLength, fl.decimals).UniqueDataTypeId;                    
                    rp.Length = fl.fieldLength;                    
                    rp.NumericScale = fl.decimals;
                    break;
                }
            }

            return rp;
        }

        /// <summary>
        /// Creates a fully populated ReflectedFunction for the RFC function.
        /// </summary>
        /// <param name="RfcName">Abap RFC function name.</param>
        /// <param name="Structures">Reference to the ReflectedStructures collection. This is used by reference so the function can update the required structures reference.</param>
        /// <returns>A fully populated Reflected Function for the RFC.</returns>
        public ReflectedFunction GenerateFromRfcFunction(string RfcName, ReflectedStructures Structures)
        {
            // The lookup uses the uppercased name. Anything other than exactly one result, or a
            // null first entry, makes the method return null instead of a function.
            collectionFunc rfcResult = _reflector.GetRFCFuntions(RfcName.ToUpper(), "*", "E"); ;
            if (rfcResult != null && rfcResult.Count == 1)
            {
                Function rf = rfcResult[0];
                if (rf != null)
                {
                    ReflectedFunction rs = new ReflectedFunction();
                    rs.Name = rf.name;
                    rs.FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, rs.Name.Trim());
                    rs.Documentation = rf.description.Trim();
                    // The trimmed function group is kept as a "FunctionGroup=<group>" string
                    // rather than as a separate property.
                    rs.AdditionalInformation = "FunctionGroup=" + rf.functionGroup.Trim();

                    // The interface parameters are read for the same RFC. Each one not excluded
                    // below becomes a ReflectedParameter and is added in interface order.
                    collectionParameters rfcParams = _reflector.GetFunctionInterface(RfcName, "E");
                    foreach (Parameter field in rfcParams)
                    {
                        if (field.parameterType != "X") //'X' type is not required!
                        {
                            ReflectedParameter rp = new ReflectedParameter();

                            rp.Name = field.name.Trim();
                            rp.FriendlyName = Helper.TreeViewHelper.BeautifyName(bBeautifyNames, rp.Name);
                            rp.Documentation = field.description.Trim();
                            // Only the flag "X" marks a parameter optional; any other value,
                            // including blank, makes it required.
                            rp.IsOptional = field.IsOptional == "X" ? true : false;
                            rp.Direction = Converter.ToServiceObjectModelDirection(field.parameterType);
                            rp.TypeDeclarer = Types.Normal;
                            if (field.parameterType == "T") //If the field is not of type soREAD-type is Object
                            {
                                rp.TypeDeclarer = Types.Object;//, always Structure or table can be sent to next Function to be called.
                            }
                            else if (field.AbapDataType.Trim().ToLower() == "h") //Table
                            {
                                rp.TypeDeclarer = Types.Object;
                            }                            

                            // The Datatype is set whatever TypeDeclarer was chosen above, so table
                            // and structure parameters also get a converted type id.
                            rp.Datatype = Converter.ToServiceObjectModelType(field.AbapDataType, field.fieldLength, field.decimals).UniqueDataTypeId;
                            // A blank or whitespace-only default becomes null. Otherwise every
                            // single quote is removed and the rest is trimmed, so "'ABC'" becomes
                            // "ABC".
                            rp.Defaultvalue = field.defaultValue.Trim() != "" ? field.defaultValue.Replace("'", "").Trim() : null;

                            // A parameter counts as structured when its trimmed type is u, v or h
                            // in either case, or when its type is blank but it names a table.
                            if (field.AbapDataType.Trim().ToLower() == "u" || field.AbapDataType.Trim().ToLower() == "v" || field.AbapDataType.Trim().ToLower() == "h" || (field.AbapDataType.Trim() == "" && field.tableName.Trim() != ""))
                            {
                                // tableName is stored untrimmed and serves as both the identifier
                                // and the key into Structures. Parameters already set to Object
                                // keep that; only Normal ones become Structure.
                                rp.StructureIdentifier = field.tableName;
                                if (rp.TypeDeclarer == Types.Normal)
                                {
                                    rp.TypeDeclarer = Types.Structure;
                                }

                                // The structure is always regenerated from the backend, even when
                                // it is already known, because its fresh fields drive the merge
                                // below.
                                ReflectedStructure tStr = GenerateFromRfcStructure(rp.StructureIdentifier);
                                // A null result from the indexer is treated as a structure not yet
                                // collected, so the fresh one is added whole.
                                ReflectedStructure eStr = Structures[rp.StructureIdentifier];
                                if (eStr == null)
                                {                                    
                                    Structures.Add(tStr);
                                }
                                else
                                {
                                    // Structure found update each entry so when function moves up the structure is upto date
                                    //Update the fields in with the latest information
                                    foreach (ReflectedParameter etParam in tStr.Fields)
                                    {
                                        ReflectedParameter ttParam = eStr.Fields[etParam.Name];                                        
                                        if (ttParam == null)
                                        {
                                            eStr.Fields.Add(etParam);
                                        }

                                        if (ttParam != null)
                                        {
                                            ttParam.Datatype = etParam.Datatype;
                                            ttParam.Defaultvalue = etParam.Defaultvalue;
                                            ttParam.Direction = etParam.Direction;
                                            ttParam.IsOptional = etParam.IsOptional;
                                            ttParam.Length = etParam.Length;
                                            ttParam.NumericScale = etParam.NumericScale;
                                            ttParam.Precision = etParam.Precision;
                                            ttParam.TypeDeclarer = etParam.TypeDeclarer;
                                        }                                        
                                    }

                                    //Remove all items no longer in the list
                                    for (int e = 0; e < eStr.Fields.Count; e++)
                                    {
                                        ReflectedParameter temParam = eStr.Fields[e] as ReflectedParameter;
                                        if (temParam != null && tStr.Fields[temParam.Name] == null)
                                        {
                                            eStr.Fields.Remove(temParam);
                                            // Stepping the index back after a removal stops the
                                            // loop from skipping the field that moved into slot e.
                                            // With fields A, B, C and B removed at e=1, e returns
                                            // to 0 and the increment checks C at index 1.
                                            e--;
                                        }
                                    }
                                }
                            }                            

                            // The parameter is added whether or not it is structured. Any
                            // structure it refers to has already been added to or merged into
                            // Structures at this point.
                            rs.Parameters.Add(rp);
                        }
                    }

                    return rs;
                }
            }

            return null;
        }
    }
}
