/*
 * Escapes text by writing control characters 0–31 and 127, plus '#', '%' and '&', as an underscore
 * before each hex byte of their UTF-8 encoding. It also doubles underscores and turns a trailing
 * dot into "_2E". The escape set is built once on first read and cached.
 */
namespace SourceCode.SharePoint15.Client.Shared
{
	using System;
	using System.Text;
	
	public static class FilesHelper
	{
		private static string _invalidSpecialChars;

		/// <summary>
		/// Gets the invalid special chars.
		/// </summary>
		/// <value>
		/// The invalid special chars.
		/// </value>
		public static string InvalidSpecialChars
		{
			get
			{
				if (_invalidSpecialChars == null)
				{
					StringBuilder sChars = new StringBuilder();
					for (int i = 0; i < 32; )
					{
						// The post-increment inside the cast appends chars 0 through 31.
						sChars.Append((char)i++);
					}
					sChars.Append((char)127);
					sChars.Append("#%&");
					_invalidSpecialChars = sChars.ToString();
				}
				return _invalidSpecialChars;
			}
		}

		/// <summary>
		/// Parses the invalid special chars.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns></returns>
		public static string ParseInvalidSpecialChars(string text)
		{
			byte[] numArray = new byte[10];
			int num1 = 0;
			int length = text.Length;
			StringBuilder stringBuilder = new StringBuilder();
			for (int index = 0; index < length; ++index)
			{
				char ch = text[index];
				// A final dot is skipped here and written as "_2E" after the loop, so "file."
				// becomes "file_2E".
				if (ch == '.' && index == length - 1)
					break;
				if (ch == '_')
				{
					// Doubling keeps a literal underscore apart from an escape marker, so "a_b"
					// becomes "a__b".
					stringBuilder.Append('_');
					stringBuilder.Append('_');
				}
				else if (FilesHelper.InvalidSpecialChars.IndexOf(ch) != -1)
				{
					// Every listed character is one UTF-8 byte, so '#' gives "_23".
					num1 = Encoding.UTF8.GetBytes(text, index, 1, numArray, 0);
					for (int index1 = 0; index1 < num1; ++index1)
					{
						stringBuilder.Append('_');
						stringBuilder.Append(numArray[index1].ToString("X2"));
					}
				}
				else
					stringBuilder.Append(ch);
			}
			if (length > 0 && text[length - 1] == '.')
				stringBuilder.Append("_2E");
			return stringBuilder.ToString();
		}
	}
}
