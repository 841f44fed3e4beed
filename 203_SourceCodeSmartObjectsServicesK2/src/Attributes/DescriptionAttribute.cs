/*
 * Attaches one fixed description text to a class; the attribute can only be placed on classes, and
 * the text is set once through the constructor.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    using System;

    /// <summary>
    /// Describes a broker class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
