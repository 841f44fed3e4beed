/*
 * Extends UserPrincipal so that many LDAP attributes of a "user" object can be read and written as
 * plain properties through extension get and set calls. Multi-valued attributes are exposed as a
 * single string: the setters split it on ';', and the getters join values through a ToString(';')
 * extension. Manager and Assistant accept either a distinguished name or a plain name. A plain
 * name is resolved through ObjectProvider, which must be assigned first. Save and SetPassword
 * rethrow access denials with a resource message. FindByIdentity is the lookup that returns ADUser
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices;
using SourceCode.Security.AccountManagement.Extensions;
using SourceCode.Security.AccountManagement.Countries;
using SourceCode.Security.AccountManagement.Properties;

namespace SourceCode.Security.AccountManagement
{
    /// <summary>
    /// These attributes bind the class to the directory object class "user" with the relative name
    /// prefix CN. The extension property calls rely on that binding.
    /// </summary>
    [DirectoryObjectClass("user")]
    [DirectoryRdnPrefix("CN")]
    public class ADUser : UserPrincipal, IADUser
    {
        /// <summary>
        /// Used only by the Country setter, to translate a value into the stored code.
        /// </summary>
        private CountryCodes _countryCodes = new CountryCodes();
        /// <summary>
        /// creates a user based on a context, a login name, a password and an enabled flag
        /// </summary>
        public ADUser(PrincipalContext context, string samAccountName, string password, bool enabled)
            : base(context, samAccountName, password, enabled)
        {
        }

        /// <summary>
        /// creates a user based on a context and possibly the rest of properties are set manually
        /// </summary>
        public ADUser(PrincipalContext context)
            : base(context)
        {
        }

        /// <summary>
        /// gets or sets whether the password cannot be changed by the user
        /// </summary>
        public bool CannotChangePassword { get { return UserCannotChangePassword; } set { UserCannotChangePassword = value; } }

        /// <summary>
        /// gets or sets whether the password never expires
        /// </summary>
        public bool PasswordNeverExpire { get { return PasswordNeverExpires; } set { PasswordNeverExpires = value; } }
      
        #region Account properties
        [DirectoryProperty("assistant")]
        public string Assistant { get { return ExtensionGet<string>("assistant"); } set { ExtensionSet("assistant", GetDistinguisedName(value)); } }
        
        [DirectoryProperty("l")]
        public string City { get { return ExtensionGet<string>("l"); } set { ExtensionSet("l", value); } }
        
        [DirectoryProperty("comment")]
        public string Comment { get { return ExtensionGet<string>("comment"); } set { ExtensionSet("comment", value); } }
        
        [DirectoryProperty("company")]
        public string Company { get { return ExtensionGet<string>("company"); } set { ExtensionSet("company", value); } }

        [DirectoryProperty("c")]
        public string Country { 
            get { return ExtensionGet<string>("c"); } 
            set { 
                // The raw value is written first and replaced only when _countryCodes lists it. An
                // unlisted value is therefore stored unchanged, and null clears the attribute.
                ExtensionSet("c", value);
                if (value != null && _countryCodes.Contains(value))
                {
                    ExtensionSet("c", _countryCodes[value]);
                }
            } 
        }
        
        [DirectoryProperty("description")]
        public string Description { get { return ExtensionGet<string>("description"); } set { ExtensionSet("description", value); } }

        [DirectoryProperty("department")]
        public string Department { get { return ExtensionGet<string>("department"); } set { ExtensionSet("department", value); } }

        /// <summary>
        /// Read-only multi-valued attribute joined with ';'. Every stored element is included.
        /// </summary>
        [DirectoryProperty("directReports")]
        public string DirectReports { get { return ExtensionGet<string[]>("directReports").ToString(';'); } }
        
        [DirectoryProperty("division")]
        public string Division { get { return ExtensionGet<string>("division"); } set { ExtensionSet("division", value); } }
        
        [DirectoryProperty("mail")]
        public string Email { get { return ExtensionGet<string>("mail"); } set { ExtensionSet("mail", value); } }
 
        [DirectoryProperty("givenName")]
        public string FirstName { get { return ExtensionGet<string>("givenName"); } set { ExtensionSet("givenName", value); } }

        [DirectoryProperty("generationQualifier")]
        public string GenerationalSuffix { get { return ExtensionGet<string>("generationQualifier"); } set { ExtensionSet("generationQualifier", value); } }
       
        [DirectoryProperty("otherMailbox")]
        public string OtherEmailAddresses { get { return ExtensionGet<string[]>("otherMailbox").ToString(';'); } set { ExtensionSet("otherMailbox", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }
        
        [DirectoryProperty("facsimileTelephoneNumber")]
        public string FaxNumber { get { return ExtensionGet<string>("facsimileTelephoneNumber"); } set { ExtensionSet("facsimileTelephoneNumber", value); } }

        [DirectoryProperty("otherFacsimileTelephoneNumber")]
        public string OtherFaxNumbers { get { return ExtensionGet<string[]>("otherFacsimileTelephoneNumber").ToString(';'); } set { ExtensionSet("otherFacsimileTelephoneNumber", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }

        [DirectoryProperty("homePostalAddress")]
        public string HomeAddress { get { return ExtensionGet<string>("homePostalAddress"); } set { ExtensionSet("homePostalAddress", value); } }
        
        [DirectoryProperty("homePhone")]
        public string HomePhone { get { return ExtensionGet<string>("homePhone"); } set { ExtensionSet("homePhone", value); } }

        [DirectoryProperty("otherHomePhone")]
        public string OtherHomePhoneNumbers { get { return ExtensionGet<string[]>("otherHomePhone").ToString(';'); } set { ExtensionSet("otherHomePhone", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }
        
        [DirectoryProperty("initials")]
        public string Initials { get { return ExtensionGet<string>("initials"); } set { ExtensionSet("initials", value); } }

        [DirectoryProperty("internationalISDNnumber")]
        public string InternationalISDNNumber { get { return ExtensionGet<string>("internationalISDNnumber"); } set { ExtensionSet("internationalISDNnumber", value); } }

        [DirectoryProperty("ipPhone")]
        public string IPPhone { get { return ExtensionGet<string>("ipPhone"); } set { ExtensionSet("ipPhone", value); } }

        [DirectoryProperty("otherIPPhone")]
        public string OtherIPPhoneNumbers { get { return ExtensionGet<string[]>("otherIPPhone").ToString(';'); } set { ExtensionSet("otherIPPhone", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }

        [DirectoryProperty("manager")]
        public string Manager { get { return ExtensionGet<string>("manager"); } set { ExtensionSet("manager", GetDistinguisedName(value)); } }

        [DirectoryProperty("mobile")]
        public string Mobile { get { return ExtensionGet<string>("mobile"); } set { ExtensionSet("mobile", value); } }

        [DirectoryProperty("otherMobile")]
        public string OtherMobileNumbers { get { return ExtensionGet<string[]>("otherMobile").ToString(';'); } set { ExtensionSet("otherMobile", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }
        
        [DirectoryProperty("info")]
        public string Notes { get { return ExtensionGet<string>("info"); } set { ExtensionSet("info", value); } }

        [DirectoryProperty("physicalDeliveryOfficeName")]
        public string Office { get { return ExtensionGet<string>("physicalDeliveryOfficeName"); } set { ExtensionSet("physicalDeliveryOfficeName", value); } }
        
        [DirectoryProperty("pager")]
        public string PagerNumber { get { return ExtensionGet<string>("pager"); } set { ExtensionSet("pager", value); } }

        [DirectoryProperty("otherPager")]
        public string OtherPagerNumbers { get { return ExtensionGet<string[]>("otherPager").ToString(';'); } set { ExtensionSet("otherPager", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }

        [DirectoryProperty("otherTelephone")]
        public string OtherPhoneNumbers { get { return ExtensionGet<string[]>("otherTelephone").ToString(';'); } set { ExtensionSet("otherTelephone", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }

        [DirectoryProperty("postOfficeBox")]
        public string PostOfficeBox { get { return ExtensionGet<string>("postOfficeBox"); } set { ExtensionSet("postOfficeBox", value); } }
        
        [DirectoryProperty("st")]
        public string State { get { return ExtensionGet<string>("st"); } set { ExtensionSet("st", value); } }

        [DirectoryProperty("streetAddress")]
        public string StreetAddress { get { return ExtensionGet<string>("streetAddress"); } set { ExtensionSet("streetAddress", value); } }
        
        [DirectoryProperty("telephoneNumber")]
        public string TelephoneNumber { get { return ExtensionGet<string>("telephoneNumber"); } set { ExtensionSet("telephoneNumber", value); } }

        [DirectoryProperty("primaryTelexNumber")]
        public string TelexNumber { get { return ExtensionGet<string>("primaryTelexNumber"); } set { ExtensionSet("primaryTelexNumber", value); } }

        [DirectoryProperty("telexNumber")]
        public string OtherTelexNumbers { get { return ExtensionGet<string[]>("telexNumber").ToString(';'); } set { ExtensionSet("telexNumber", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }

        [DirectoryProperty("title")]
        public string Title { get { return ExtensionGet<string>("title"); } set { ExtensionSet("title", value); } }

        [DirectoryProperty("profilePath")]
        public string ProfilePath { get { return ExtensionGet<string>("profilePath"); } set { ExtensionSet("profilePath", value); } }

        [DirectoryProperty("wwwHomePage")]
        public string HomePage { get { return ExtensionGet<string>("wwwHomePage"); } set { ExtensionSet("wwwHomePage", value); } }
        
        [DirectoryProperty("url")]
        public string OtherWebPageAddresses { get { return ExtensionGet<string[]>("url").ToString(';'); } set { ExtensionSet("url", value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); } }
       
        [DirectoryProperty("postalCode")]
        public string ZipCode { get { return ExtensionGet<string>("postalCode"); } set { ExtensionSet("postalCode", value); } }
       
        [DirectoryProperty("userAccountControl")]
        public int UserAccountControl { get { return ExtensionGet<int>("userAccountControl"); } set { ExtensionSet("userAccountControl", value); } }
        
        [DirectoryProperty("sn")]
        public string LastName { get { return ExtensionGet<string>("sn"); } set { ExtensionSet("sn", value); } }

        [DirectoryProperty("userWorkstations")]
        public string LogonWorkstations { get { return ExtensionGet<string>("userWorkstations"); } set { ExtensionSet("userWorkstations", value); } }

        public string MemberOf
        {
            // Appends the SamAccountName of each group from GetAuthorizationGroups, each followed
            // by ';'. Two groups A and B give "A;B;". No groups give "".
            get
            {
                var sb = new StringBuilder();
                foreach (var ath in GetAuthorizationGroups())
                {
                    sb.Append(ath.SamAccountName);
                    sb.Append(";");
                }
                return sb.ToString();
            }
        }

        public bool AccountDisabled
        {
            get
            {
                // Enabled is a bool?, so .Value needs it to hold a value. Setting this property
                // stores the negation in Enabled.
                return !Enabled.Value;
            }
            set
            {
                Enabled = !value;
            }
        }

        public bool ChangePasswordAtLogon
        {
            // The property is write-only. True expires the password now and false calls
            // RefreshExpiredPassword. Neither saves the principal.
            set { 
                if(value)
                    this.ExpirePasswordNow();
                else
                    this.RefreshExpiredPassword();
            }
        }
        #endregion

        #region Special properties definition
        /// <summary>
        /// Find user by identity. Please note the default Find method won't work!
        /// </summary>
        public static new ADUser FindByIdentity(PrincipalContext principalContext, string samAccountName)
        {
            // Passing typeof(ADUser) makes the framework build the result as ADUser, so the cast
            // holds. A lookup that finds nothing yields null.
            return (ADUser)FindByIdentityWithType(principalContext, typeof(ADUser), samAccountName);
        }
        /// <summary>
        /// Returns the first value of a possibly multi-valued attribute, or every value when T is
        /// string[], or default(T) when the attribute is missing or empty. For int this means 0,
        /// so "absent" and "zero" look the same.
        /// </summary>
        protected T ExtensionGet<T>(string name)
        {
            T ret = default(T);
            var v = base.ExtensionGet(name);
            if (v != null && v.Length > 0)
            {
                // For any T other than string[], v[0] is unboxed directly. The stored type must
                // therefore match T exactly, for example an int attribute read as int.
                ret = typeof(T) == typeof(string[]) ? (T)(object)v.Cast<string>().ToArray() : (T)v[0];
            }
            return ret;
        }

        public void MapProperties(ADProperties adProperties, params string[] except)
        {
            // OrganizationalUnit, Domain and Password are never copied by this mapping.
            // Caller-supplied names are skipped in addition.
            var extraIgnore = new List<string> { "OrganizationalUnit", "Domain", "Password" };
            extraIgnore.AddRange(except);

            adProperties.MapProperties(this, extraIgnore.ToArray());
        }

        public IEnumerable<string> GetGroupNames()
        {
            // Takes the last '-' segment of each group's SID and drops the group whose segment
            // equals PrimaryGroupId. For example, S-1-5-21-1-2-3-1200 is excluded when
            // PrimaryGroupId is 1200. PrimaryGroupId is re-read for every group.
            return
                from grp in GetGroups()
                let sid = grp.Sid.ToString()
                let test = sid.Split('-').ToList()
                let count = test.Count
                where test[count - 1] != PrimaryGroupId.ToString()
                select grp.DistinguishedName;
        }
        #endregion
      

        public int PrimaryGroupId
        {
            get
            {
                // A missing primaryGroupId attribute reads as 0.
                return ExtensionGet<int>("primaryGroupId");
            }
        }

        /// <summary>
        /// Checks only for a non-null result from the base lookup. Unlike ExtensionGet&lt;T&gt;, it
        /// does not test whether any values are present.
        /// </summary>
        public bool HasCustomProperty(string propName) { return base.ExtensionGet(propName) != null; }

        public void SetCustomProperty(string propertyName, object value)
        {
            // Any attribute name is accepted, and the value stays pending until Save.
            ExtensionSet(propertyName, value);
        }

        /// <summary>
        /// Must be assigned before Manager or Assistant is set to a non-empty name that does not
        /// contain "CN=".
        /// </summary>
        public IActiveDirectoryObjectProvider ObjectProvider { get; set; }

        /// <summary>
        /// Null, empty and distinguished-name inputs are returned as given. Any other input is
        /// looked up as an existing user in this principal's Context, and that user's
        /// DistinguishedName is returned.
        /// </summary>
        private string GetDistinguisedName(string name)
        {
            if (String.IsNullOrEmpty(name))
                return name;

            if (IsDistinguisedName(name))
                return name;

            return ObjectProvider.FindExistingActiveDirectoryUser(Context, name).DistinguishedName;
        }

        private bool IsDistinguisedName(string name)
        {
            // Uses a case-sensitive substring test, so "CN=x,OU=y" counts as a distinguished name
            // and "cn=x" does not.
            return !String.IsNullOrEmpty(name) && name.Contains("CN=");
        }

        [System.Security.SecurityCritical]
        public new void Save()
        {
            try
            {
                base.Save();
            }
            catch (UnauthorizedAccessException caught)
            {
                throw new UnauthorizedAccessException(Resources.ErrorUnauthorized, caught);
            }
        }

        [System.Security.SecurityCritical]
        public new void SetPassword(string password)
        {
            try
            {
                // Saving right after the password change also commits any other pending property
                // changes on this principal.
                base.SetPassword(password);
                base.Save();
            }
            catch (UnauthorizedAccessException caught)
            {
                throw new UnauthorizedAccessException(Resources.ErrorUnauthorized, caught);
            }
        }
        /// <summary>
        /// The explicit interface member forwards to the inherited ExpirePasswordNow, which does
        /// not save.
        /// </summary>
        void IADUser.ExpirePasswordNow()
        {
            ExpirePasswordNow();
        }

        string IADUser.DistinguishedName { get { return DistinguishedName; } }

        /// <summary>
        /// Passes the nullable value through unchanged, so interface callers can see or set null.
        /// </summary>
        bool? IADUser.Enabled { get { return Enabled; } set { Enabled = value; } }

        /// <summary>
        /// Returns the same value as IADUser.DistinguishedName.
        /// </summary>
        string IADObject.DistinguishedName { get { return DistinguishedName; } }
    
    }

 
}
