/*
 * Describes one method of a service object: its names, kind, parameters, and lists of input,
 * required-input, required-parameter and output names, any of which may be null.
 */
namespace SourceCode.JsServiceProvider.Domain.Models;

/// <summary>
/// A method of a service object.
/// </summary>
public interface IMethodModel
{
    string SystemName { get; set; }

    string? DisplayName { get; set; }

    string? Description { get; set; }

    MethodType Type { get; set; }

    IReadOnlyList<IPropertyModel>? Parameters { get; }

    IReadOnlyList<string>? Inputs { get; }

    IReadOnlyList<string>? RequiredInputs { get; }

    IReadOnlyList<string>? RequiredParameters { get; }

    IReadOnlyList<string>? Outputs { get; }
}
