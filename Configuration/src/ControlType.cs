namespace Configuration {
    /// <summary>
    /// Control type
    /// </summary>
    public enum ControlType {
        /// <summary>
        /// none
        /// </summary>
        none = 0,
        /// <summary>
        /// single line
        /// </summary>
        SingleLine = 1,
        /// <summary>
        /// multi line
        /// </summary>
        MultiLine = 2,
        /// <summary>
        /// local time calendar
        /// </summary>
        Calendar = 3,
        /// <summary>
        /// utc time calendar
        /// </summary>
        UtcCalendar = 4,
        /// <summary>
        /// single select box
        /// </summary>
        SingleSelect = 5,
        /// <summary>
        /// multi select box
        /// </summary>
        MultiSelect = 6,
        /// <summary>
        /// Distribution Status
        /// </summary>
        DistStatus = 7,
        /// <summary>
        /// Distribution destination
        /// </summary>
        DistDestination = 8,
        /// <summary>
        /// check box
        /// </summary>
        Checkbox = 9,
        /// <summary>
        /// read only
        /// </summary>
        ReadOnly = 10,
        /// <summary>
        /// hidden
        /// </summary>
        Hidden = 11,

        File = 12,
        /// <summary>
        /// link to other objects
        /// </summary>
        LINK = 13,

        FILEUPLOAD = File,
        TRUEORFALSE = Checkbox,
        DROPDOWNLIST = SingleSelect,
        DISTRIBUTION = DistStatus,
        DISTRIBUTIONRECIPIENTS = DistDestination
    }
}
