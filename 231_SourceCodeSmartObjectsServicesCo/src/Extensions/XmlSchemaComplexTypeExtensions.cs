/*
 * Lazily yields the elements listed directly in a complex type's sequence content, or nothing when
 * that content is not a sequence.
 */
using System.Collections.Generic;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class XmlSchemaComplexTypeExtensions
    {
        public static IEnumerable<XmlSchemaElement> GetChildElements(this XmlSchemaComplexType complexType)
        {
            var contentTypeSequenceParticle = complexType.ContentTypeParticle as XmlSchemaSequence;

            // Choice, all, or empty content fails the cast and ends the iteration.
            if (contentTypeSequenceParticle == null)
            {
                yield break;
            }

            foreach (var element in contentTypeSequenceParticle.Items)
            {
                // A nested choice, sequence or any item throws InvalidCastException here.
                yield return (XmlSchemaElement)element;
            }
        }
    }
}
