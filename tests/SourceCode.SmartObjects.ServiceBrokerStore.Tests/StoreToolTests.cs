/*
 * Tests two Store helpers that edit a service instance definition held as XML. AppendFolders
 * merges folder elements into the definition, and GetPasswordFromConfiguration and
 * GetRetainPassword read its authentication section. Folder builds each folder in the shape the
 * merge reads: a name attribute, display metadata and an objects list. Every helper changes the
 * XDocument in place, so each test checks its results with XPath over the same document it passed
 * in.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Xunit;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Tests
{
    /// <summary>
    /// The store's own handling of service instance definitions: folders and passwords.
    /// </summary>
    public class StoreToolTests
    {
        /// <summary>
        /// Each object name becomes an object element with a name attribute. With no names the
        /// objects list is empty.
        /// </summary>
        private static XElement Folder(string name, params string[] objects)
        {
            return new XElement("folder", new XAttribute("name", name),
                new XElement("metadata", new XElement("display", new XElement("displayname", name))),
                new XElement("objects", objects.Select(i => new XElement("object", new XAttribute("name", i)))));
        }

        [Fact]
        public void AppendFoldersMergesByNameRenamesAFolderHoldingAllTheObjectsAndAddsTheRest()
        {
            var definition = new XDocument(new XElement("serviceinstance", new XElement("folders", Folder("Sales", "Order"), Folder("Old", "Invoice", "Credit"))));

            // A folder named Sales already exists, so the objects are merged by name. Sales ends
            // up with Order then Quote, and Order appears only once.
            Store.AppendFolders(definition, Folder("Sales", "Order", "Quote"), "//folders");
            // No folder is named Billing, but Old already holds Invoice, which is every object the
            // new folder lists. Old is renamed to Billing in its own place and keeps Credit.
            Store.AppendFolders(definition, Folder("Billing", "Invoice"), "//folders");
            // Stock matches no folder by name or by objects, so it is appended after the others.
            Store.AppendFolders(definition, Folder("Stock", "Item"), "//folders");

            // The XPath is built by concatenation, so it works only for folder names without
            // quotes, as used here.
            Func<string, string[]> objects = folder => definition.XPathSelectElements("//folders/folder[@name='" + folder + "']/objects/object").Select(i => (string)i.Attribute("name")).ToArray();
            // The order shows that the rename kept Old's position and that the new folder went
            // last.
            Assert.Equal(new[] { "Sales", "Billing", "Stock" }, definition.XPathSelectElements("//folders/folder").Select(i => (string)i.Attribute("name")));
            Assert.Equal(new[] { "Order", "Quote" }, objects("Sales"));
            Assert.Equal(new[] { "Invoice", "Credit" }, objects("Billing"));
        }

        [Fact]
        public void ThePasswordOfAServiceInstanceIsDecryptedWithTheServerKeyAndTakenOutOfTheDefinition()
        {
            Func<string, XDocument> definition = password => XDocument.Parse(
                "<serviceinstance><serviceconfig><serviceauthentication retainpassword=\"true\"><password>" + password + "</password></serviceauthentication></serviceconfig></serviceinstance>");
            string keyPair;
            string encrypted;
            // The key pair and the ciphertext come from the same RSA instance, so the helper can
            // decrypt with the exported pair.
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                // ToXmlString(true) includes the private parameters, which decryption needs.
                keyPair = rsa.ToXmlString(true);
                // Encrypt with false uses PKCS#1 v1.5 padding, and the ciphertext is stored as
                // Base64 text in the password element.
                encrypted = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes("s3cret"), false));
            }

            var stored = definition(encrypted);
            // The helper takes the XML key pair and its size in bits, which must match the 1024
            // used above.
            Assert.Equal("s3cret", Store.GetPasswordFromConfiguration(stored, keyPair, 1024));
            // Reading the password also empties the element in the same document, so the plaintext
            // does not stay in the definition.
            Assert.Equal(string.Empty, stored.XPathSelectElement("//password").Value);
            Assert.True(Store.GetRetainPassword(stored));

            // With no key and a size of 0, the element text is returned as it stands.
            Assert.Equal("plain", Store.GetPasswordFromConfiguration(definition("plain"), null, 0));
            // A definition without a password element gives an empty string rather than an
            // exception.
            Assert.Equal(string.Empty, Store.GetPasswordFromConfiguration(XDocument.Parse("<serviceinstance/>"), keyPair, 1024));
        }
    }
}
