/*
 * Lets an action report a list of special variable names.
 */
using SourceCode.Install.VariableStore;
namespace SourceCode.Install.Package.Actions
{
    public interface ISpecialVariableStorage
    {
        System.Collections.Generic.List<string> GetSpecialVariables();
    }
}
