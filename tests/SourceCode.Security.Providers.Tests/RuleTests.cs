/*
 * Tests the providers' rule logic by calling parsers and helpers directly, with no network or
 * database. The logic covered is LDAP filter translation, the user manager provider's init errors
 * and string encoding, password redaction, connection string and LDAP path parsing, principal name
 * formatting, and Azure name checks. Each test asserts exact strings, so any change to separators,
 * case or message text shows up here.
 */
using System;
using System.Collections.Generic;
using AzureCommon = SourceCode.Azure.ActiveDirectory.Common;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Providers.ADProviders.Filters;
using Xunit;

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// The rules the providers' jobs rest on: LDAP filters, user manager loading and settings, and
    /// the name rules of the directories.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Builds one comparison element of the filter XML: the operator is the element name, the
        /// property sits on the left and a text value on the right. For example, Compare("equals",
        /// "sAMAccountName", "jdoe") becomes "(sAMAccountName=jdoe)" once translated.
        /// </summary>
        private static string Compare(string op, string property, string value)
        {
            return "<" + op + "><left><propertyexp name=\"" + property + "\" /></left><right><valueexp sotype=\"text\">" + value + "</valueexp></right></" + op + ">";
        }

        [Fact]
        public void LdapFilter_WritesTheFilterExpressionInLdapSyntax()
        {
            Assert.Equal("(sAMAccountName=jdoe)", new LDAPFilter("<filterexp>" + Compare("equals", "sAMAccountName", "jdoe") + "</filterexp>").ToString());
            // Traced through the nesting: "and" and "or" become the "&" and "|" prefixes,
            // "startswith" Jo gives "cn=Jo*", "endswith" gives "mail=*@example.org", and "not"
            // wraps its predicate as "(!(sn=Doe))".
            Assert.Equal("(&(cn=Jo*)(|(mail=*@example.org)(!(sn=Doe))))", new LDAPFilter("<filterexp><and><left>" + Compare("startswith", "cn", "Jo") + "</left><right><or><left>" +
                Compare("endswith", "mail", "@example.org") + "</left><right><not><predicate>" + Compare("equals", "sn", "Doe") + "</predicate></not></right></or></right></and></filterexp>").ToString());
        }

        [Fact]
        public void UserManagerProvider_RefusesAUserManagerWithoutTheInterfaceOrItsPropertyList()
        {
            // SQLUM.K2Users is loaded but is not a user manager. The provider builds without
            // complaint and the check fails only at Init.
            IRoleProvider notAManager = SecurityProviderTests.UserManagerProvider("<roleprovider><init /><implementation assembly=\"SQLUM\" type=\"SQLUM.K2Users\" /></roleprovider>");
            Assert.Equal("The user manager type does not implement SourceCode.K2UMI.IK2UserManager.", Assert.Throws<Exception>(() => notAManager.Init("K2", null)).Message);

            // Without role init data, Init throws a message that carries the label.
            Assert.Equal("K2UMProvider for label K2failed to initialize. Role init data not found", Assert.Throws<Exception>(() => SecurityProviderTests.UserManagerProvider(null).Init("K2", null)).Message);

            // The init text is XML-escaped in the role init data.
            Assert.Equal("a<b;c&d", K2UMProvider.K2UMProvider.DecodeString(K2UMProvider.K2UMProvider.EncodeString("a<b;c&d")));
        }

        [Fact]
        public void SqlUserManager_MasksPasswordsAndRefusesIntegratedLogin()
        {
            // Only the value after "Password=" up to the next ";" is replaced; the other keys are
            // kept. The second case shows that the "pwd :" form is redacted to the end of the
            // text.
            Assert.Equal("Server=x;Password=[Redacted Password];Database=y", SQLUM.K2UserManager.RedactPassword("Server=x;Password=abc;Database=y"));
            Assert.Equal("pwd :[Redacted Password]", SQLUM.K2UserManager.RedactPassword("pwd :s3cr3t"));
            // An empty connection string is refused with the integrated authentication message
            // instead of an attempt to connect.
            Assert.Equal("Login Failed.\r\nSQL User Manager cannot make use of Integrated Authentication, please specify valid credentials.", Assert.Throws<Exception>(() => new SQLUM.K2UserManager().Login("")).Message);
        }

        [Fact]
        public void DirectoryUserManager_ReadsItsConnectionStringFirstKeyFirst()
        {
            // Keys are matched without regard to case, since "resolvenestedgroups" finds
            // "ResolveNestedGroups". Spaces around "=" are trimmed. The later "ldap" key does not
            // replace the first LDAP value, and a bare key such as "Flag" maps to an empty string.
            var settings = new ADUM.K2UserManager2().LoadCS("LDAP=LDAP://DC=corp;ResolveNestedGroups = true;ldap=LDAP://DC=other;Flag");
            Assert.Equal(("LDAP://DC=corp", "true", ""), (settings["LDAP"], settings["resolvenestedgroups"], settings["Flag"]));
        }

        [Fact]
        public void DirectoryUserManager_KeysAnLdapPathByAttributeName()
        {
            // The server part "dc1/" is dropped. When an attribute name repeats, the first value
            // is kept, so DC is "corp" and not "com".
            var parts = new ADUM.K2UserManager2().LoadLDAPPath("LDAP://dc1/CN=Users,DC=corp,DC=com");
            Assert.Equal(("Users", "corp"), (parts["CN"], parts["DC"]));
        }

        [Fact]
        public void DirectoryUserManager_TakesThePrincipalNameDomainFromTheSuffixOnly()
        {
            // The name "salesbob" contains "sales", but only the suffix after "@" is matched
            // against the domains. "corp.com" selects CORP.
            var manager = new ADUM.K2UserManager2();
            manager.DomainHolder.Add(new ADUM.Domain("LDAP://DC=sales,DC=com", "SALES"));
            manager.DomainHolder.Add(new ADUM.Domain("LDAP://DC=corp,DC=com", "CORP"));
            Assert.Equal("CORP\\salesbob", manager.FormatItemName("salesbob@corp.com"));
        }

        [Fact]
        public void AzureNames_DownLevelNamesBecomePrincipalNames_AndKeysMustFitAUrl()
        {
            Assert.Equal("jdoe@CONTOSO", AzureCommon.ParseUpn("CONTOSO\\jdoe"));
            Assert.Equal("jdoe@contoso.com", AzureCommon.ParseUpn("jdoe@contoso.com"));
            Assert.Equal("jdoe", AzureCommon.ParseUpn("jdoe"));
            // An object id is placed in a request URL, so a value with path segments such as
            // "/../", or an empty value, is rejected.
            Assert.True(AzureCommon.IsValidAadObjectId("jdoe@contoso.com"));
            Assert.False(AzureCommon.IsValidAadObjectId("jdoe/../groups"));
            Assert.False(AzureCommon.IsValidAadObjectId(""));
        }
    }
}
