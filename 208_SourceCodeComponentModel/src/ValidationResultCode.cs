namespace SourceCode.ComponentModel
{
    /// <summary>
    /// The codes of validation and comparison results, as the deployment names them: the missing
    /// member codes are those of <see cref="StandardValidationCodes"/>; the data type mismatches
    /// follow them.
    /// </summary>
    public enum ValidationResultCode
    {
        ValidationFailedMessageErrorCode = StandardValidationCodes.General,
        PropertyDoesNotExistsErrorCode = StandardValidationCodes.PropertyNotFound,
        MethodDoesNotExistsErrorCode = StandardValidationCodes.MethodNotFound,
        TypeDoesNotExistsErrorCode = StandardValidationCodes.TypeNotFound,
        ArgumentDoesNotExistsErrorCode = StandardValidationCodes.ParameterNotFound,
        FileDoesNotExistsErrorCode = StandardValidationCodes.FileNotFound,
        DataTypeDoesNotMatchErrorCode = StandardValidationCodes.ReturnTypeMismatch + 1,
        DataTypesDoNotMatchErrorCode,
        ArrayDataTypesDoNotMatchErrorCode
    }
}
