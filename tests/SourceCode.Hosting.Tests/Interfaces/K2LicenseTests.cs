/*
 * Checks the text K2License.GetDisplayString builds from product, type, key and counts, and how
 * setting ExpiryDate and Expires affect each other around a sentinel date.
 */
using System;
using SourceCode.Licensing;
using Xunit;

namespace SourceCode.Hosting.Tests.Interfaces
{
    public class K2LicenseTests
    {
        [Fact]
        public void DisplayStringListsProductTypeKeyAndCounts()
        {
            // A production license with processors and users set, and no expiry.
            var license = new K2License
            {
                LicensedProduct = LicenseProduct.K2BLACKPOINT,
                LicensedType = LicenseType.PRODUCTION,
                LicenseKey = "ABC-123",
                LicensedProcessors = 4,
                LicensedUsers = 50,
                Expires = false
            };

            // After the product name comes " - ", the license type text, the key, then CPU and
            // user counts separated by a comma.
            Assert.Equal("CALRELIO blackpoint - Production Server License ABC-123 - 4 CPUs, 50 Licensed Users", license.GetDisplayString());
        }

        [Fact]
        public void SubscriptionCountsObjectsAndOptionsFollowWithoutComma()
        {
            // A subscription license: its user count is shown as Licensed Objects, with no CPU
            // count.
            var license = new K2License
            {
                LicensedProduct = LicenseProduct.K2CONNECT,
                LicensedType = LicenseType.SUBSCRIPTION,
                LicenseKey = "K",
                LicensedUsers = 10,
                Expires = false,
                Options = LicenseOptions.OFFLINE | LicenseOptions.RESERVED3
            };

            // Options follow the count after a space with no comma, joined by " | ".
            Assert.Equal("CALRELIO connect - Subscription License K - 10 Licensed Objects Options: Offline | Reserved3", license.GetDisplayString());
        }

        [Fact]
        public void ExpiryDateAtOrBeforeSentinelClearsExpires()
        {
            var license = new K2License();

            // A later date turns Expires on. A date at or before the sentinel turns it off.
            license.ExpiryDate = new DateTime(2030, 6, 1);
            Assert.True(license.Expires);

            license.ExpiryDate = new DateTime(2007, 1, 1);
            Assert.False(license.Expires);

            // Setting Expires to false resets ExpiryDate to the sentinel, overwriting the later
            // date just set.
            license.ExpiryDate = new DateTime(2030, 6, 1);
            license.Expires = false;
            Assert.Equal(new DateTime(2007, 1, 1), license.ExpiryDate);
        }
    }
}
