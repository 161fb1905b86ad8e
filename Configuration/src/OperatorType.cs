namespace Configuration {
    /// <summary>
    /// Members have no explicit values, so reordering them changes their stored numbers.
    /// </summary>
    public enum OperatorType {
        Equal,
        Inclusive,
        Exclusive
    }

    public enum QueryType {
        /// <summary>
        /// query
        /// </summary>
        Query,
        /// <summary>
        /// folder
        /// </summary>
        Folder,
        /// <summary>
        /// archive
        /// </summary>
        Archive
    }
}
