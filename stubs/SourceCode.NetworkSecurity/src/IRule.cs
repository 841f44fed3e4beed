// Stand-in for SourceCode.NetworkSecurity's rule contract.
namespace SourceCode.NetworkSecurity;

/// <summary>
/// A network rule that a value must pass before it is used.
/// </summary>
public interface IRule<in T>
{
    Task<bool> ValidateAsync(T value, CancellationToken cancellationToken = default);
}
