namespace Configuration {
    /// <summary>
    /// Entity type.
    /// </summary>
    public enum EntityType {
        /// <summary>
        /// key:   number / text
        /// value: text
        /// </summary>
        List,
        /// <summary>
        /// key:   number / text
        /// value: number / text
        /// </summary>
        Table,
        /// <summary>
        /// key:   number / text
        /// value: number / text
        /// split: on
        /// </summary>
        Table_V2,
        /// <summary>
        /// key:   text (regex)
        /// value: number (scan no) / text (capture group)
        /// </summary>
        Scan,
        /// <summary>
        /// key:   number / text
        /// value: text
        /// </summary>
        Tree,
        /// <summary>
        /// key:   text
        /// value: number / text
        /// </summary>
        TreeContent,
        /// <summary>
        /// key:   number / text
        /// value: text
        /// </summary>
        Language
    }
}
