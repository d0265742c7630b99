namespace CyreNix
{
    /// <summary>
    /// Export type.
    /// </summary>
    public enum ExportTypeEnum
    {
        /// <summary>
        /// Export to a Inventor Sketch Model (does not consider convex / concave).
        /// </summary>
        SketchModel,

        /// <summary>
        /// Export to a Inventor 3D ObjectModel (does not consider convex / concave).
        /// </summary>
        ObjectModel,

        /// <summary>
        /// Export to a Inventor TransientModel (does not consider convex / concave).
        /// </summary>
        TemporaryModel,
    }
}
