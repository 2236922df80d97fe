namespace DraveRen
{
    /* In the below enum, any higher log levels includes all lower log levels
     * So - if Info is assigned, then Error and Info will be logged but
     * not Debug. If log level of Debug assigned, then all would be logged.
     */
    // Define an enum as a list of named constants with underlying values of a numeric integral type. 
    public enum LogLevel
    {
        /// <summary>
        /// Levels compare by their underlying values, None = 0 up to Debug = 3. Reordering changes
        /// which messages pass a given threshold.
        /// </summary>
        None,
        Error,
        Info,
        Debug
    }
}
