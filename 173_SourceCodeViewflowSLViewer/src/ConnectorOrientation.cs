namespace SourceCode.Viewflow.SLViewer
{
    /// <summary>
    /// Indicates the orientation of an edge connector.
    /// </summary>
    public enum ConnectorOrientation
    {
        /// <summary>
        /// No direction.
        /// </summary>
        None,
        /// <summary>
        /// The connector is positioned at the left, facing to the left.
        /// </summary>
        Left,
        /// <summary>
        /// The connector is positioned at the top, facing upwards.
        /// </summary>
        Top,
        /// <summary>
        /// The connector is positioned at the right, facing to the right.
        /// </summary>
        Right,
        /// <summary>
        /// The connector is positioned at the bottom, facing downwards.
        /// </summary>
        Bottom
    }
}
