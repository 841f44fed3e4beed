/*
 * Turns each entry of a string dictionary into a RegisterableService, one per entry, produced
 * lazily while the sequence is enumerated. Convert fills Class from the entry's key and reads
 * nothing else, so Path stays unset.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.K2Management.SmartObjects.Services.Management
{
	public class RegisterableService
	{
		public string Class { get; set; }
		public string Path { get; set; }

		public static RegisterableService Convert(KeyValuePair<string, string> value)
		{
			var registerableService = new RegisterableService()
			{
				Class = value.Key
			};

			return registerableService;
		}

		public static IEnumerable<RegisterableService> GetEnumerable(Dictionary<string, string> values)
		{
			foreach (var item in values.EmptyIfNull())
				yield return Convert(item);
		}
	}
}
