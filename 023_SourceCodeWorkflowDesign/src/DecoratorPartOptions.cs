namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Decorator part options.
    /// </summary>
    public enum DecoratorPartOptions : byte
    {
        /// <summary>
        /// Simple list.
        /// </summary>
        SimpleList,

        /// <summary>
        /// Numbered list.
        /// </summary>
        NumberedList,

        /// <summary>
        /// Bulleted list.
        /// </summary>
        BulletedList,

        /// <summary>
        /// XML encode.
        /// </summary>
        XmlEncode,

        /// <summary>
        /// XML decode.
        /// </summary>
        XmlDecode,

        /// <summary>
        /// Flatten list.
        /// </summary>
        FlattenList,

        /// <summary>
        /// XML list.
        /// </summary>
        XmlList,

        /// <summary>
        /// Closes a decorated run of parts.
        /// </summary>
        EndDecorator
    }
}
