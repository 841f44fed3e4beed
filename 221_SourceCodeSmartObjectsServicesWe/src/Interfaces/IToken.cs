using SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    /// <summary>
    /// Contract that creates a token string and validates one, exposing the result through IsValid.
    /// </summary>
    public interface IToken
    {
        bool IsValid { get; set; }

        Token Validate(string token);

        string Create();
    }
}
