using System.Text;
using System.Xml;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.AssureSign.Extensions
{
    /// <summary>
    /// Builds the service objects' properties and parameters, and writes a service object as the
    /// object element of a service instance.
    /// </summary>
    public static class ServiceObjectExtensions
    {
        public static void AddProperty(this ServiceObject svcObj, string name, SoType type, string label, string description = "")
        {
            svcObj.Properties.AddProperty(name, type, label, description);
        }

        public static void AddProperty(this ServiceSDK.Objects.Properties properties, string name, SoType type, string label, string description = "")
        {
            properties.Create(new Property(name, type.GetNetType(), type, new MetaData(label, description)));
        }

        public static void AddParameter(this MethodParameters methodParameters, string parameterName, SoType type, bool required, string name, string description = "")
        {
            methodParameters.Create(new MethodParameter(parameterName)
            {
                Type = type.GetNetType(),
                SoType = type,
                MetaData = new MetaData(name, description),
                IsRequired = required
            });
        }

        /// <summary>
        /// The object element as the service instance XML holds it.
        /// </summary>
        public static string ToXml(this ServiceObject svcObj)
        {
            var xml = new StringBuilder();
            using (var writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("object");
                svcObj.WriteXml(writer);
                writer.WriteEndElement();
            }
            return xml.ToString();
        }

        /// <summary>
        /// The .NET type name of a property or parameter of the given type; Decimal is a double,
        /// and types with no .NET type of their own are strings.
        /// </summary>
        public static string GetNetType(this SoType type)
        {
            switch (type)
            {
                case SoType.Number:
                case SoType.Autonumber:
                    return typeof(long).FullName;
                case SoType.Decimal:
                    return typeof(double).FullName;
                case SoType.YesNo:
                    return typeof(bool).FullName;
                case SoType.DateTime:
                case SoType.Date:
                case SoType.Time:
                    return typeof(System.DateTime).FullName;
                case SoType.Guid:
                case SoType.AutoGuid:
                    return typeof(System.Guid).FullName;
                default:
                    return typeof(string).FullName;
            }
        }
    }
}
