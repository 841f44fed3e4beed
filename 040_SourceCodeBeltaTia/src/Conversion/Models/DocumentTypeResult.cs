/*
 * Carries one evaluation outcome: matched type name, match flag, reason text, and rule-extracted
 * metadata.
 */
using System.Collections.Generic;

namespace SourceCode.BeltaTia.Conversion.Models
{
	public class DocumentTypeResult
	{
		public string DocumentType { get; set; }

		public bool IsMatch { get; set; }

		public string Reason { get; set; }

		public Dictionary<string, object> Metadata { get; set; }
	}
}
