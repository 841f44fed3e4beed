/*
 * A mutable implementation of IDataField whose four properties can all be set directly after
 * construction.
 */
using System;

namespace SourceCode.Services.WebApi.Translation
{
	using SourceCode.Client.Workflow;

	class DataFieldSettable : IDataField
	{
		public string Name { get; set; }

		public object Value { get; set; }

		public bool IsHidden { get; set; }

		public DataFieldType Type { get; set; }
	}
}
