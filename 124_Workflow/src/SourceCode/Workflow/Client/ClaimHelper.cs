/*
 * Flattens a claims identity into an XML string without referencing claims types directly, reading
 * every value by reflection on property names. GetClaimsIdentityXml copies the identity's public
 * properties into a ClaimInfoStore. It turns the Claims sequence into IndivClaim entries and the
 * BootstrapContext into a small XML fragment, then serializes the store with XmlSerializer. The
 * two classes are plain property bags, and XmlSerializer needs their public setters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// One claim as copied by GetClaimsList; a property stays null when the source claim returned
    /// null for it or had no property of that name.
    /// </summary>
    [Serializable()]
    public class IndivClaim
    {
        public string Type { get; set; }
        public string Value { get; set; }
        public string ValueType { get; set; }
        public string Issuer { get; set; }
        public string OriginalIssuer { get; set; }
    }

    /// <summary>
    /// Serializable snapshot of an identity; BootstrapContextXml holds already-built XML text,
    /// which XmlSerializer escapes as ordinary string content rather than nesting it as elements.
    /// </summary>
    [Serializable()]
    public class ClaimInfoStore
    {
        public string AuthenticationType { get; set; }
        public string NameType { get; set; }
        public string RoleType { get; set; }
        public string Label { get; set; }
        public List<IndivClaim> ClaimsList { get; set; }
        public string BootstrapContextXml { get; set; }

    }

    internal class ClaimHelper
    {
        #region GetClaimsIdentityXml
        /// <summary>
        /// Reads every public property of the identity and copies the six it recognises by exact,
        /// case-sensitive name. Other properties and null values are skipped, so the matching store
        /// fields remain null. Returns null for a null identity.
        /// </summary>
        private static ClaimInfoStore GetInfoFromIdentityUsingReflection(object identity)
        {
            if (identity == null)
            {
                return null;
            }
            ClaimInfoStore store = new ClaimInfoStore();
            object o;
            string propertyName;
            PropertyInfo[] identityProperties = identity.GetType().GetProperties();
            foreach (PropertyInfo prop in identityProperties)
            {
                propertyName = prop.Name;
                // Every public getter runs here, including ones whose values are then discarded.
                o = prop.GetValue(identity, null);
                if (o != null)
                {
                    if (propertyName == "AuthenticationType")
                    {
                        store.AuthenticationType = (o as string);
                    }
                    else if (propertyName == "NameClaimType")
                    {
                        store.NameType = (string)o;
                    }
                    else if (propertyName == "RoleClaimType")
                    {
                        store.RoleType = (o as string);
                    }
                    else if (propertyName == "Label")
                    {
                        store.Label = (o as string);
                    }
                    else if (propertyName == "Claims")
                    {
                        // The claim sequence is enumerated and converted now, not when the store
                        // is serialized.
                        store.ClaimsList = GetClaimsList(o);
                    }
                    else if (propertyName == "BootstrapContext")
                    {
                        store.BootstrapContextXml = SerializeBootstrapContextXml(o);
                    }

                }

            }//end foreach


            return store;
        }

        /// <summary>
        /// Builds a BootstrapContext element with one child per serialization entry. A
        /// BootstrapContext object supplies its entries through its own GetObjectData, and a string
        /// becomes a single Value entry. Any other type throws, failing the whole
        /// GetClaimsIdentityXml call. Example: the string "abc" yields a Value element containing
        /// abc inside BootstrapContext.
        /// </summary>
        private static string SerializeBootstrapContextXml(object context)
        {
            if (context == null)
            {
                return null;
            }

            Type type = context.GetType();
            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());

            // addvalues to the info object
            if (String.Compare(type.FullName, "System.IdentityModel.Tokens.BootstrapContext", true) == 0)
            {
                MethodInfo getObjectData = type.GetMethod("GetObjectData");
                // Invoked by reflection with a default StreamingContext so the object fills info
                // with its own entry names and values.
                getObjectData.Invoke(context, new object[2] { info, new StreamingContext() });
            }
            else if (String.Compare(type.FullName, "System.String", true) == 0)
            {
                info.AddValue("Value", context.ToString());
            }
            else
            {
                throw new Exception(type.FullName + " not currently supported, please contact Support");
            }



            #region create inner XML
            StringBuilder builder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            // Without indentation the fragment carries no whitespace text between elements.
            settings.Indent = false;
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                writer.WriteStartElement("BootstrapContext");

                foreach (SerializationEntry value in info)
                {
                    // Each entry name becomes an element name, and its value is written as text
                    // via ToString.
                    writer.WriteElementString(value.Name, value.Value.ToString());
                }
                writer.WriteEndElement();
            }
            #endregion
            return builder.ToString();
        }

        /// <summary>
        /// Copies the five string properties of each item into an IndivClaim, matching by name as
        /// above; a non-string value becomes null through the as cast. Item order is kept.
        /// </summary>
        private static List<IndivClaim> GetClaimsList(object value)
        {
            object o;
            string propertyName;

            List<IndivClaim> claimsList = new List<IndivClaim>();
            // Generic covariance lets a sequence of any reference type pass this cast.
            foreach (object obj in (value as IEnumerable<object>))
            {
                IndivClaim claim = new IndivClaim();
                foreach (PropertyInfo prop in obj.GetType().GetProperties())
                {
                    o = prop.GetValue(obj, null);
                    if (o == null)
                    {
                        continue;
                    }
                    propertyName = prop.Name;
                    if (propertyName == "Type")
                    {
                        claim.Type = (o as string);
                    }
                    else if (propertyName == "Value")
                    {
                        claim.Value = (o as string);
                    }
                    else if (propertyName == "ValueType")
                    {
                        claim.ValueType = (o as string);
                    }
                    else if (propertyName == "Issuer")
                    {
                        claim.Issuer = (o as string);
                    }
                    else if (propertyName == "OriginalIssuer")
                    {
                        claim.OriginalIssuer = (o as string);
                    }
                }
                // A claim is added even when none of its properties matched.
                claimsList.Add(claim);
            }
            return claimsList;
        }

        /// <summary>
        /// Serializes the Identity to "ClaimInfoStore"
        /// We can then serialize the resulting XML to bytes and send to CALRELIO.
        /// This technique allows us to be .net framework version agnostic (for each 'side'of the comms process are using)
        /// </summary>
        /// <param name="identity"></param>
        /// <returns></returns>
        internal static string GetClaimsIdentityXml(object identity)
        {
            //Reflect to get the custom class representing the ClaimsIdentity
            ClaimInfoStore store = GetInfoFromIdentityUsingReflection(identity);

            // StringWriter reports UTF-16, so the XML declaration written here names that
            // encoding.
            XmlSerializer serializer = new XmlSerializer(typeof(ClaimInfoStore));
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, store);
                return sw.ToString();
            }


        }
        #endregion
    }
}
