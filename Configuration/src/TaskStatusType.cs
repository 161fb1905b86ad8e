namespace Configuration {
    /// <summary>
    /// Task execution status
    /// </summary>
    public enum TaskStatusType {
        /// <summary>
        /// initialize
        /// </summary>
        Initialize,
        /// <summary>
        /// Task finished
        /// </summary>
        Finished,
        /// <summary>
        /// Task stopped by error
        /// </summary>
        Error
    }
}
