/*
 * Subclasses the deployment results collection for a session, letting that session edit it
 * directly; the private constructor rebuilds an instance from serialized data, and each Direct
 * method forwards to the base collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SourceCode.ComponentModel;

namespace SourceCode.Deployment.Management
{
    /// <summary>
    /// The deployment results a session keeps; the session changes them through the Direct methods.
    /// </summary>
    [Serializable]
    internal class APIDeploymentResults : DeploymentResults
    {
        private APIDeploymentResults(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        internal APIDeploymentResults(Session session) : base((IModelContainer)session)
        {
        }

        /// <summary>
        /// The cast binds each Direct call to the members of Collection&lt;DeploymentResult&gt;,
        /// whatever members of the same name a class between them declares.
        /// </summary>
        internal void ClearItemsDirect()
        {
            ((Collection<DeploymentResult>)this).Clear();
        }

        internal void AddDirect(DeploymentResult item)
        {
            ((Collection<DeploymentResult>)this).Add(item);
        }

        internal void RemoveDirect(DeploymentResult item)
        {
            ((Collection<DeploymentResult>)this).Remove(item);
        }
    }
}
