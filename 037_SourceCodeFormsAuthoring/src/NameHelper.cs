using System.Security.Cryptography;
using System.Text;

namespace SourceCode.Forms.Authoring
{
	internal static class NameHelper
	{
		private const int MAX_NAME_LENGTH = 200;
		private const int HEAD_AND_TAIL_LENGTH = 80;
		private const int DISPLAY_HEAD_LENGTH = 98;
		private const int DISPLAY_TAIL_LENGTH = 99;
		private const string ELLIPSES = "...";

	  internal static string ProcessDisplayName(string input)
	  {
      input = ShrinkDisplayName(input);
			return input;
	  }

    internal static string ProcessDisplayName(string input, int countLength)
    {
      input = ShrinkDisplayName(input, countLength);
      return input;
    }

    internal static string ProcessName(string input)
    {
      input = ShrinkName(input);
      return input;
    }

		/// <summary>
		/// Shrink long names and build a short new name that is human readable and contains a hash of the middle part of the name.
		/// </summary>
		/// <param name="input">Long name to convert to a short name.</param>
		/// <returns>
		/// <para>If the name is 200 chars or less the name is unchanged.</para>
		/// <para>Otherwise the new name is built from the first and last 80 chars with a 40 char SHA-1 hash of the middle part in between.</para>
		/// </returns>
		static string ShrinkName(string input)
		{
			// Names over 200 chars become 80 + 40 + 80 = 200 chars, so the result never exceeds
			// the limit.
			if (!string.IsNullOrEmpty(input) && input.Length > MAX_NAME_LENGTH)
			{
			  var result = new StringBuilder();
        result.Append(input.Substring(0, HEAD_AND_TAIL_LENGTH));
        // The middle is hashed rather than dropped so two long names that share head and tail
        // still differ. For 250 chars the middle is 90 chars.
        result.Append(GetSHAHashString(input.Substring(HEAD_AND_TAIL_LENGTH, input.Length - (HEAD_AND_TAIL_LENGTH * 2))));
        result.Append(input.Substring(input.Length - HEAD_AND_TAIL_LENGTH, HEAD_AND_TAIL_LENGTH));
				input = result.ToString();
			}

			return input;
		}

    static string ShrinkDisplayName(string input)
    {
      if (!string.IsNullOrEmpty(input) && input.Length > MAX_NAME_LENGTH)
      {
        var result = new StringBuilder();
        // 98 + 3 + 99 = 200 chars, the same limit as ShrinkName.
        result.Append(input.Substring(0, DISPLAY_HEAD_LENGTH));
        result.Append(ELLIPSES);
        result.Append(input.Substring(input.Length - DISPLAY_TAIL_LENGTH, DISPLAY_TAIL_LENGTH));
        input = result.ToString();
      }

      return input;
    }

		/// <summary>
		/// Shrink long Display Names to the first 98 chars, an ellipsis and the last (99 - countLength) chars, so the result is 200 - countLength chars long.
		/// If the input is not longer than that it is returned unchanged.
		/// </summary>
		/// <param name="input">Display name to shrink.</param>
		/// <param name="countLength">Number of chars to reserve at the end of the name.</param>
		/// <returns>The shrunk display name.</returns>
    static string ShrinkDisplayName(string input, int countLength)
    {
      // Reserving countLength chars shortens only the tail; a countLength above 99 makes this
      // negative and Substring throws.
      var lengthOfLastPartOriginal = DISPLAY_TAIL_LENGTH - countLength;
      // For countLength 5 the result is 98 + 3 + 94 = 195 chars.
      if (!string.IsNullOrEmpty(input) && input.Length > MAX_NAME_LENGTH - countLength)
      {
        var result = new StringBuilder();
        result.Append(input.Substring(0, DISPLAY_HEAD_LENGTH));
        result.Append(ELLIPSES);
        result.Append(input.Substring(input.Length - lengthOfLastPartOriginal, lengthOfLastPartOriginal));
        input = result.ToString();
      }

      return input;
    }

		private static string GetSHAHashString(string input)
		{
			using (var shaService = new SHA1Managed())
			{
				// UTF-16 bytes are hashed, and 20 hash bytes give 40 hex chars.
				var hashBytes = shaService.ComputeHash(Encoding.Unicode.GetBytes(input));
				var sb = new StringBuilder(hashBytes.Length * 2);

				foreach (byte b in hashBytes)
					sb.Append(b.ToString("X2"));

				return sb.ToString();
			}
		}
	}
}
