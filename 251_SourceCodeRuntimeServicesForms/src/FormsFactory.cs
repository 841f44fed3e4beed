using SourceCode.ComponentModel;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Runtime.Services.Forms
{
    #region IBaseFactory

    /// <summary>
    /// Defines an abstract factory contract for creating Runtime instance of Forms things from Authoring objects and 
    /// applying changes back.
    /// </summary>
    /// <typeparam name="T">Type to create.</typeparam>
    public interface IBaseFactory<T> : IDisposable
    {
        /// <summary>
        /// Generates the part.
        /// </summary>
        /// <param name="instance">The Authoring object to generate from.</param>
        /// <param name="options">Options.</param>
        /// <param name="itemResult">Resulting complex type.</param>
        void Generate(T instance, GetItemOptions options, ref GetItemResult itemResult);

        /// <summary>
        /// Applies the changes back to the instance.
        /// </summary>
        /// <param name="rootComplexType">Root complex type (RDP).</param>
        /// <param name="instance">Authoring object instance to apply on.</param>
        void ApplyChanges(ComplexType rootComplexType, T instance);

        /// <summary>
        /// Adds the error message for the given complex type so that its consumed by the top level form.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        /// <param name="message">Message, normally an exception message.</param>
        void AddErrorMessage(ComplexType complexType, string message);

        /// <summary>
        /// Gets the error messages.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        /// <returns>An array of error messages.</returns>
        List<string> GetErrorMessages(ComplexType complexType);

        /// <summary>
        /// Removes the error messages.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        void RemoveErrorMessages(ComplexType complexType);
    }

    #endregion

    #region ICustomControlFactory

    /// <summary>Defines the interface for the factory for <see cref="Control"/></summary>
    public interface ICustomControlFactory : IDisposable
    {
        /// <summary>Create complex type fit into the given result</summary>
        /// <param name="instance">Authoring object</param>
        /// <param name="options">Options</param>
        /// <param name="itemResult">Result</param>
        void Generate(Control instance, GetItemOptions options, ref GetItemResult itemResult);

        /// <summary>Apply any changes</summary>
        /// <param name="rootComplexType">Root complex type</param>
        /// <param name="instance">Authoring object impl</param>
        void ApplyChanges(ComplexType rootComplexType, Control instance);
    }

    #endregion

    #region IDefinitionProvider

    /// <summary>
    /// Defines an interface for getting the definition for Smart Links feature of the Designer.
    /// </summary>
    public interface IDefinitionProvider
    {
        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <param name="complexType">Type of the complex.</param>
        /// <returns>XML definition of the Authoring Object.</returns>
        string GetDefinition(ComplexType complexType);
    }

    #endregion

    #region IFiltersExpressionFactory

    /// <summary>Defines the interface for the factory for <see cref="SourceCode.Forms.Authoring.Filters.Expression"/></summary>
    public interface IFiltersExpressionFactory : IBaseFactory<SourceCode.Forms.Authoring.Filters.Expression>, IDisposable
    {
        /// <summary>Create complex type fit into the given result</summary>
        /// <param name="instance">Authoring object</param>
        /// <param name="options">Options</param>
        /// <param name="itemResult">Result</param>
        /// <param name="container">Container</param>
        void Generate(SourceCode.Forms.Authoring.Filters.Expression instance, GetItemOptions options, ref GetItemResult itemResult, PersistableObject container);

        /// <summary>Apply any changes</summary>
        /// <param name="rootComplexType">Root complex type</param>
        /// <param name="instance">Authoring object impl</param>
        /// <param name="container">Container</param>
        void ApplyChanges(ComplexType rootComplexType, SourceCode.Forms.Authoring.Filters.Expression instance, PersistableObject container);
    }

    #endregion

    #region ICache

    /// <summary>
    /// Contract for simple cache implementation, allows consumer to get value by key and supports enumeration.
    /// </summary>
    /// <typeparam name="T">Type of data to cache.</typeparam>
    public interface ICache<T> : IDisposable, IEnumerable<KeyValuePair<string, T>>
    {
        /// <summary>
        /// Gets or sets the value with the specified key.
        /// </summary>
        /// <value>The value.</value>
        T this[string key] { get; set; }
        
        /// <summary>
        /// Adds the given value with the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value to store.</param>
        void Add(string key, T value);

        /// <summary>
        /// Removes the value with the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        void Remove(string key);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();
    }

    #endregion
}
