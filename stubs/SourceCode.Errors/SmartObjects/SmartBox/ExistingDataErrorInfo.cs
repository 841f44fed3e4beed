// Stand-in for the errors library (SourceCode.Errors): a SmartBox publish that the data already stored
// in a property does not allow.
namespace SourceCode.Errors.SmartObjects.SmartBox
{
    public class ExistingDataErrorInfo : ErrorInfo
    {
        public enum ExistingDataMismatch
        {
            Unique,
            Key,
            Size,
            Encrypt,
            ByteLength
        }

        public ExistingDataErrorInfo(string property, ExistingDataMismatch mismatch)
        {
            Property = property;
            Mismatch = mismatch;
        }

        public string Property { get; private set; }

        public ExistingDataMismatch Mismatch { get; private set; }
    }
}
