/*
 * Adapts claims realms between the platform model and this service model, converting each realm's
 * issuers with the Issuer helpers. Besides the issuer array, it exposes two derived strings: a
 * comma-separated list of issuer names for display and an XML document of issuer IDs.
 * GetIssuersXml and GetIssuersIds read and write the same XML shape, so IDs written through
 * IssuersXml can be read back as integers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.SmartObjects.Services.K2Management.Extensions;

namespace SourceCode.SmartObjects.Services.K2Management.Security.Claims
{
    using System = global::System;

    public class Realm
    {
        public string HomeRealm { get; set; }

        public int ID { get; set; }

        public Issuer[] Issuers { get; set; }

        /// <summary>
        /// Returns null rather than an empty string when there are no issuers; for issuers named A
        /// and B it yields "A, B".
        /// </summary>
        public string IssuersDisplay
        {
            get
            {
                if (Issuers == null || Issuers.Length == 0)
                {
                    return null;
                }

                return string.Join(", ", Issuers.Select(i => i.Name));
            }
        }

        /// <summary>
        /// Returns null when there are no issuers; otherwise GetIssuersXml serializes the IDs in
        /// array order.
        /// </summary>
        public string IssuersXml
        {
            get
            {
                if (Issuers == null || Issuers.Length == 0)
                {
                    return null;
                }

                return GetIssuersXml(Issuers.Select(i => i.ID));
            }
        }

        public string ReplyURI { get; set; }

        public string URI { get; set; }

        internal static Realm Convert(SourceCode.Security.Claims.Realm value)
        {
            return new Realm()
            {
                ID = value.ID,
                URI = value.RealmUri,
                ReplyURI = value.ReplyUri,
                HomeRealm = value.HomeRealm,
                Issuers = Issuer.GetEnumerable(value.Issuers).ToArray()
            };
        }

        /// <summary>
        /// An empty HomeRealm is sent to the platform as null, so an empty value and a null value
        /// both reach it as no home realm.
        /// </summary>
        internal static SourceCode.Security.Claims.Realm Convert(Realm value)
        {
            SourceCode.Security.Claims.Realm realm = new SourceCode.Security.Claims.Realm()
            {
                ID = value.ID,
                RealmUri = value.URI,
                ReplyUri = value.ReplyURI,
                HomeRealm = value.HomeRealm,
                Issuers = Issuer.GetEnumerable(value.Issuers).ToList()
            };

            if (string.IsNullOrEmpty(realm.HomeRealm))
            {
                realm.HomeRealm = null;
            }

            return realm;
        }

        internal static IEnumerable<Realm> GetEnumerable(IEnumerable<SourceCode.Security.Claims.Realm> values)
        {
            foreach (SourceCode.Security.Claims.Realm realm in values.EmptyIfNull())
            {
                yield return Convert(realm);
            }
        }

        /// <summary>
        /// Parsing happens on the first enumeration, and null or empty input yields nothing. Only
        /// field elements under collection/object/fields whose name attribute is exactly ID are
        /// read. A value that is not an integer is skipped, while an ID field with no value child
        /// throws NullReferenceException.
        /// </summary>
        internal static IEnumerable<int> GetIssuersIds(string issuersXml)
        {
            if (!string.IsNullOrEmpty(issuersXml))
            {
                XDocument xml = XDocument.Parse(issuersXml);
                foreach (XElement field in xml.XPathSelectElements("collection/object/fields/field"))
                {
                    XAttribute nameAttribute = field.Attribute("name");
                    if (nameAttribute != null && nameAttribute.Value == "ID" && int.TryParse(field.Element("value").Value, out int issuerId))
                    {
                        yield return issuerId;
                    }
                }
            }
        }

        /// <summary>
        /// For IDs 3 and 5 this produces collection, then object with the fixed parentid and
        /// parenttype Object, then fields holding two field elements named ID with values 3 and 5.
        /// An empty sequence gives an empty fields element.
        /// </summary>
        internal static string GetIssuersXml(IEnumerable<int> issuerIds)
        {
            XDocument issuersXml = new XDocument(
                new XElement(
                    "collection",
                    new XElement(
                        "object",
                        new XAttribute("parentid", "6347ceeb-82f5-49d0-930b-6e5326c6d6e8"),
                            new XAttribute("parenttype", "Object"),
                            new XElement(
                                "fields",
                                issuerIds.Select(
                                    i => new XElement(
                                        "field",
                                        new XAttribute("name", "ID"),
                                        new XElement("value", i)))))));
            // Formatting is disabled, so the whole document is written on one line with no
            // indentation.
            return issuersXml.ToString(global::System.Xml.Linq.SaveOptions.DisableFormatting);
        }
    }
}
