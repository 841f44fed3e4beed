/*
 * Configures where a workflow activity is sent, using values from the resolver. Run checks its
 * arguments and then hands the whole job to SimpleDestinationRule2 when a DestinationSets key is
 * present. Otherwise it either sets the slot count and data for slot instances, or sets the queue
 * flags and parses typed destination strings into the context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SourceCode.Workflow.Runtime.Extenders;
using SourceCode.KO;

namespace SourceCode.Workflow.Shapes.Execution.Core
{
	/// <summary>
	/// Controls the destination rule a user or queue to which a activity is sent
	/// </summary>
    [Obsolete("This class is deprecated, please make use of the SimpleDestinationRule2", false)]
	public class SimpleDestinationRule : IExtenderExecution<DestinationRuleContext>
	{
		public void Run(DestinationRuleContext context, IResolverContext resolver)
		{
			if (context == null) 
			{
				throw new ArgumentNullException("context");
			}
			if (resolver == null) 
			{
				throw new ArgumentNullException("resolver");
			}

			this._resolver = resolver;
			this._context = context;

			if (_resolver.Keys.Contains("DestinationSets")) 
			{
				// This is a new or updated version of this shape.
				SimpleDestinationRule2 rule2 = new SimpleDestinationRule2();
				rule2.Run(context, resolver);
				return;
			}
			
			//Set the slot data if required
			if (context.ActivityInstance.SlotInstance)
			{
				// Slot instances only get slot data, so the queue flags and destinations are
				// skipped for them.
				SetSlotData(
					_resolver.ResolveValue<bool>("DynamicSlots"),
					_resolver.ResolveValue<string[]>("SlotInstanceData"),
					_resolver.ResolveValue<int>("Slots")
				);
				return;
			}
			
			_context.DynamicQueues = _resolver.ResolveValue<bool>("DynamicQueues");
			_context.ResolveQueuesToUsers = _resolver.ResolveValue<bool>("ResolveQueuesToUsers");
			AddDestinations(_resolver.ResolveValue<string[]>("Destinations"));
		}

		private IResolverContext _resolver;
		private DestinationRuleContext _context;

		private void SetSlotData(bool dynamicSlots, string[] slotInstanceData, int slots) 
		{
			_context.SlotInstanceData = slotInstanceData;
			// With dynamic slots the count follows the data, so three entries give three slots;
			// otherwise the configured count is used.
			if (dynamicSlots) 
			{
				_context.Slots = slotInstanceData.Length;
			} 
			else 
			{
				_context.Slots = slots;
			}
		}

		private void AddDestinations(string[] destinations) 
		{
			foreach (string destination in destinations) 
			{
				// Each entry has the form "Type;value". For example, "User;a;b" gives the type
				// "User" and the value "a;b", because only the first separator is removed.
				string[] values = destination.Split(';');
				
				string resolverType = values[0];
				string actualValue = destination.Substring(resolverType.Length+1);

				DestinationType newResolverType = DestinationType.Queue;
				Enum.TryParse(resolverType, out newResolverType);

				_context.Destinations.Add(newResolverType, actualValue);
			}
		}
	}
}
