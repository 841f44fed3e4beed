using System;
using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.KO;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
	/// <summary>
	/// Rule used to control the timing of activities. The activity has a start
	/// date and time and its execution will only be allowed after this date and time is reached
	/// </summary>
	public class SimpleActivityStartRule : IExtenderExecution<StartRuleContext>
	{
		/// <summary>
		/// Exactly one of the four assignments matches any pair of flags, so the last matching line
		/// decides. None is only the starting value and is never returned for real input.
		/// </summary>
		internal StartCondition GetStartCondition(bool useDate, bool useTime)
		{
			StartCondition result = StartCondition.None;

			result = (useDate && !useTime) ? StartCondition.StartWithDate : result;
			result = (!useDate && useTime) ? StartCondition.StartWithTime : result;
			result = (useDate && useTime) ? StartCondition.StartWithDateTime : result;
			result = (!useDate && !useTime) ? StartCondition.StartNow : result;

			return result;
		}

		#region IExtender Members
		/// <summary>
		/// Executes the code. This is run when the extender is envoked
		/// </summary>
		/// <param name="context">The context in which to execute the code. This represents the current activity instance</param>
		/// <param name="resolver">The resolver context. Used to get the value of global variables to fill in within this code</param>
		public void Run(StartRuleContext context, IResolverContext resolver)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			if (resolver == null)
			{
				throw new ArgumentNullException("resolver");
			}

			// All values are resolved before the switch, even ones the chosen branch ignores, so
			// every key must be resolvable whatever the flags are.
			bool useDate = resolver.ResolveValue<bool>("UseDate");
			bool useTime = resolver.ResolveValue<bool>("UseTime");
			bool useDefaultZone = resolver.ResolveValue<bool>("UseDefaultZone");
			string startZone = resolver.ResolveValue<string>("Zone");
			DateTime startDate = resolver.ResolveValue<DateTime>("StartDate");
			int startDays = resolver.ResolveValue<int>("StartDays");
			int startHours = resolver.ResolveValue<int>("StartHours");
			int startMinutes = resolver.ResolveValue<int>("StartMinutes");
			int startSeconds = resolver.ResolveValue<int>("StartSeconds");

			// With neither flag set the result is StartNow, which sets no rule, so the activity
			// may start at once.
			switch (GetStartCondition(useDate,useTime))
			{
				case StartCondition.None:
					return;
				case StartCondition.StartWithDate:
					context.SetStartRule(startDate);
					break;
				case StartCondition.StartWithTime:
					// The zone string is only passed when the default zone is not used. Otherwise
					// the Zone value is ignored.
					if (useDefaultZone)
					{
						context.SetStartRule(startDays, startHours, startMinutes, startSeconds);
					}
					else
					{ 
						context.SetStartRule(startDays, startHours, startMinutes, startSeconds, startZone);
					}
					break;
				// Date plus time passes the start date together with the day, hour, minute and
				// second counts, presumably as an offset from that date.
				case StartCondition.StartWithDateTime:
					if (useDefaultZone)
					{
						context.SetStartRule(startDate, startDays, startHours, startMinutes, startSeconds);
					}
					else
					{
						context.SetStartRule(startDate, startDays, startHours, startMinutes, startSeconds, startZone);
					}
					break;
				case StartCondition.StartNow:
					//do nothing
					break;
				default:
					break;
			}

			return;

		}
		#endregion
	}
}
