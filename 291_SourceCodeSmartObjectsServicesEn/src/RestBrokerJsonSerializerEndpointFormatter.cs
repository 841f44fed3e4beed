/*
 * Deserializes values for the REST broker. File types skip JSON entirely, because the raw string
 * is wrapped in a FileProperty and turned into a RequestFile. Every other type goes to the base
 * JSON deserializer. Any failure there is rethrown as a RestDeserializationException that keeps
 * the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Generator;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest
{
	public class RestBrokerJsonSerializerEndpointFormatter : JsonSerializerEndpointFormatter
	{
		public RestBrokerJsonSerializerEndpointFormatter(bool compress, Assembly assembly, List<LogMessage> messagesToLog, string brokerName)
			: base(compress, assembly, messagesToLog, brokerName)
		{
		}

		/// <inheritdoc/>
		public override object Deserialize(string value, Type type)
		{
			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			if (type == null)
			{
				throw new ArgumentNullException(nameof(type));
			}

			if (type.IsFileType())
			{
				var fileProperty = new FileProperty { Value = value };
				if (fileProperty == null)
				{
					throw new RestDeserializationException(Resources.Error_FilePropertyNull);
				}

				return RequestFile.Create(fileProperty);
			}

			try
			{
				return base.Deserialize(value, type);
			}
			catch (Exception exception)
			{
				// The message names the raw value and the target type. For example, "abc" read as
				// an int gives "... 'abc' => [Int32]".
				throw new RestDeserializationException(Resources.Error_UnableToDeserialize + " '" + value + "' => [" + type.Name + "]", exception);
			}
		}
	}
}
