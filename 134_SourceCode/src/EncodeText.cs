using System;
using System.Text;

/// <summary>
/// Summary description for EncodeText
/// </summary>
public static class EncodeText
{
    /// <summary>
    /// Encode text to Base64
    /// </summary>
    /// <param name="input">String to be encoded</param>
    /// <returns>Encoded string</returns>
    public static string Encode64(string input)
    {
        string strReturn = "";
        // This array is replaced on the next line, and GetBytes sizes the result to the UTF-8
        // length. A null input throws.
        byte[] data = new byte[input.Length];
        data = System.Text.Encoding.UTF8.GetBytes(input);
        strReturn = Convert.ToBase64String(data);
        return strReturn;
    }

    /// <summary>
    /// Decode a base64 string
    /// </summary>
    /// <param name="input">Base64 string to be decoded</param>
    /// <returns>Decoded string</returns>
    public static string Decode64(string input)
    {
        string strRetun, strCleanInput;
        try
        {
            // A '+' in Base64 text read from a URL query arrives as a space, so spaces are turned
            // back into '+' before decoding.
            strCleanInput = input.Replace(' ', '+');
            byte[] data = Convert.FromBase64String(strCleanInput);
            strRetun = System.Text.Encoding.UTF8.GetString(data);
            return strRetun;
        }
        catch
        {
            // Any input that is not valid Base64, or a null input, comes back unchanged instead of
            // throwing, so callers cannot tell decoded text from text that was never encoded.
            return input;
        }
    }
}
