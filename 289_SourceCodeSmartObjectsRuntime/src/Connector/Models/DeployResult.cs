/*
 * Immutable outcome of a deployment. The constructor is private, so results are created only
 * through Success or Failure.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Models
{
    public class DeployResult
    {
        public bool IsSuccess { get; }
        public string StatusMessage { get; }

        DeployResult(bool isSuccess, string statusMessage)
        {
            IsSuccess = isSuccess;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// The message defaults to an empty string; ConnectorService passes none.
        /// </summary>
        public static DeployResult Success(string message = "")
        {
            return new DeployResult(true, message);
        }

        public static DeployResult Failure(string message)
        {
            return new DeployResult(false, message);
        }
    }
}
