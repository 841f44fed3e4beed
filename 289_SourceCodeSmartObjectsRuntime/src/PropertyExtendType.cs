/*
 * A serializable container item tied to an ExtendObject; ExtendObject casts Container with as, so
 * it yields null when no container is set or the container is another type, and Dispose releases
 * nothing.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using SourceCode;
using SourceCode.Data;

using System.Xml.Serialization;

namespace SourceCode.SmartObjects.Runtime
{
	public class PropertyExtendType : ContainerXmlTextSerializable
	{
		internal PropertyExtendType()
			: base()
		{
		}

		public ExtendObject ExtendObject
		{
			get { return this.Container as ExtendObject; }
		}


		public override void WriteXml(XmlTextWriter writer)
		{
			throw new Exception("Method not implemented");
		}

		public override void ReadXml(XmlTextReader reader)
		{
			throw new Exception("Method not implemented");
		}

		public override void Dispose()
		{
		}
	}
}
