namespace CyreNix
{
    /// <summary>
    /// CyreNix constants.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Default talverio sketch name.
        /// </summary>
        public const string TALVERIO_SKETCH_NAME_DEFAULT = "Talverio Sketch";

        /// <summary>
        /// Talverio client graphics collection name.
        /// </summary>
        public const string TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME = "Talverio Client Graphics Collection";

        /// <summary>
        /// Talverio graphics data set collection name.
        /// </summary>
        public const string TALVERIO_GRAPHICSDATASET_COLLECTION_NAME = "Talverio Graphics Data Set Collection";

        /// <summary>
        /// Registry key for user config
        /// </summary>
        public const string TALVERIO_REGISTRY_KEY = "SOFTWARE\\www.talverio.com\\InventorPlugin";
                
    }
}
