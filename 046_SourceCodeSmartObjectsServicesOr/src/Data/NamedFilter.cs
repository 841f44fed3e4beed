namespace SourceCode.SmartObjects.Services.Oracle.Data
{
    /// <summary>
    /// A comparison of a where clause with the parameter that carries its value.
    /// </summary>
    internal class NamedFilter<TComparison, TParameter>
    {
        public NamedFilter(TComparison comparison, TParameter parameter)
        {
            Comparrison = comparison;
            Parameter = parameter;
        }

        public TComparison Comparrison { get; }

        public TParameter Parameter { get; }
    }
}
