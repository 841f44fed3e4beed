namespace SourceCode.Data.DacClient
{
    /// <summary>
    /// A named value for a <see cref="DacCommand"/>. The name may carry the leading '@' or not.
    /// </summary>
    public sealed class DacParameter
    {
        public DacParameter()
        {
        }

        public DacParameter(string parameterName, object value)
        {
            this.ParameterName = parameterName;
            this.Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }
}
