/*
 * Builds one line of JavaScript that declares a named variable, formatting the value once at
 * construction.
 */
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms.AppFramework.Runtime.Definition
{
  class JSVariable
  {
    internal readonly string Name;
    private readonly string _initialValue;
    private string _formattedValue;
    private readonly bool _encode;
    private readonly bool _escape;
    private readonly bool _directOutput;

    internal JSVariable(string name, string value, bool encode, bool escape)
    {
      this.Name = name;
      this._initialValue = value;
      this._encode = encode;
      this._escape = escape;
      FormatValue();
    }

    internal JSVariable(string name, string value, bool encode, bool escape, bool directOutput)
    {
      this.Name = name;
      this._initialValue = value;
      this._encode = encode;
      this._escape = escape;
      this._directOutput = directOutput;
      FormatValue();
    }

    /// <summary>
    /// A null value becomes empty. Encoding runs before escaping, and neither is applied to an
    /// empty value.
    /// </summary>
    private void FormatValue()
    {
      this._formattedValue = this._initialValue ?? string.Empty;
      if (!string.IsNullOrEmpty(this._formattedValue))
      {
        if (this._encode)
          this._formattedValue = XmlHelper.XmlEncode(this._formattedValue);
        if (_escape)
          this._formattedValue = BasePage.EscapeStringForJsVariable(_formattedValue, true, false);
      }
    }

    /// <summary>
    /// Example: name x and value a give var x = 'a'; with direct output the result is var x = a; so
    /// the value is emitted unquoted as an expression.
    /// </summary>
    internal string GetValue()
    {
      string fullvariable = $@"var {Name} = '{_formattedValue}';";

      if (_directOutput)
        fullvariable = $@"var {Name} = {_formattedValue};";

      return fullvariable;
    }
  }
}
