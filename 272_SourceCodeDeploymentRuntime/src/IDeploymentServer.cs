/*
 * Declares the deployment server's operations, each addressed by session name. They create normal
 * or edit sessions, open and close them, exchange session state as byte arrays, read progress and
 * results, and cancel comparison, validation, deployment or packaging. They also edit model
 * properties and session options, look up items, base types, definitions, versions and reference
 * information, manage the item cache, and produce a deployment plan as bytes.
 */
using System;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using System.IO;
using System.Collections.Generic;

namespace SourceCode.Deployment.Runtime
{
    public interface IDeploymentServer
    {
        SessionData CreateSession(String sessionName);

        SessionData CreateEditSession(String sessionName);

        byte[] OpenSession(String sessionName, OpenSessionOptions options);

        object[] GetDeploymentResults(string sessionName);

        ProgressResult GetProgress(String sessionName, SessionMode mode);   

        void CancelComparisonForSession(String sessionName);

        void CancelValidationForSession(String sessionName);

        void CancelDeploymentForSession(String sessionName);

        void CancelPackageForSession(String sessionName);

        void CloseSession(String sessionName);

        byte[] Send(String sessionName, byte[] stateBytes);

        void AddModelProperty(string key, string value, string sessionName);

        void RemoveModelProperty(string key, string sessionName);

        void SetModelProperty(string key, string value, string sessionName);

        void SetSessionOption(string sessionName, string setting, object value);

        /// <summary>
        /// Item queries take an options object plus the session name and return typed results
        /// rather than raw bytes.
        /// </summary>
        GetItemResult GetItem(GetItemOptions options, string sessionName);  

        void ExpireItemCache(TypedItemRefBase item, string sessionName);

        void ClearCache(string sessionName);

        FindItemsResult FindItems(QueryItemOptions options, string sessionName);
        
        IEnumerable<ComplexType> GetBaseTypes(string sessionName);
        
        Stream GetItemDefinition(MemberRefBase memberRef, string sessionName);  
        
        ItemVersions GetItemVersions(MemberRefBase memberRef, string sessionName);  
        
        IValidationResults GetReferenceInfo(QueryValidationOptions options, string sessionName);  

        byte[] CreateDeploymentPlan(String sessionName);
    }
}
