using System;
using System.Collections.Generic;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Clearscript;

public class ExecuteInputModelCollection : IExecuteInputModelCollection
{
    private TypeConverter _converter = new TypeConverter();

    internal List<(string InputName, dynamic Value, Types Type)> Items { get; set; } = new List<(string InputName, dynamic Value, Types Type)>();

    public ExecuteInputModelCollection()
    {
        _converter = new TypeConverter();
    }

    internal ExecuteInputModelCollection(TypeConverter converter)
    {
        _converter = converter;
    }

    /// <summary>
    /// Adds a named input value to the collection, converting it based on the specified <paramref name="type"/>.
    /// </summary>
    /// <param name="name">The name of the input parameter or property.</param>
    /// <param name="type">The expected <see cref="Types"/> for the value.</param>
    /// <param name="value">The raw input value to be converted.</param>
    public void Add(string name, string type, object value)
    {
        // The type name must match a Types member exactly; Enum.Parse throws on an unknown or
        // differently cased name.
        var valueType = (Types)Enum.Parse(typeof(Types), type);
        var convertedValue = _converter.ConvertToJs(valueType, value);
        // Duplicate names are kept as separate entries in insertion order rather than overwriting.
        Items.Add((name, convertedValue, valueType));
    }
}
