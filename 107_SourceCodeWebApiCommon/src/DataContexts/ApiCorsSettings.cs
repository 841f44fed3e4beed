/*
 * Holds the origins allowed for CORS and an optional checksum. ToString lists the origins
 * separated by commas and treats a null list as empty.
 */
using System.Collections.Generic;

namespace SourceCode.Web.Api.Common.DataContexts
{
	/// <summary/>
	public class ApiCorsSettings
	{
		/// <summary />
		public override string ToString()
		{
			return $"{nameof(AllowedOrigins)}: {string.Join(",", AllowedOrigins ?? new List<string>())}";
		}

		/// <summary/>
		public IList<string> AllowedOrigins { get; set; }

		/// <summary/>
		public int? Checksum { get; set; }
	}
}
