/*
 * Wraps a string in a JSON object with a single property, so callers can tell success from error
 * by the key alone.
 */
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Config.ServerResult
{
    public static class Result
    {
        /// <summary>
        /// ResultType.Success gives {"Success": result}, and every other value gives {"Error":
        /// result}. Default serializer settings apply, so a null result is written as null.
        /// </summary>
        public static string WrapResultToJson(string result, ResultType resultType)
        {
            if (resultType == ResultType.Success)
            {
                return JsonConvert.SerializeObject(new SuccessResult(result));
            }
            else
            {
                return JsonConvert.SerializeObject(new ErrorResult(result));
            }
        }
    }

    public class ErrorResult
    {
        public ErrorResult(string error)
        {
            Error = error;
        }
        public string Error { get; set; }
    }

    public class SuccessResult
    {
        public SuccessResult(string result)
        {
            Success = result;
        }
        public string Success { get; set; }
    }

    /// <summary>
    /// Pairs a numeric id with a path, and is serialized by its property names like the other two.
    /// </summary>
    public class CategoryResult
    {
        public CategoryResult(int id, string path)
        {
            Id = id;
            Path = path;
        }
        public int Id { get; set; }
        public string Path { get; set; }
    }
}
