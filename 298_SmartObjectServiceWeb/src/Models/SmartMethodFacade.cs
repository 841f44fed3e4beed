/*
 * Describes the method a SmartObject is set to run, by its name and the names of its return
 * properties. Create finds that method by matching MethodToExecute against AllMethods with a
 * case-sensitive, current-culture comparison. A null SmartObject yields an empty name and list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SourceCode.SmartObjects.Client;
namespace SmartObjectService.Web.Models
{
	[DebuggerDisplay("{Name}")]
	public class SmartMethodFacade
	{
		public String Name { get; set; }
		public IEnumerable<String> ReturnProperties { get; set; }

		public SmartMethodFacade()
		{
			Name = String.Empty;
			ReturnProperties = new List<String>();
		}

		public static SmartMethodFacade Create(SmartObject smartObject)
		{
			if (smartObject == null)
			{
				return new SmartMethodFacade();
			}
			SmartMethodFacade result = new SmartMethodFacade
			{
				Name = smartObject.MethodToExecute
			};
			SmartMethodBase method = smartObject.AllMethods.FirstOrDefault(
				m => m.Name.Equals(smartObject.MethodToExecute, StringComparison.CurrentCulture)
				);
			if (method == null)
			{
				// With no matching method, Name keeps MethodToExecute and ReturnProperties stays
				// empty.
				return result;
			}
			try
			{
				// A null ReturnProperties collection falls back to an empty list.
				result.ReturnProperties = method.ReturnProperties
					?.Cast<SmartProperty>()
					.Select(p => p.Name)
					?? new List<String>();
			}
			catch (InvalidCastException)
			{
				result.ReturnProperties = new List<String>();
			}
			return result;
		}
	}
}
