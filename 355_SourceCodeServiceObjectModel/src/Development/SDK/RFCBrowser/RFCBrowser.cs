/*
 * Wraps three server calls behind one RFC-mode service item and returns their replies as typed
 * collections. The constructor stores the login ticket and remoting connection, so it has to run
 * before any method reaches the server. Each public method packs its inputs, in declared order,
 * into an object array and sends it through ServiceObjectModelInvoke along with its own method
 * name. It then casts the positions of the returned array into its out parameters.
 * getFunctionInterface also passes its reply through mergeParameter, which collapses entries that
 * share a parameter name.
 */
using System;
using SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser.Types;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using SourceCode.ServiceObjectModel.Server.Runtime.Classes;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Server.Repository.Information;

namespace SourceCode.ServiceObjectModel.Development.SDK.RFCBrowser
{
    [ServiceObjectModelCommunicationMode("RFC")]
    public class RFCBrowser : ServiceItem
    {

        #region Constructor
        public RFCBrowser(string _loginticket, RemotingConnection rc)
        {
            // Registers the connection and ticket that GetCommunicationInterface and
            // GetCommunicationInformation use in every method below.
            SetClientRemotingConnection(rc, _loginticket);
        }
         #endregion
        #region methods

        [ServiceObjectModelMethod("RFC_FUNCTION_SEARCH")]
        public void getRFCFunctions(
        [ServiceObjectModelMethodParameter("FUNCNAME", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string name,
        [ServiceObjectModelMethodParameter("GROUPNAME", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string functionGroup,
         [ServiceObjectModelMethodParameter("LANGUAGE", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string language,
        [ServiceObjectModelMethodParameter("FUNCTIONS", ServiceObjectModelTypes.TableStructure, InterfaceDirection.Out)] out collectionFunc functions)
        {

            Object[] param = null;
            // Placeholder value that the reply overwrites.
            functions = new collectionFunc();

            // The inputs go in the order name, group, language, and the reply carries the function
            // list at index 0.
            param = GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(this, "getRFCFunctions", GetCommunicationInformation(), new object[] { name, functionGroup, language });

            // The cast throws InvalidCastException if the server places anything other than a
            // collectionFunc at index 0.
            functions = (collectionFunc)param[0];
        }

        [ServiceObjectModelMethod("RFC_GET_FUNCTION_INTERFACE")]
        public void getFunctionInterface(
        [ServiceObjectModelMethodParameter("FUNCNAME", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string name,
         [ServiceObjectModelMethodParameter("LANGUAGE", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string language,
         [ServiceObjectModelMethodParameter("NONE_UNICODE_LENGTH", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string nonunicode,
        [ServiceObjectModelMethodParameter("PARAMS", ServiceObjectModelTypes.TableStructure, InterfaceDirection.Out)] out collectionParameter parameter)
        {

            Object[] param = null;
            parameter = new collectionParameter();

            // The reply carries the raw parameter list at index 0.
            param = GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(this, "getFunctionInterface", GetCommunicationInformation(), new object[] { name, language, nonunicode });

            parameter = (collectionParameter)param[0];

            //merge two parameter-lists
            parameter = mergeParameter(parameter);
        }

        /// <summary>
        /// Keeps the first Parameter for each name and drops later ones, setting the kept entry's
        /// parameterType to "C". Example: [A(I), B(E), A(E)] becomes [A(C), B(E)]. An empty input
        /// gives an empty result, and the order of first appearance is preserved.
        /// </summary>
        private collectionParameter mergeParameter(collectionParameter parameters)
        {
            collectionParameter ret = new collectionParameter();
            foreach (Parameter param in parameters)
            {
                bool isAlreadyIn = false;
                //search Parameter
                foreach (Parameter retParam in ret)
                {
                    // Compares with string ==, which is ordinal and case-sensitive, so "a" and "A"
                    // stay separate and two null names count as equal. Since ret never holds two
                    // equal names, at most one entry matches even though the loop does not break.
                    if (retParam.name == param.name)
                    {
                        // Changes the kept entry in place, which is the same object as the one in
                        // the input list.
                        retParam.parameterType = "C";
                        isAlreadyIn = true;
                    }
                }

                if (!isAlreadyIn)
                {
                    ret.Add(param);
                }
            }

            //return value
            return ret;
        }

        [ServiceObjectModelMethod("RFC_GET_STRUCTURE_DEFINITION")]
        public void getStructureDefinition(
        [ServiceObjectModelMethodParameter("TABNAME", ServiceObjectModelTypes.Flat, InterfaceDirection.In)] string tableName,
        [ServiceObjectModelMethodParameter("TABLENGTH", ServiceObjectModelTypes.Flat, InterfaceDirection.Out)]out int tableLength,
        [ServiceObjectModelMethodParameter("FIELDS", ServiceObjectModelTypes.TableStructure, InterfaceDirection.Out)]out collectionFields fields)
        {

            Object[] param = null;
            fields = new collectionFields();
            // Defaults that the reply replaces.
            tableLength = 0;

            param = GetCommunicationInterface().GetServiceObjectModelServerInstance().ServiceObjectModelInvoke(this, "getStructureDefinition", GetCommunicationInformation(), new object[] { tableName });

            // The reply holds the length at index 0 and the fields at index 1. Convert.ToInt32
            // accepts a boxed number or numeric string and returns 0 for null.
            tableLength = Convert.ToInt32(param[0]);
            fields = (collectionFields)param[1];
        }
        #endregion
    }

    internal class NamespaceDoc
    {
        public NamespaceDoc() { }
    }
}
