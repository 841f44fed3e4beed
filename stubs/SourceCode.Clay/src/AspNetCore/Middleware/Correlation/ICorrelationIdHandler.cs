// Stand-in for SourceCode.Clay's correlation id handler service; the provider registers it and calls none of its members.
namespace SourceCode.Clay.AspNetCore.Middleware.Correlation;

public interface ICorrelationIdHandler
{
}
