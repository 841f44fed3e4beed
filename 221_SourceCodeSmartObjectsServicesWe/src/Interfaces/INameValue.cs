/*
 * Contract for a plain name and value pair of strings.
 */
namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface INameValue
    {
        string Name { get; set; }
        string Value { get; set; }
    }
}
