// Stand-in for dotless.Core's logger contract: what the LESS compiler reports while it compiles.
namespace dotless.Core.Loggers
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);
    }
}
