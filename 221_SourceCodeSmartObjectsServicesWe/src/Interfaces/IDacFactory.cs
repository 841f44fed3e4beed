/*
 * Contract that produces a new Dac instance on each call to Create.
 */
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface IDacFactory
    {
        Dac Create();
    }
}
