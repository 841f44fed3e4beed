namespace SourceCode.Data
{
    using System;
    using System.Data;

    /// <summary>
    /// Provides instance methods to produce instances of <see cref="DbRefValue{T}"/>.
    /// </summary>
    public static class DbRefValue
    {
        /// <summary>
        /// Returns a new parameter setup with input initial value and output result value, the typical mode.
        /// </summary>
        /// <typeparam name="T">The .NET Framework <see langword="Type"/> of the value.</typeparam>
        /// <param name="value">The initial value of the parameter.</param>
        /// <returns>The parameter setup containing <paramref name="value"/>.</returns>
        /// <example>
        /// Use as an input parameter with output value for stored procedures.
        /// </example>
        /// <include file="..\..\DocumentationExamples\DbRefValue+Create-1.xml" path="//Example/*" />
        public static DbRefValue<T> Create<T>(T value)
        {
            // InputOutput sends the value and also reads back what the procedure writes to it.
            return new DbRefValue<T>(ParameterDirection.InputOutput, value);
        }

        /// <summary>
        /// Returns a parameter that initializes to the default value for its type and produces an output value.
        /// </summary>
        /// <typeparam name="T">The .NET Framework <see langword="Type"/> of the value.</typeparam>
        /// <returns>The parameter setup initially containing a <typeparamref name="T"/> default value.</returns>
        /// <example>
        /// Use as output value for stored procedures with <see langword="out"/>-like parameters.
        /// </example>
        /// <include file="..\..\DocumentationExamples\DbRefValue+Create-2.xml" path="//Example/*" />
        public static DbRefValue<T> Create<T>()
        {
            // Output only, so the initial default(T) value is not sent.
            return new DbRefValue<T>(ParameterDirection.Output);
        }

        /// <summary>
        /// Returns a parameter setup for the stored procedure return value.
        /// </summary>
        /// <include file="..\..\DocumentationExamples\DbRefValue+CreateReturn.xml" path="//Example/*" />
        public static DbRefValue<int> CreateReturn()
        {
            // The return value of a stored procedure is always an int, so this is not generic.
            return new DbRefValue<int>(ParameterDirection.ReturnValue);
        }
    }
}
