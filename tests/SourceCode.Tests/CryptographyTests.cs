/*
 * Covers SymmetricProtector's encrypt-then-MAC round trip and its handling of a wrong salt,
 * tampered bytes and short input, all of which yield an empty array rather than an exception. Also
 * compares CryptoFactory's HMAC with the framework's HMACSHA256 and HMACSHA512. It then checks key
 * derivation per context, SaltedItem base64 round trips, password generation from chosen character
 * sets and raw char serialization.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SourceCode.Security.Cryptography;
using Xunit;

namespace SourceCode.Tests
{
    public class CryptographyTests
    {
        /// <summary>
        /// A fixed 32-byte key holding the values 1 to 32, so every test works from the same key.
        /// </summary>
        private static readonly byte[] MasterKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();

        [Fact]
        public void ProtectedDataDecryptsBackWithTheSameKeyAndSalt()
        {
            var plain = Encoding.UTF8.GetBytes("connection password");
            var salt = new byte[] { 9, 8, 7 };

            using (var protector = new SymmetricProtector(MasterKey))
            {
                var cipher = protector.EncryptThenMac(plain, salt);

                // Skips the first 16 output bytes and checks that the plaintext does not appear
                // as-is right after them.
                Assert.NotEqual(plain, cipher.Skip(16).Take(plain.Length).ToArray());
                Assert.Equal(plain, protector.DecryptThenMac(cipher, salt));
                // The same cipher with a different salt fails verification and gives an empty
                // array, so the salt takes part in the check.
                Assert.Empty(protector.DecryptThenMac(cipher, new byte[] { 1 }));
            }
        }

        [Fact]
        public void LargeSaltedItemReadsBackFromBase64()
        {
            // A 20000-byte payload must keep its full length through ToBase64 and FromBase64.
            var item = new SaltedItem("h", new byte[20000], new byte[16]);

            Assert.Equal(20000, SaltedItem.FromBase64(item.ToBase64()).Data.Length);
        }

        [Fact]
        public void TamperedCipherTextIsRejected()
        {
            using (var protector = new SymmetricProtector(MasterKey))
            {
                var cipher = protector.EncryptThenMac(Encoding.UTF8.GetBytes("secret"));
                // Flipping a single bit at index 20 must make verification fail.
                cipher[20] ^= 1;

                Assert.Empty(protector.DecryptThenMac(cipher));
                // An arbitrary 10-byte input is rejected the same way, with an empty result.
                Assert.Empty(protector.DecryptThenMac(new byte[10]));
            }
        }

        [Fact]
        public void HmacMatchesTheStandardAlgorithm()
        {
            var data = Encoding.UTF8.GetBytes("message");
            // 200 bytes is longer than SHA-512's 128-byte block, so this exercises the HMAC rule
            // that such keys are hashed first.
            var longKey = Enumerable.Range(0, 200).Select(i => (byte)i).ToArray();

            using (var standard = new HMACSHA256(MasterKey))
                Assert.Equal(standard.ComputeHash(data), CryptoFactory.GetHMAC(CryptoFactory.HMACSHA256K, MasterKey, data));
            using (var standard = new HMACSHA512(longKey))
                Assert.Equal(standard.ComputeHash(data), CryptoFactory.GetHMAC(CryptoFactory.HMACSHA512K, longKey, data));
        }

        [Fact]
        public void DerivedKeysDependOnTheirContext()
        {
            using (var protector = new SymmetricProtector(MasterKey))
            {
                var first = protector.DeriveKey(Encoding.UTF8.GetBytes("forms"));

                Assert.Equal(first, protector.DeriveKey(Encoding.UTF8.GetBytes("forms")));
                Assert.NotEqual(first, protector.DeriveKey(Encoding.UTF8.GetBytes("workflow")));
            }
        }

        [Fact]
        public void GeneratedPasswordsUseOnlyTheChosenCharacters()
        {
            // Lengths 12 to 16, with only the third flag set and "#" as extra characters: every
            // character must be a digit or '#'.
            var password = CryptoFactory.GeneratePasswordChars(12, 16, false, false, true, "#");

            Assert.InRange(password.Length, 12, 16);
            Assert.All(password, c => Assert.True(char.IsDigit(c) || c == '#'));
            // With every flag false and no extra characters there is nothing to draw from, and the
            // result is null.
            Assert.Null(CryptoFactory.GeneratePasswordChars(8, 8, false, false, false));
        }

        [Fact]
        public void CharactersSerializeToRawAndBack()
        {
            // Non-ASCII characters must survive the raw round trip unchanged.
            var raw = "pässwörd".SerializeToRaw();

            Assert.Equal("pässwörd", new string(raw.DeserializeCharsFromRaw()));
        }
    }
}
