/*
 * Declares the contract for a disposable directory user: password actions, Save, many string
 * contact and organisation attributes, account-control flags, property mapping and group lookup.
 * Most attributes are readable and writable strings. DirectReports, MemberOf and PrimaryGroupId
 * are read-only, and ChangePasswordAtLogon is write-only.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace SourceCode.Security.AccountManagement
{
	public interface IADUser : IADObject , IDisposable
    {
        void ExpirePasswordNow();
        void Save();
        void SetPassword(string password);
        /// <summary>
        /// Repeats the member inherited from IADObject; a single public property in an implementing
        /// class satisfies both declarations.
        /// </summary>
        string DistinguishedName { get; }
        string Assistant { get; set; }
        string City { get; set; }
        string Comment { get; set; }
        string Company { get; set; }
        string Country { get; set; }
        string Department { get; set; }
        /// <summary>
        /// Read-only through this interface, as is MemberOf; both are single strings, not
        /// collections.
        /// </summary>
        string DirectReports { get; }
        string Division { get; set; }
        string FaxNumber { get; set; }
        string HomeAddress { get; set; }
        string HomePhone { get; set; }
        string Initials { get; set; }
        string InternationalISDNNumber { get; set; }
        string IPPhone { get; set; }
        string Manager { get; set; }
        string MemberOf { get; }
        string Mobile { get; set; }
        string Notes { get; set; }
        string Office { get; set; }
        string OtherEmailAddresses { get; set; }
        string OtherFaxNumbers { get; set; }
        string OtherHomePhoneNumbers { get; set; }
        string OtherIPPhoneNumbers { get; set; }
        string OtherMobileNumbers { get; set; }
        string OtherPagerNumbers { get; set; }
        string OtherPhoneNumbers { get; set; }
        string OtherTelexNumbers { get; set; }
        string OtherWebPageAddresses { get; set; }
        string PagerNumber { get; set; }
        string PostOfficeBox { get; set; }
        string ProfilePath { get; set; }
        string State { get; set; }
        string StreetAddress { get; set; }
        string TelexNumber { get; set; }
        string Title { get; set; }
        string HomePage { get; set; }
        string ZipCode { get; set; }
        int UserAccountControl { get; set; }
        bool? Enabled { get; set; }
        bool AccountDisabled { get; set; }
        bool CannotChangePassword { get; set; }
        bool PasswordNeverExpire { get; set; }
        /// <summary>
        /// Has no getter, so callers cannot read this value back through the interface.
        /// </summary>
        bool ChangePasswordAtLogon { set; }
        /// <summary>
        /// Because except is params, callers may pass no names, several names, or an array.
        /// </summary>
        void MapProperties(ADProperties adProperties, params string[] except);
        IEnumerable<string> GetGroupNames();
        int PrimaryGroupId { get; }
    }
}
