/*
 * Reads broker metadata from a JSON object. It tries SmartObject metadata first and falls back to
 * workflow metadata if an unrecognised name appears.
 */
using System;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	internal static class MetaDataXmlHelper
	{


		internal static BrokerMetaData ReadJson(JsonReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			var byDefaultMetaData = new SmartObjectBrokerMetaData();

			reader.ReadStartObject();

			byDefaultMetaData.ReadJson(reader);
			BrokerMetaData metaData;
			if (byDefaultMetaData.ValidMetadata)
				metaData = byDefaultMetaData;
			else
			{
				var metaDataNodeName = byDefaultMetaData.ProcessMetaDataNodeName;
				// The SmartObject pass has consumed the unknown name but not its value, so that
				// name is handed on for the workflow reader to continue from.
				var workflowMetaData = new WorkflowBrokerMetaData { ProcessMetaDataNodeName = metaDataNodeName };
				// Try workflow meta data as first pass failed
				workflowMetaData.ReadJson(reader);
				metaData = workflowMetaData;
			}

			reader.ReadEndObject();

			return metaData;
		}
	}
}
