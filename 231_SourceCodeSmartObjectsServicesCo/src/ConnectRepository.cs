/*
 * Builds service-object definitions for a service instance from the component repository on a
 * given server and port. A public overload fetches the global repository's server information,
 * then walks every application server and instance, keeping only instances whose lower-cased name
 * matches a fixed literal. Each component in those instances is turned into a ServiceObject by
 * GenerateServiceObject. That method maps every reflected function and every custom function of
 * each reflected module to a Method, and maps their selected parameters to method parameters,
 * shared properties or XML properties. A static flag, set only by the five-argument overload,
 * decides whether every generated method gets an extra SSO ticket parameter; that flag is shared
 * by all callers and persists between calls.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Security.Principal;
using System.Transactions;
using System.Security;

using SourceCode.ServiceObjectModel.Server.Repository.Information;

namespace SourceCode.SmartObjects.Services.ConnectService
{
    /// <summary>
    /// Holds no per-instance state; the only field is static, so every instance and every thread
    /// sees the same SSO setting.
    /// </summary>
    class ConnectRepository
    {
        /// <summary>
        /// Read by GenerateServiceObject for every method it builds; when true, each method starts
        /// with an SSOLoginTicket text parameter. It is written only by the five-argument
        /// GetBusinessEntityRepository, so a later four-argument call reuses the last value set,
        /// and it is false before any such call.
        /// </summary>
        private static bool bSAPSSO;


        /// <summary>
        /// Loads the repository's server information and fills or refreshes
        /// svcinstance.ServiceObjects from it; the result lands in the passed instance, not in a
        /// return value. Whether the SSO parameter is added depends on the static flag as last set
        /// by the five-argument overload.
        /// </summary>
        public void GetBusinessEntityRepository(ServiceInstance svcinstance, string Servername, long Port, TypeMappings TypeMapping)
        {
            SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation servinfo;

            // Asks the coordinator instance for this server and port for its component repository,
            // loaded with the GlobalOnly load type; the result describes the application servers,
            // their instances and their components, which BindRepositoryToService walks.
            servinfo = SourceCode.ServiceObjectModel.Server.Repository.ServiceObjectModelComponentRepository.GetCoordinatorInstance(Servername, Port, null).GetComponentRepository(false, Servername, SourceCode.ServiceObjectModel.Server.Repository.RepositoryLoadTypes.GlobalOnly);

            // All mapping happens here; TypeMapping is passed through unchanged and is used later
            // to turn converted type names into SoType values.
            BindRepositoryToService(svcinstance, servinfo, TypeMapping);

            // Drops this method's reference to the server information; nothing in the class keeps
            // it after binding.
            servinfo = null;

        }

        /// <summary>
        /// Same as the four-argument overload but sets the shared SSO flag first, so the methods
        /// generated during this call (and any later four-argument calls) include or omit the
        /// SSOLoginTicket parameter.
        /// </summary>
        public void GetBusinessEntityRepository(ServiceInstance svcinstance, string Servername, long Port, TypeMappings TypeMapping, bool UseSAPSSO)
        {
            // Must happen before delegating, because GenerateServiceObject reads the static flag
            // while building each method.
            bSAPSSO = UseSAPSSO;

            // Delegates to the four-argument overload, which does the actual fetch and bind with
            // the flag now in place.
            GetBusinessEntityRepository(svcinstance, Servername,  Port,  TypeMapping);


        }

        /// <summary>
        /// Works in one of two modes chosen once up front: if the instance has no service objects
        /// yet, every matching component is added; otherwise only components whose GUID string
        /// already names a service object are rebuilt and replaced, and new components are ignored.
        /// </summary>
        private void BindRepositoryToService(ServiceInstance svcinstance, SourceCode.ServiceObjectModel.Server.Repository.Information.ServiceObjectModelServerInformation ServerInfo, TypeMappings TypeMapping)
        {
            bool bServiceObjectFound = false;

            // The mode is fixed before the loops start, so objects added during this call never
            // switch an empty instance into replace mode; with an empty instance, each matching
            // component in every matching application instance is added.
            if (svcinstance.ServiceObjects.Count > 0)
            {
                bServiceObjectFound = true;
            }

            foreach (ApplicationServer appserver in ServerInfo.ApplicationServers)
            {
                foreach (ApplicationInstance appinstance in appserver.Instances)
                {
                    // Only application instances with this name (compared after lower-casing, so
                    // case is ignored) contribute components; all other instances are skipped
                    // entirely.
                    if (appinstance.Name.ToLower() == "k2application")
                    {
                        foreach (ApplicationComponent appcomponent in appinstance.Components)
                        {
                            if (bServiceObjectFound)
                            {
                                // Service objects are keyed by the component's generator GUID
                                // string, the same value GenerateServiceObject uses as the
                                // object's Name, which is what makes this lookup find a previously
                                // generated object.
                                if (svcinstance.ServiceObjects.Contains(appcomponent.Metadata.GeneratorInformation.Guid.ToString()))
                                {
                                    // Replaces the existing entry in place with a freshly
                                    // generated object, so its properties and methods are rebuilt
                                    // from the current component rather than merged.
                                    svcinstance.ServiceObjects[appcomponent.Metadata.GeneratorInformation.Guid.ToString()] = GenerateServiceObject(TypeMapping, appcomponent);
                                }
                            }
                            else
                            {
                                // In add mode there is no duplicate check here; the collection's
                                // own handling decides what happens if two components share a
                                // GUID.
                                svcinstance.ServiceObjects.Add(GenerateServiceObject(TypeMapping, appcomponent));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns one repository component into a ServiceObject: the object is named by the
        /// component's GUID, and each reflected module contributes one Method per reflected
        /// function and one per custom function. Properties are shared across all methods of the
        /// object and deduplicated by name, so the first parameter to register a name fixes its
        /// type, and later methods only reference it.
        /// </summary>
        private static ServiceObject GenerateServiceObject(TypeMappings TypeMapping, ApplicationComponent componentTemplate)
        {
            ServiceObject serviceObject = new ServiceObject();
            // The GUID string is the key BindRepositoryToService uses to match components to
            // existing service objects, so changing this breaks the replace mode.
            serviceObject.Name = componentTemplate.Metadata.GeneratorInformation.Guid.ToString();
            serviceObject.Active = true;
            // Version is set to an empty string for every generated object.
            serviceObject.Version = "";
            serviceObject.MetaData.DisplayName = componentTemplate.Metadata.GeneratorInformation.Name;
            serviceObject.MetaData.Description = componentTemplate.Metadata.ComponentDocumentation.Documentation;

            // Namespace and file name of the component are stored as service properties on the
            // object itself, alongside the per-method ones added below.
            serviceObject.MetaData.ServiceProperties.Add("namespace", componentTemplate.Metadata.GeneratorInformation.Namespace);
            serviceObject.MetaData.ServiceProperties.Add("filename", componentTemplate.Filename);

            // Each reflected module is processed independently; its Structures collection is what
            // structure-typed parameters are resolved against, so a parameter is only looked up
            // within its own module.
            foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedModule rm in componentTemplate.Metadata.ReflectedModules)
            {
                string _rmname;

                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedFunction rf in rm.ReflectedFunctions)
                {
                    // Method names combine module and function, e.g. module "Orders" with function
                    // "Get" gives "Orders_Get"; the same scheme is used for custom functions
                    // below.
                    _rmname = rm.GeneratorInformation.Name + "_" + rf.FriendlyName;

                    Method method = new Method();
                    method.Name = _rmname;
                    method.MetaData.DisplayName = rf.FriendlyName;
                    method.MetaData.Description = rf.Documentation;

                    // The module name and function name are kept separately as service properties
                    // because the method Name alone joins them with an underscore.
                    method.MetaData.ServiceProperties.Add("servicename", rm.GeneratorInformation.Name);
                    method.MetaData.ServiceProperties.Add("methodname", rf.FriendlyName);

                    // Set once a non-XML table-structure parameter with at least one field is
                    // seen; once true it stays true for the rest of this method's parameters.
                    bool bhasarray = false;

                    // Default type; it becomes Read if any selected parameter is Out or InOut, and
                    // List if bhasarray gets set, with List winning.
                    method.Type = MethodType.Execute;


                    // The ticket parameter is added before any reflected parameter, so it is
                    // always first in the method's parameter list when the flag is on.
                    if (bSAPSSO)
                    {
                        MethodParameter mparam = new MethodParameter();
                        mparam.Name = "SSOLoginTicket";
                        mparam.Type = "System.String";
                        mparam.SoType = SoType.Text;
                        mparam.MetaData.DisplayName = "SSOLoginTicket";
                        mparam.MetaData.Description = "SSO Login Ticket";
                        method.MethodParameters.Add(mparam);
                    }

                    // Unselected parameters are skipped completely: they neither change the method
                    // type nor create parameters or properties.
                    foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedParameter param in rf.Parameters)
                    {
                        if (param.IsSelected)
                        {
                            string parmname = "";
                            string parmdisplayname = "";
                            string parmdesc = "";
                            string parmtype = "";

                            // Any output direction makes the method Read; there is no way back to
                            // Execute for this method once set.
                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.InOut || param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                            {
                                method.Type = MethodType.Read;
                            }

                            // Only Flat, Structure and TableStructure declarers are handled; any
                            // other declarer adds nothing but still reaches the List check after
                            // the switch.
                            switch (param.TypeDeclarer)
                            {
                                case SourceCode.ServiceObjectModel.Core.Metadata.Types.Flat:
                                    {
                                        parmname = param.FriendlyName;
                                        parmdisplayname = param.FriendlyName;
                                        parmdesc = param.Documentation;
                                        // The reflected datatype, length and scale are converted
                                        // to the service-object-model datatype, and its enum name
                                        // becomes the property or parameter type string.
                                        parmtype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(param.Datatype, param.Length, param.NumericScale).Datatype.ToString();
                                        SoType _ptype;
                                        // The type string is lower-cased before lookup, e.g. a
                                        // type named "Decimal" is looked up as "decimal"; if the
                                        // lookup or the cast to SoType throws for any reason, the
                                        // catch falls back to SoType.Unknown instead of failing
                                        // the whole object.
                                        try
                                        {
                                            _ptype = (SoType)TypeMapping[parmtype.ToLower()];
                                        }
                                        catch
                                        {
                                            _ptype = SoType.Unknown;
                                        }
                                        // check the direction
                                        // if either IN/INOUT we need to create as method parameter
                                        // if OUT we create as property directly under the service object
                                        if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.In)
                                        {
                                            // Pure input becomes a method parameter prefixed "p_"
                                            // (e.g. "ID" gives "p_ID"); the prefix keeps it apart
                                            // from a property of the same base name, and a second
                                            // parameter with the same prefixed name is silently
                                            // dropped.
                                            if (!method.MethodParameters.Contains("p_" + parmname))
                                            {
                                                MethodParameter executeparm = new MethodParameter();
                                                executeparm.Name = "p_" + parmname;
                                                executeparm.Type = parmtype;
                                                executeparm.SoType = _ptype;
                                                executeparm.MetaData.DisplayName = "p_" + parmdisplayname;
                                                executeparm.MetaData.Description = parmdesc;
                                                // Required-ness follows the reflected optional flag,
                                                // so a non-optional input must be supplied when the
                                                // method runs.
                                                executeparm.IsRequired = !param.IsOptional;
                                                method.MethodParameters.Add(executeparm);
                                            }

                                        }
                                        else
                                        {
                                            // Out and InOut parameters become properties on the
                                            // service object rather than on the method, so several
                                            // methods can share one property.
                                            Property prop = new Property();
                                            prop.Name = parmname;
                                            prop.Type = parmtype;
                                            prop.SoType = _ptype;
                                            prop.MetaData.DisplayName = parmdisplayname;
                                            prop.MetaData.Description = parmdesc;

                                            // The first method to register a property name owns
                                            // its type and description; later parameters with the
                                            // same name reuse it even if their converted type
                                            // differs.
                                            if (!serviceObject.Properties.Contains(parmname))
                                            {
                                                serviceObject.Properties.Add(prop);
                                            }
                                            else
                                            {
                                                // Takes the name from the property already
                                                // registered, so the method references the existing
                                                // entry rather than the newly built one, which is
                                                // discarded.
                                                parmname = serviceObject.Properties[parmname].Name;
                                            }


                                            // Out properties are only returned; InOut properties
                                            // are listed both as inputs and as returns.
                                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                            {
                                                method.ReturnProperties.Add(parmname);

                                            }
                                            else
                                            {
                                                method.InputProperties.Add(parmname);
                                                method.ReturnProperties.Add(parmname);
                                            }
                                        }
                                    }
                                    break;
                                // Structure parameters are handled in two ways: XML-flagged
                                // structures become a single XML property, and other structures
                                // are flattened into one property per selected field.
                                case SourceCode.ServiceObjectModel.Core.Metadata.Types.Structure:
                                    {
                                        // The structure is resolved through the identifier stored
                                        // on the parameter, within the current module only.
                                        SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure udfp = rm.Structures[param.StructureIdentifier];
                                        if (udfp.IsXML)
                                        {
                                            XMLStructure xmlstruct = new XMLStructure();
                                            // The false argument asks for a single-record schema;
                                            // the table case below passes true for the same
                                            // helper.
                                            xmlstruct = XMLHelper.StructureToSchema(param.FriendlyName, udfp, false);

                                            parmname = param.FriendlyName;
                                            parmdisplayname = param.FriendlyName;
                                            parmdesc = param.Documentation;
                                            // The XML property type string here is spelled
                                            // "System.XML", while the other XML branches use
                                            // "System.Xml"; the SoType is Xml in both.
                                            parmtype = "System.XML";

                                            // Deduplicated by the parameter's friendly name, like
                                            // flat properties; an existing property of that name,
                                            // XML or not, is reused as is.
                                            if (!serviceObject.Properties.Contains(parmname))
                                            {
                                                XmlProperty xmlprop = new XmlProperty();
                                                xmlprop.Name = parmname;
                                                xmlprop.Type = parmtype;
                                                xmlprop.SoType = SoType.Xml;
                                                xmlprop.Schema = xmlstruct.Schema;
                                                xmlprop.XmlDocument = xmlstruct.Document;
                                                xmlprop.MetaData.DisplayName = parmdisplayname;
                                                xmlprop.MetaData.Description = parmdesc;
                                                serviceObject.Properties.Add(xmlprop);
                                            }
                                            else
                                            {
                                                parmname = serviceObject.Properties[parmname].Name;
                                            }

                                            // In this reflected-function branch any direction
                                            // other than Out, including In, is registered as both
                                            // input and return; the structure is never turned into
                                            // a method parameter.
                                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                            {
                                                method.ReturnProperties.Add(parmname);
                                            }
                                            else
                                            {
                                                method.InputProperties.Add(parmname);
                                                method.ReturnProperties.Add(parmname);
                                            }
                                        }
                                        else
                                        {
                                            // A non-XML structure parameter named exactly "RETURN"
                                            // (case-sensitive) contributes no properties here,
                                            // although its direction may already have made the
                                            // method Read.
                                            if (param.Name != "RETURN")
                                            {
                                                // Each selected field becomes its own property;
                                                // unselected fields are skipped.
                                                foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedParameter subparam in udfp.Fields)
                                                {
                                                    if (subparam.IsSelected)
                                                    {
                                                        // Field properties are prefixed with the parent
                                                        // parameter's name, e.g. structure "HEADER" with
                                                        // field "NAME" gives "HEADER_NAME", which keeps
                                                        // fields of different structures apart.
                                                        parmname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                        parmdisplayname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                        parmdesc = subparam.Documentation;
                                                        // The field's own datatype, length and scale drive
                                                        // the type, not the parent structure's.
                                                        parmtype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(subparam.Datatype, subparam.Length, subparam.NumericScale).Datatype.ToString();
                                                        SoType _ptype;
                                                        try
                                                        {
                                                            _ptype = (SoType)TypeMapping[parmtype.ToLower()];
                                                        }
                                                        catch
                                                        {
                                                            _ptype = SoType.Unknown;
                                                        }

                                                        // Unlike the flat case, the Property is only created
                                                        // when the name is new.
                                                        if (!serviceObject.Properties.Contains(parmname))
                                                        {
                                                            Property prop = new Property();
                                                            prop.Name = parmname;
                                                            prop.Type = parmtype;
                                                            prop.SoType = _ptype;
                                                            prop.MetaData.DisplayName = parmdisplayname;
                                                            prop.MetaData.Description = parmdesc;
                                                            serviceObject.Properties.Add(prop);
                                                        }
                                                        else
                                                        {
                                                            parmname = serviceObject.Properties[parmname].Name;
                                                        }
                                                        // All fields inherit the parent parameter's
                                                        // direction; like the XML branch above, In fields
                                                        // here become input-and-return properties, not
                                                        // method parameters.
                                                        if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                                        {
                                                            method.ReturnProperties.Add(parmname);
                                                        }
                                                        else
                                                        {
                                                            method.InputProperties.Add(parmname);
                                                            method.ReturnProperties.Add(parmname);
                                                        }
                                                    }
                                                    if (param.TypeDeclarer == SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure)
                                                    {
                                                        bhasarray = true;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                // Table parameters follow the same split as structures, but a
                                // non-XML table marks the method as List.
                                case SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure:
                                    {
                                        SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure udfp = rm.Structures[param.StructureIdentifier];
                                        if (udfp.IsXML)
                                        {
                                            XMLStructure xmlstruct = new XMLStructure();
                                            // True requests the table form of the schema, as
                                            // opposed to the single-record form used for plain
                                            // structures.
                                            xmlstruct = XMLHelper.StructureToSchema(param.FriendlyName, udfp, true);

                                            parmname = param.FriendlyName;
                                            parmdisplayname = param.FriendlyName;
                                            parmdesc = param.Documentation;
                                            parmtype = "System.Xml";

                                            // The check uses the display name, which at this point
                                            // holds the same value as parmname, so it behaves like
                                            // the other branches.
                                            if (!serviceObject.Properties.Contains(parmdisplayname))
                                            {
                                                XmlProperty xmlprop = new XmlProperty();
                                                xmlprop.Name = parmname;
                                                xmlprop.Type = parmtype;
                                                xmlprop.SoType = SoType.Xml;
                                                xmlprop.Schema = xmlstruct.Schema;
                                                xmlprop.XmlDocument = xmlstruct.Document;
                                                xmlprop.MetaData.DisplayName = parmdisplayname;
                                                xmlprop.MetaData.Description = parmdesc;
                                                serviceObject.Properties.Add(xmlprop);
                                            }
                                            else
                                            {
                                                // Reuses the existing property's name; the schema
                                                // generated above is not applied to it.
                                                parmname = serviceObject.Properties[parmname].Name;
                                            }

                                            // An XML table only sets Read when its direction is
                                            // Out or InOut; it never sets bhasarray, so such a
                                            // method does not become List.
                                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                            {
                                                method.ReturnProperties.Add(parmname);

                                            }
                                            else
                                            {
                                                method.InputProperties.Add(parmname);
                                                method.ReturnProperties.Add(parmname);
                                            }
                                        }
                                        else
                                        {
                                            foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedParameter subparam in udfp.Fields)
                                            {
                                                if (subparam.IsSelected)
                                                {
                                                    parmname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                    parmdisplayname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                    parmdesc = subparam.Documentation;
                                                    parmtype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(subparam.Datatype, subparam.Length, subparam.NumericScale).Datatype.ToString();
                                                    SoType _ptype;
                                                    try
                                                    {
                                                        _ptype = (SoType)TypeMapping[parmtype.ToLower()];
                                                    }
                                                    catch
                                                    {
                                                        _ptype = SoType.Unknown;
                                                    }

                                                    // The Property is built before the duplicate check
                                                    // and is simply discarded when the name already
                                                    // exists.
                                                    Property prop = new Property();
                                                    prop.Name = parmname;
                                                    prop.Type = parmtype;
                                                    prop.SoType = _ptype;
                                                    prop.MetaData.DisplayName = parmdisplayname;
                                                    prop.MetaData.Description = parmdesc;
                                                    if (!serviceObject.Properties.Contains(parmname))
                                                    {
                                                        serviceObject.Properties.Add(prop);
                                                    }
                                                    else
                                                    {
                                                        parmname = serviceObject.Properties[parmname].Name;
                                                    }

                                                    // In this reflected-function branch, In-direction
                                                    // table fields also become input-and-return
                                                    // properties rather than method parameters.
                                                    if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                                    {
                                                        method.ReturnProperties.Add(parmname);
                                                    }
                                                    else
                                                    {
                                                        method.InputProperties.Add(parmname);
                                                        method.ReturnProperties.Add(parmname);
                                                    }

                                                }
                                                // Evaluated for every field of the table, selected
                                                // or not, so a non-XML table with at least one field
                                                // sets the flag even if none of its fields is
                                                // selected; a table with no fields leaves it unset.
                                                if (param.TypeDeclarer == SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure)
                                                {
                                                    bhasarray = true;
                                                }
                                            }
                                        }
                                    }
                                    break;


                            }
                            // Applied after each selected parameter, so once bhasarray is true a
                            // later Out parameter that sets Read is reset to List at the end of
                            // its own iteration. Example: a table parameter then an Out flat
                            // parameter gives List, then Read, then List again.
                            method.Type = bhasarray ? MethodType.List : method.Type;
                        }
                    }
                    // Every reflected function yields a method, even one with no selected
                    // parameters, which then stays Execute.
                    serviceObject.Methods.Add(method);
                }

                // Custom functions are mapped with the same naming and type rules as reflected
                // functions, with two differences in the non-XML structure case noted there.
                foreach (SourceCode.ServiceObjectModel.Core.Metadata.CustomFunction rf in rm.CustomFunctions)
                {
                    _rmname = rm.GeneratorInformation.Name + "_" + rf.FriendlyName;

                    Method method = new Method();
                    method.Name = _rmname;
                    method.MetaData.DisplayName = rf.FriendlyName;
                    method.MetaData.Description = rf.Documentation;

                    method.MetaData.ServiceProperties.Add("servicename", rm.GeneratorInformation.Name);
                    method.MetaData.ServiceProperties.Add("methodname", rf.FriendlyName);

                    // Declared once per custom function and reassigned in each branch that builds
                    // a plain property.
                    bool bhasarray = false;
                    Property prop;

                    // Starts as Execute and follows the same Read and List promotions as for
                    // reflected functions.
                    method.Type = MethodType.Execute;

                    // The SSO ticket parameter is added first here too, driven by the same static
                    // flag.
                    if (bSAPSSO)
                    {
                        MethodParameter mparam = new MethodParameter();
                        mparam.Name = "SSOLoginTicket";
                        mparam.Type = "System.String";
                        mparam.SoType = SoType.Text;
                        mparam.MetaData.DisplayName = "SSOLoginTicket";
                        mparam.MetaData.Description = "SSO Login Ticket";
                        method.MethodParameters.Add(mparam);
                    }

                    // Only selected parameters are mapped; others leave the method unchanged.
                    foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedParameter param in rf.Parameters)
                    {
                        if (param.IsSelected)
                        {
                            string parmname = "";
                            string parmdisplayname = "";
                            string parmdesc = "";
                            string parmtype = "";

                            // Out or InOut on any selected parameter makes this custom method
                            // Read.
                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.InOut || param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                            {
                                method.Type = MethodType.Read;
                            }

                            // As above, declarers other than Flat, Structure and TableStructure
                            // produce nothing.
                            switch (param.TypeDeclarer)
                            {
                                case SourceCode.ServiceObjectModel.Core.Metadata.Types.Flat:
                                    {
                                        parmname = param.FriendlyName;
                                        parmdisplayname = param.FriendlyName;
                                        parmdesc = param.Documentation;
                                        // Converted the same way as for reflected functions; the
                                        // type string later feeds the lower-cased TypeMapping
                                        // lookup.
                                        parmtype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(param.Datatype, param.Length, param.NumericScale).Datatype.ToString();
                                        SoType _ptype;
                                        try
                                        {
                                            // Any exception from the lookup or cast falls back to
                                            // SoType.Unknown.
                                            _ptype = (SoType)TypeMapping[parmtype.ToLower()];
                                        }
                                        catch
                                        {
                                            _ptype = SoType.Unknown;
                                        }
                                        // check the direction
                                        // if either IN/INOUT we need to create as method parameter
                                        // if OUT we create as property directly under the service object
                                        if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.In)
                                        {
                                            // Pure inputs become "p_"-prefixed method parameters,
                                            // and duplicates by prefixed name are skipped.
                                            if (!method.MethodParameters.Contains("p_" + parmname))
                                            {
                                                MethodParameter executeparm = new MethodParameter();
                                                executeparm.Name = "p_" + parmname;
                                                executeparm.Type = parmtype;
                                                executeparm.SoType = _ptype;
                                                executeparm.MetaData.DisplayName = "p_" + parmdisplayname;
                                                executeparm.MetaData.Description = parmdesc;
                                                // Required when the reflected parameter is not
                                                // optional, as for reflected functions.
                                                executeparm.IsRequired = !param.IsOptional;
                                                method.MethodParameters.Add(executeparm);
                                            }

                                        }
                                        else
                                        {
                                            // Out and InOut flat parameters become shared
                                            // service-object properties.
                                            prop = new Property();
                                            prop.Name = parmname;
                                            prop.Type = parmtype;
                                            prop.SoType = _ptype;
                                            prop.MetaData.DisplayName = parmdisplayname;
                                            prop.MetaData.Description = parmdesc;
                                            // First registration wins; a later parameter with the
                                            // same name keeps the earlier type.
                                            if (!serviceObject.Properties.Contains(parmname))
                                            {
                                                serviceObject.Properties.Add(prop);
                                            }
                                            else
                                            {
                                                // The method then refers to the already-registered
                                                // property by its stored name.
                                                parmname = serviceObject.Properties[parmname].Name;
                                            }

                                            // Out adds a return property only; InOut adds the name
                                            // as both input and return.
                                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                            {
                                                method.ReturnProperties.Add(parmname);

                                            }
                                            else
                                            {
                                                method.InputProperties.Add(parmname);
                                                method.ReturnProperties.Add(parmname);
                                            }
                                        }
                                    }
                                    break;
                                // Structure parameters of custom functions, unlike those of
                                // reflected functions, have no "RETURN" exclusion and turn In
                                // fields into method parameters.
                                case SourceCode.ServiceObjectModel.Core.Metadata.Types.Structure:
                                    {
                                        // Resolved within the current module's structures by the
                                        // parameter's identifier.
                                        SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure udfp = rm.Structures[param.StructureIdentifier];
                                        if (udfp.IsXML)
                                        {
                                            XMLStructure xmlstruct = new XMLStructure();
                                            // Single-record schema, as for reflected-function
                                            // structures.
                                            xmlstruct = XMLHelper.StructureToSchema(param.FriendlyName, udfp, false);

                                            parmname = param.FriendlyName;
                                            parmdisplayname = param.FriendlyName;
                                            parmdesc = param.Documentation;
                                            // XML properties in this branch are typed "System.Xml"
                                            // with SoType Xml.
                                            parmtype = "System.Xml";

                                            // The XML property is added only if no property of
                                            // that name exists; otherwise the existing one is
                                            // referenced.
                                            if (!serviceObject.Properties.Contains(parmname))
                                            {
                                                XmlProperty xmlprop = new XmlProperty();
                                                xmlprop.Name = parmname;
                                                xmlprop.Type = parmtype;
                                                xmlprop.SoType = SoType.Xml;
                                                xmlprop.Schema = xmlstruct.Schema;
                                                xmlprop.XmlDocument = xmlstruct.Document;
                                                xmlprop.MetaData.DisplayName = parmdisplayname;
                                                xmlprop.MetaData.Description = parmdesc;
                                                serviceObject.Properties.Add(xmlprop);
                                            }
                                            else
                                            {
                                                parmname = serviceObject.Properties[parmname].Name;
                                            }

                                            // Non-Out directions, In included, register the XML
                                            // property as both input and return.
                                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                            {
                                                method.ReturnProperties.Add(parmname);
                                            }
                                            else
                                            {
                                                method.InputProperties.Add(parmname);
                                                method.ReturnProperties.Add(parmname);
                                            }
                                        }
                                        else
                                        {
                                            // Every non-XML structure is flattened here, including
                                            // one named "RETURN".
                                            foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedParameter subparam in udfp.Fields)
                                            {
                                                if (subparam.IsSelected)
                                                {
                                                    parmname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                    parmdisplayname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                    parmdesc = subparam.Documentation;
                                                    // Each field's own datatype, length and scale decide
                                                    // its type string.
                                                    parmtype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(subparam.Datatype, subparam.Length, subparam.NumericScale).Datatype.ToString();
                                                    SoType _ptype;
                                                    try
                                                    {
                                                        // Lookup by the lower-cased type name; any failure
                                                        // yields SoType.Unknown.
                                                        _ptype = (SoType)TypeMapping[parmtype.ToLower()];
                                                    }
                                                    catch
                                                    {
                                                        _ptype = SoType.Unknown;
                                                    }

                                                    // check the direction
                                                    // if either IN/INOUT we need to create as method parameter
                                                    // if OUT we create as property directly under the service object
                                                    if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.In)
                                                    {
                                                        // pure atomic, will get treated as parameter
                                                        if (!method.MethodParameters.Contains("p_" + parmname))
                                                        {
                                                            MethodParameter executeparm = new MethodParameter();
                                                            executeparm.Name = "p_" + parmname;
                                                            executeparm.Type = parmtype;
                                                            executeparm.SoType = _ptype;
                                                            executeparm.MetaData.DisplayName = "p_" + parmdisplayname;
                                                            executeparm.MetaData.Description = parmdesc;
                                                            method.MethodParameters.Add(executeparm);
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // Out and InOut fields become shared properties on
                                                        // the service object.
                                                        prop = new Property();
                                                        prop.Name = parmname;
                                                        prop.Type = parmtype;
                                                        prop.SoType = _ptype;
                                                        prop.MetaData.DisplayName = parmdisplayname;
                                                        prop.MetaData.Description = parmdesc;
                                                        // Deduplicated by the composed name; the first
                                                        // method to register it fixes its type.
                                                        if (!serviceObject.Properties.Contains(parmname))
                                                        {
                                                            serviceObject.Properties.Add(prop);
                                                        }
                                                        else
                                                        {
                                                            parmname = serviceObject.Properties[parmname].Name;
                                                        }

                                                        // Out fields are returned only; InOut fields are
                                                        // both input and return.
                                                        if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                                        {
                                                            method.ReturnProperties.Add(parmname);
                                                        }
                                                        else
                                                        {
                                                            method.InputProperties.Add(parmname);
                                                            method.ReturnProperties.Add(parmname);
                                                        }
                                                    }
                                                }
                                                if (param.TypeDeclarer == SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure)
                                                {
                                                    bhasarray = true;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                // Table parameters of custom functions are handled as for
                                // reflected functions: an XML table becomes one XML property, and
                                // a non-XML table is flattened and marks the method List.
                                case SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure:
                                    {

                                        // Looked up in the current module's structures by the
                                        // stored identifier.
                                        SourceCode.ServiceObjectModel.Core.Metadata.ReflectedStructure udfp = rm.Structures[param.StructureIdentifier];
                                        if (udfp.IsXML)
                                        {
                                            XMLStructure xmlstruct = new XMLStructure();
                                            // True requests the table form of the schema.
                                            xmlstruct = XMLHelper.StructureToSchema(param.FriendlyName, udfp, true);

                                            parmname = param.FriendlyName;
                                            parmdisplayname = param.FriendlyName;
                                            parmdesc = param.Documentation;
                                            parmtype = "System.Xml";

                                            // Added only when the name is new; an existing
                                            // property is reused with its own schema.
                                            if (!serviceObject.Properties.Contains(parmname))
                                            {
                                                XmlProperty xmlprop = new XmlProperty();
                                                xmlprop.Name = parmname;
                                                xmlprop.Type = parmtype;
                                                xmlprop.SoType = SoType.Xml;
                                                xmlprop.Schema = xmlstruct.Schema;
                                                xmlprop.XmlDocument = xmlstruct.Document;
                                                xmlprop.MetaData.DisplayName = parmdisplayname;
                                                xmlprop.MetaData.Description = parmdesc;
                                                serviceObject.Properties.Add(xmlprop);
                                            }
                                            else
                                            {
                                                parmname = serviceObject.Properties[parmname].Name;
                                            }

                                            // XML tables set only Read or stay Execute; they never
                                            // make the method List.
                                            if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                            {
                                                method.ReturnProperties.Add(parmname);

                                            }
                                            else
                                            {
                                                method.InputProperties.Add(parmname);
                                                method.ReturnProperties.Add(parmname);
                                            }
                                        }
                                        else
                                        {
                                            // One property per selected field; In-direction table
                                            // fields become input-and-return properties, not
                                            // method parameters, even here.
                                            foreach (SourceCode.ServiceObjectModel.Core.Metadata.ReflectedParameter subparam in udfp.Fields)
                                            {
                                                if (subparam.IsSelected)
                                                {
                                                    parmname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                    parmdisplayname = param.FriendlyName + "_" + subparam.FriendlyName;
                                                    parmdesc = subparam.Documentation;
                                                    parmtype = SourceCode.ServiceObjectModel.Core.Runtime.Converter.ToServiceObjectModelType(subparam.Datatype, subparam.Length, subparam.NumericScale).Datatype.ToString();
                                                    SoType _ptype;
                                                    try
                                                    {
                                                        _ptype = (SoType)TypeMapping[parmtype.ToLower()];
                                                    }
                                                    catch
                                                    {
                                                        _ptype = SoType.Unknown;
                                                    }

                                                    // Built before the duplicate check and dropped if
                                                    // the name is already registered.
                                                    prop = new Property();
                                                    prop.Name = parmname;
                                                    prop.Type = parmtype;
                                                    prop.SoType = _ptype;
                                                    prop.MetaData.DisplayName = parmdisplayname;
                                                    prop.MetaData.Description = parmdesc;
                                                    if (!serviceObject.Properties.Contains(parmname))
                                                    {
                                                        serviceObject.Properties.Add(prop);
                                                    }
                                                    else
                                                    {
                                                        parmname = serviceObject.Properties[parmname].Name;
                                                    }


                                                    // Out fields return only; any other direction is
                                                    // both input and return.
                                                    if (param.Direction == SourceCode.ServiceObjectModel.Core.Metadata.Direction.Out)
                                                    {
                                                        method.ReturnProperties.Add(parmname);
                                                    }
                                                    else
                                                    {
                                                        method.InputProperties.Add(parmname);
                                                        method.ReturnProperties.Add(parmname);
                                                    }
                                                }
                                                // Set for every field iteration, selected or not, so
                                                // any non-XML table with fields makes the method
                                                // List.
                                                if (param.TypeDeclarer == SourceCode.ServiceObjectModel.Core.Metadata.Types.TableStructure)
                                                {
                                                    bhasarray = true;
                                                }
                                            }
                                        }
                                    }
                                    break;


                            }
                            // As for reflected functions, List overrides Read at the end of each
                            // selected parameter once the flag is set.
                            method.Type = bhasarray ? MethodType.List : method.Type;
                        }
                    }
                    // Added even when no parameters were selected.
                    serviceObject.Methods.Add(method);
                }
            }

            // The object is returned to the caller, which either adds it to the instance or
            // replaces the entry with the same GUID name.
            return serviceObject;
        }
    }
}
