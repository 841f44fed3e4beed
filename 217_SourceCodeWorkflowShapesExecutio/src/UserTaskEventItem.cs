#region Using Directives

using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;
using SourceCode.KO;
using SourceCode.Workflow.Runtime.Extenders;

#endregion

namespace SourceCode.Workflow.Shapes.Execution.Core
{
	/// <summary>
	/// Client event extender which enables worklist items (User Task) to be added when the client event takes place
	/// </summary>
	public class UserTaskEventItem : IExtenderExecution<ClientEventContext>
	{
		#region IExtender Members

		/// <summary>
		/// Executes the code. This is run when the extender is envoked
		/// </summary>
		/// <param name="context">The context in which to execute the code. This represents the current activity instance</param>
		/// <param name="resolver">The resolver context. Used to get the value of global variables to fill in within this code</param>
		public void Run(ClientEventContext context, IResolverContext resolver)
		{
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            // Figure out What To push to the client
			string instructionField = resolver.ResolveValue<string>("InstructionField");
			string taskUrlBase = resolver.ResolveValue<string>("TaskUrlBase"); ;
			string[][] parameters = resolver.ResolveValue<string[][]>("Parameters");
			DateTime? dueDate = GetDueDate(resolver);

			// With no base URL the link is an empty string, and the worklist item is still added.
			string taskUrl = BuildUrl(taskUrlBase, parameters, context.SerialNumber);

			context.AddWorklist("ASP", taskUrl, instructionField, dueDate);
		}

		#endregion

		internal string BuildUrl(string taskUrlBase, string[][] parameters, string serialNumber)
		{
			if (String.IsNullOrEmpty(taskUrlBase)) { return String.Empty; }
			// The serial number is checked only when a base URL exists, because the early return
			// above skips it.
			if (parameters == null) { throw new ArgumentNullException("parameters"); }
			if (String.IsNullOrEmpty(serialNumber)) { throw new ArgumentNullException("serialNumber"); }

			UriBuilder builder = new UriBuilder(taskUrlBase);
			// ParseQueryString on an empty string gives a collection whose ToString URL-encodes
			// the names and values.
			NameValueCollection query = HttpUtility.ParseQueryString(String.Empty);
			foreach (string[] parameter in parameters)
			{
				// Duplicate parameter names keep the last value. Each row needs at least two
				// elements.
				query[parameter[0]] = parameter[1];
			}
			builder.Query = query.ToString();

			// The string {SERIALNO} will be replaced by the serial number of the worklist item
			return builder.Uri.OriginalString.Replace("%7bSERIALNO%7d", serialNumber).Replace("%7BSERIALNO%7D", serialNumber);
		}

		internal bool HasDueDate(IResolverContext resolver)
		{
			// Older definitions without this key are treated as having no due date instead of
			// failing to resolve.
			if (!resolver.Keys.Contains("DueDateSpecified"))
			{
				return false;
			}
			return resolver.ResolveValue<bool>("DueDateSpecified");
		}

		internal DateTime? GetDueDate(IResolverContext resolver)
		{
			if (!HasDueDate(resolver)) { return null; }

            if (resolver.ResolveValue<bool>("DueDateDateSpecified"))
            {
                return resolver.ResolveValue<DateTime>("DueDate");
            }

            int dueDays = resolver.ResolveValue<int>("DueDateDays");
            int dueHours = resolver.ResolveValue<int>("DueDateHours");
            int dueMinutes = resolver.ResolveValue<int>("DueDateMinutes");
            int dueSeconds = resolver.ResolveValue<int>("DueDateSeconds");

            // A relative due date is local time from now. For example, 1 day and 2 hours at 10:00
            // Monday gives 12:00 Tuesday.
            return DateTime.Now.Add(new TimeSpan(dueDays, dueHours, dueMinutes, dueSeconds));
		}
	}
}
