/*
 * Looks up one field of the current message by name. The name string is parsed into a context enum
 * member, and the resolver manager's context is read as an IMessageContext. The matching property,
 * which is the subject, body, sender or recipient, is then returned. A null result is reported as
 * an exception rather than returned.
 */
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.EventBus.Mapping;

namespace SourceCode.Workflow.Data.Resolvers
{
	using System;

	public sealed class SecurityManagementDataResolver : SourceCode.Framework.Data.RuntimeDataResolverBase
	{
		public override string Id
		{
			get { return ResolverConstants.SecurityManagementDataResolverGUID; }
		}

		public override object OnGetValue(string data)
		{
			object returnValue;

			// Enum.Parse is case-sensitive here and throws for a name that is not a member.
			SecurityManagementDataProvider.SecurityManagementContexts mapItem = (SecurityManagementDataProvider.SecurityManagementContexts)Enum.Parse(typeof(SecurityManagementDataProvider.SecurityManagementContexts), data);

			returnValue = OnGetValueInternal(mapItem);

			if (returnValue != null)
				return returnValue;
			else
				throw new Exception(string.Format(Properties.Resources.Error_PropertyNullValue, data));
		}

		private object OnGetValueInternal(SecurityManagementDataProvider.SecurityManagementContexts prop)
		{
			// A context of any other type, or none, yields null and raises ArgumentException.
			IMessageContext msgContext = this.ResolverManager.Context as IMessageContext;
			
			if (msgContext == null)
				throw new ArgumentException(string.Format(Properties.Resources.Error_EmptyValue, "Context"));
			
			switch (prop)
			{
				case SecurityManagementDataProvider.SecurityManagementContexts.Subject:
					return msgContext.Subject;
				case SecurityManagementDataProvider.SecurityManagementContexts.Body:
					return msgContext.Body;
				case SecurityManagementDataProvider.SecurityManagementContexts.From:
					return msgContext.From;
				case SecurityManagementDataProvider.SecurityManagementContexts.To:
					return msgContext.To;
				// OnGetValue turns this null into an exception.
				default:
					return null;
			}
		}
		
	}
}
