/*
 * Builds a random string of digits and uppercase letters from a cryptographic generator, 18
 * characters unless the child value gives a length.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for Random.
	/// </summary>
	public class Random : Resolver
	{
        private static RandomNumberGenerator _rand = new RNGCryptoServiceProvider();

        public Random(){}

        private int _length = 18;

        private static int Next(int maxValue)
        {
            byte[] buffer = new byte[1];
            // Rejection sampling keeps results uniform: for 36, limit is 256 - 4 = 252, so bytes
            // 252 to 255 are redrawn and each value covers exactly 7 byte values.
            int limit = 256 - (256 % maxValue);
            do
            {
                _rand.GetBytes(buffer);
            }
            while (buffer[0] >= limit);
            return buffer[0] % maxValue;
        }

		private string Generate()
		{
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < _length; i++)
            {
                int c = Next(36);
                if (c < 10)
                {
                    c = c + 48;
                }
                else
                {
                    // Values 10 to 35 become 65 to 90, 'A' to 'Z'; values 0 to 9 become '0' to '9'
                    // via 48.
                    c = c + 55;
                }
                result.Append((char)c);
            }
            return result.ToString();
		}

        public override string ToString()
        {
            string valueLength = base.GetValue();
            if (!string.IsNullOrEmpty(valueLength))
            {
                // The parsed length stays in _length for later calls on this instance.
                _length = Int32.Parse(valueLength);
            }

            return Generate();
        }
	}
}
