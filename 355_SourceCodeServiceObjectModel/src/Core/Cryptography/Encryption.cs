/*
 * Turns strings into Base64 ciphertext and back with a symmetric cipher chosen at construction,
 * and gives MD5 digests of ASCII text. Encrypt and Decrypt take the key string on each call. They
 * build the algorithm's Key from it through GetLegalKey and its IV from the same string through
 * GetLegalIV, then set both on the one shared SymmetricAlgorithm object before creating the
 * transform. Because every call rewrites that shared object, calls on one instance must not
 * overlap, and the key and vector strings given to a constructor are replaced by the per-call key
 * before they are used.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Schema;
using System.Xml.XPath;

namespace SourceCode.ServiceObjectModel.Core.Cryptography
{
	/// <summary>
	/// This class provide easy encryption/decryption interface based on .NET SymmetricAlgorithm.
	/// Security Note regarding Key:
	/// Good cryptography dictates that a key should be the same length of data that is encrypted
	///	in reality, any key will do, but make sure you do not store or ship the key anywhere. 
	///	Another rule of the thumgs is the same key should not be reused with the same data to be encrypted.
	/// </summary>
	public class Encryption
	{
		// This object decides which algorithm should be used. It can be 'RijndaelManaged', 'DES', 'TripleDES',
		// or 'RC2'..etc. This class does not request one particular algorithm but provide one for the caller.
		SymmetricAlgorithm mobjCryptoService;
		/// <summary>
		/// Key and Vector are both overwritten with the EncryptionKey argument at the start of
		/// every Encrypt and Decrypt call.
		/// </summary>
		private string Key;
		private string Vector;

		//----------------------constructors
		public Encryption()
		{
			// If no algorithm specified, use the default provider.
			// You can change this to best suite your specific needs.
			mobjCryptoService = new RijndaelManaged();
		}

		public Encryption(string TheKey, string TheVector)
		{
			// If no algorithm specified, use the default provider.
			// You can change this to best suite your specific needs.
			mobjCryptoService = new RijndaelManaged();
			Key = TheKey;
			Vector = TheVector;
		}



		/// <summary>
		/// Specific the service provider
		/// </summary>
		public enum SymmProvEnum : int {Rijndael, RC2, TripleDES, DES} ;

		/// <summary>
		/// Base on the specified service provider name, instaintiate the corresponding class.
		/// </summary>
		/// <param name="NetSelected"></param>															 
		public Encryption(SymmProvEnum NetSelected)
		{
			// A value outside the four named members leaves mobjCryptoService null, so the first
			// Encrypt or Decrypt then fails with a NullReferenceException.
			switch (NetSelected) 
			{
				case (SymmProvEnum.DES) : 
					mobjCryptoService = new DESCryptoServiceProvider(); 
					break; 
				case (SymmProvEnum.RC2) : 
					mobjCryptoService = new RC2CryptoServiceProvider(); 
					break; 
				case (SymmProvEnum.Rijndael) : 
					mobjCryptoService = new RijndaelManaged();
					break; 
				case (SymmProvEnum.TripleDES) : 
					mobjCryptoService = new TripleDESCryptoServiceProvider();
					break;

			} //end of switch statemnt
		}

		public Encryption(SymmProvEnum NetSelected, string TheKey, string TheVector)
		{
			// The algorithm is chosen the same way as in the single-argument constructor; only the
			// stored Key and Vector differ.
			switch (NetSelected) 
			{
				case (SymmProvEnum.DES) : 
					mobjCryptoService = new DESCryptoServiceProvider(); 
					break; 
				case (SymmProvEnum.RC2) : 
					mobjCryptoService = new RC2CryptoServiceProvider(); 
					break; 
				case (SymmProvEnum.Rijndael) : 
					mobjCryptoService = new RijndaelManaged();
					break; 
				case (SymmProvEnum.TripleDES) : 
					mobjCryptoService = new TripleDESCryptoServiceProvider();
					break;
			} //end of switch statemnt

			Key = TheKey;
			Vector = TheVector;
		}


		/// <summary>
		/// Initialize the crypto service provider
		/// </summary>
		/// <param name="ServiceProvider"> pass an instance of any class that inheriates from SymmetricAlgorithm </param>
		public Encryption(SymmetricAlgorithm ServiceProvider)
		{
			// set the object with the desired crypto service protocol
			mobjCryptoService = ServiceProvider;
		}

	

		// The method handles the creation of the key for the choosen algorithm
		// because different algorithm support a specific Key size, however
		// most if not all the .NET algorithms support the property 'LegalKeySizes'
		// which return the key size in bit, which is the reason why there is a need
		// to convert the returned value to byte, hence dividing by 8
		private byte[] GetLegalKey(string Key)
		{
			// Grows moreSize from the smallest legal size in SkipSize steps until it covers the
			// key's bit length or reaches MaxSize, then fits the key to that many bytes. For
			// Rijndael (128 to 256 bits, step 64), a 6-char key is 48 bits, stays at 128 and is
			// padded with spaces to 16 bytes. A 20-char key is 160 bits, rises to 192 and is
			// padded to 24. A 40-char key stops at 256 and is cut to 32.
			if (mobjCryptoService.LegalKeySizes.Length > 0)
			{
				// Only the first LegalKeySizes entry is used; a SkipSize of zero, meaning one
				// fixed size, keeps moreSize at MinSize.
				int moreSize = mobjCryptoService.LegalKeySizes[0].MinSize;          
				// key sizes are in bits
				while (Key.Length * 8 > moreSize &&
					mobjCryptoService.LegalKeySizes[0].SkipSize > 0 &&
					moreSize < mobjCryptoService.LegalKeySizes[0].MaxSize)
				{
					moreSize += mobjCryptoService.LegalKeySizes[0].SkipSize;
				}
				
				if (Key.Length > moreSize/8) // convert from bits to bytes
					Key = Key.Substring(0, moreSize/8);
				else
					Key = Key.PadRight(moreSize/8, ' ');
			}
			// ASCII gives one byte per character, so the byte count equals moreSize/8; characters
			// outside ASCII become '?' bytes.
			return System.Text.Encoding.ASCII.GetBytes(Key);
		}

		// The method handles the creation of the vector for the choosen algorithm
		// because different algorithm support a specific vector size, however it is suggested
		// to use the same key to the IV
		private byte[] GetLegalIV(string Vector, int ivLength)
		{
			// ivLength is the block size in bytes (16 for Rijndael's default 128-bit block, 8 for
			// DES), so 'secret' becomes 'secretAAAAAAAAAA' and longer strings are cut.
			Vector = Vector.PadRight(ivLength, 'A'); // IV should be the same size as our key
			// only return the valid characters
			return System.Text.Encoding.ASCII.GetBytes(Vector.Substring(0, ivLength));
		}


		/// <summary>
		/// This method encrypts the source string using UTF8 as the encoding
		/// and Returns the encryptio in Base64 as an ASCII string.
		/// </summary>
		/// <param name="Source">the string to be encrypted</param>
		/// <returns>String .. the encrypted string encoded in Base64 as an ASCII string</returns>
		public string Encrypt(string Source, string EncryptionKey)
		{
			// The same string feeds both key and IV; a null or empty key also yields an empty
			// string rather than ciphertext.
			Key = EncryptionKey;
			Vector = EncryptionKey;
							
			// Returns empty if the source is empty
			if ((Source == null) || (Key == null) || (Source.Length == 0) || (Key.Length == 0)) 
				return "";
  
			// changes the source to Byte Array
			Byte[] bytIn = System.Text.Encoding.UTF8.GetBytes(Source);

			// Initialize a memory steam
			MemoryStream ms = new MemoryStream();

			mobjCryptoService.Key = GetLegalKey(Key);
			// IV.Length is read before the assignment, so GetLegalIV receives the algorithm's
			// current block size.
			mobjCryptoService.IV = GetLegalIV(Vector, mobjCryptoService.IV.Length);

			// The name is misleading ... this will write the encrypted buffer to the memory stream
			// that we initailized in the above line of code
			CryptoStream encStream = new CryptoStream(ms, mobjCryptoService.CreateEncryptor(), CryptoStreamMode.Write);
			encStream.Write(bytIn, 0, bytIn.Length);
			// FlushFinalBlock writes the last padded block, and without it the tail of the
			// plaintext is missing from ms. The result reads only ms.Length bytes because
			// GetBuffer returns the whole internal array, which can be longer than the data.
			encStream.FlushFinalBlock();
  
			// Encode the result using Base64, and return as a string,
			// (Base64 since the algorithm output is in binary
			// so need to encode to ASCII text)
			return System.Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);
		}

		/// <summary>
		/// Hashes the ASCII bytes of Source with MD5 and decodes the 16 digest bytes as ASCII, one
		/// character per byte.
		/// </summary>
		public string Hash(string Source)
		{
			MD5CryptoServiceProvider crypt = new MD5CryptoServiceProvider();
			return System.Text.Encoding.ASCII.GetString(crypt.ComputeHash(System.Text.Encoding.ASCII.GetBytes(Source)));
		}

		/// <summary>
		/// Produces the same digest as Hash, returned as a 24-character Base64 string that keeps
		/// every byte value.
		/// </summary>
		public string HashBase64(string Source)
		{

			MD5CryptoServiceProvider crypt = new MD5CryptoServiceProvider();
			return Convert.ToBase64String(crypt.ComputeHash(System.Text.Encoding.ASCII.GetBytes(Source)));
			
		}

		
		/// <summary>
		/// This method decrypts the source string assuming that the string was encrypted using this
		/// class, with UTF8 encoding, and Base64.
		/// </summary>
		/// <param name="Source">The string to be decrypted </param>
		/// <returns>string .. returns the decrypted string</returns>
		public string Decrypt(string Source, string EncryptionKey)
		{
			// Decryption needs the same key string Encrypt used, since key and IV are rebuilt from
			// it the same way; a null or empty key returns an empty string here too.
			Key = EncryptionKey;
			Vector = EncryptionKey;
			
			// returns empty since there is nothing to be decrypted.
			if ((Source == null) || (Key == null) || (Source.Length == 0) || (Key.Length == 0)) 
				return "";

			// Since we are dealing with a base64, which is binary, using Convert to change from Base64 to binary array
			Byte[] bytIn = System.Convert.FromBase64String(Source);
  
			// Initialize a new memory stream and pass it the buffer from the previouse
			// line of code
			MemoryStream ms = new MemoryStream(bytIn, 0, bytIn.Length);

			mobjCryptoService.Key = GetLegalKey(Key);
			// A Source that is not Base64 throws FormatException above. A wrong key usually
			// surfaces as a CryptographicException over bad padding while ReadToEnd runs, and
			// StreamReader decodes UTF-8 by default, matching Encrypt.
			mobjCryptoService.IV = GetLegalIV(Vector, mobjCryptoService.IV.Length);

			// now that we have the encrypted data in memory, lets just say that,
			// 'we want to read it'... rather than write it.
			CryptoStream encStream = new CryptoStream(ms, mobjCryptoService.CreateDecryptor(), CryptoStreamMode.Read);
    
			// Return the decrypted string
			// Am assuming that the source string was endcoded using UTF8
			return new StreamReader (encStream).ReadToEnd();
		} 

	}
}
