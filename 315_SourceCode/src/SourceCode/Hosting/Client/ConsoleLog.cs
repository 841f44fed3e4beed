/*
 * Turns a claims identity object into XML without referencing its type at compile time.
 * GetClaimsIdentityXml reads the identity's public properties by reflection and matches them by
 * name into a ClaimInfoStore. The Claims collection becomes a list of IndivClaim, and the
 * bootstrap context becomes a small XML string held as text. XmlSerializer then writes the store,
 * and the resulting text is returned.
 */
using System;
using System.Reflection;
using System.IO;
using System.Runtime.Serialization;
using System.Security;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Security.Principal;

namespace SourceCode.Hosting.Client
{
    /// <summary>
    /// A flat copy of an identity's claim data shaped for XmlSerializer. A field stays null when
    /// the identity lacks the matching property or its value is null.
    /// </summary>
    [Serializable]
    public class ClaimInfoStore
    {
        private string authenticationType;
        private string nameType;
        private string roleType;
        private string label;

        private List<IndivClaim> claimsList;

        /// <summary>
        /// XML already produced by SerializeBootstrapContextXml, stored as plain text.
        /// </summary>
        private string bootstrapContextXml;

        public string AuthenticationType { get { return authenticationType; } set { this.authenticationType = value; } }
        public string NameType { get { return nameType; } set { this.nameType = value; } }
        public string RoleType { get { return roleType; } set { this.roleType = value; } }
        public string Label { get { return label; } set { this.label = value; } }
        public List<IndivClaim> ClaimsList { get { return claimsList; } set { this.claimsList = value; } }
        public string BootstrapContextXml { get { return bootstrapContextXml; } set { this.bootstrapContextXml = value; } }

    }

    internal class ClaimHelper
    {
        //Use Reflection to grab the claims from the identity
        private static ClaimInfoStore GetInfoFromIdentityUsingReflection(Object identity)
        {
            // A null identity gives a null store.
            if (identity == null) return null;

            ClaimInfoStore identityInfoStore = new ClaimInfoStore();

            string s = null;
            object o = null;

            foreach (PropertyInfo property in identity.GetType().GetProperties())
            {
                s = property.Name;
                // Reads every public property, so a getter that throws stops the whole conversion.
                o = property.GetValue(identity, null);

                if (o != null)
                {
                    // Names must match exactly and other properties are ignored. NameClaimType
                    // uses a direct cast, so a non-string value throws here, while the as-casts
                    // leave null.
                    switch (s)
                    {
                        case ("AuthenticationType"):
                            identityInfoStore.AuthenticationType = o as string;
                            break;
                        case ("NameClaimType"):
                            identityInfoStore.NameType = (string)o;
                            break;
                        case ("RoleClaimType"):
                            identityInfoStore.RoleType = o as string;
                            break;
                        case ("Label"):
                            identityInfoStore.Label = o as string;
                            break;
                        case ("Claims"):
                            identityInfoStore.ClaimsList = GetClaimsList(o);
                            
                            break;
                        case ("BootstrapContext"):
                            identityInfoStore.BootstrapContextXml = SerializeBootstrapContextXml(o);
                            break;
                    }
                }
            }

            return identityInfoStore;
        }

        private static string SerializeBootstrapContextXml(Object context)
        {
            if (context == null)
                return null;
            Type type = context.GetType();
            SerializationInfo info = new SerializationInfo(type, new FormatterConverter());

            // Types are recognised by full name, ignoring case, so no reference to the
            // identity-model assembly is needed; any other type throws below.
            if (0 == string.Compare(type.FullName, "System.IdentityModel.Tokens.BootstrapContext", true))
            {
                MethodInfo info2 = type.GetMethod("GetObjectData");
                object[] parameters = new object[2];
                parameters[0] = info;
                StreamingContext context2 = new StreamingContext();
                parameters[1] = context2;
                // GetObjectData fills info with the context's serialisation entries.
                info2.Invoke(context, parameters);
            }
            else if (0 == string.Compare(type.FullName, "System.String", true))
            {
                //This is a string so just put the string into the info object.
                info.AddValue("Value", context.ToString());
            }
            else
            {
                throw new Exception(type.FullName + " not currently supported, please contact Support");
            }
            // Each entry becomes one child element. For the string "abc", the output contains
            // <BootstrapContext><Value>abc</Value></BootstrapContext>.
            StringBuilder output = new StringBuilder();

            XmlWriterSettings wrsettings = new XmlWriterSettings();
            wrsettings.Indent = false;

            using (XmlWriter writer = XmlWriter.Create(output, wrsettings))
            {
                writer.WriteStartElement("BootstrapContext");
                foreach (SerializationEntry entry in info)
                {
                    writer.WriteElementString(entry.Name, entry.Value.ToString());
                }
                writer.WriteEndElement();
            }

            return output.ToString();
        }
        
        private static List<IndivClaim> GetClaimsList(object value)
        {
            string propName = null;
            object objVal = null;
            IndivClaim iClaim = null;

            List<IndivClaim> claimsList = new List<IndivClaim>();
            

            // The value must be an IEnumerable<object>. Each claim yields one IndivClaim, even if
            // none of its properties match.
            foreach (object claim in (value as IEnumerable<object>))
            {
                iClaim = new IndivClaim();

                foreach (PropertyInfo property in claim.GetType().GetProperties())
                {
                    objVal = property.GetValue(claim, null);

                    // Null values are skipped, leaving the matching IndivClaim field null.
                    if (objVal == null) continue;

                    propName = property.Name;


                    switch (propName)
                    {
                        case ("Type"):
                            iClaim.Type = objVal as string;
                            break;
                        case ("Value"):
                            iClaim.Value = objVal as string;
                            break;
                        case ("ValueType"):
                            iClaim.ValueType = objVal as string;
                            break;
                        case ("Issuer"):
                            iClaim.Issuer = objVal as string;
                            break;
                        case ("OriginalIssuer"):
                            iClaim.OriginalIssuer = objVal as string;
                            break;
                    }
                }

                claimsList.Add(iClaim);
            }

            return claimsList;
        }

        /// <summary>
        /// The entry point, which returns the identity's data serialised as ClaimInfoStore XML.
        /// </summary>
        internal static string GetClaimsIdentityXml(System.Object identity)
        {
            ClaimInfoStore info = GetInfoFromIdentityUsingReflection(identity);
            System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ClaimInfoStore));
            using (StringWriter writer = new StringWriter())
            {

                serializer.Serialize(writer, info);
                return writer.ToString();

            }
        }




    }
}
