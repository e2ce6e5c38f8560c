namespace Ralrazo.NewCore.Logging
{
    /// <summary>
    /// Indicates the severity of a log message
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// A debug message
        /// </summary>
        Debug = 0,

        /// <summary>
        /// An informational message
        /// </summary>
        Info,

        /// <summary>
        /// A warning message
        /// </summary>
        Warning,

        /// <summary>
        /// An error message
        /// </summary>
        Error,

        /// <summary>
        /// A critical exception 
        /// </summary>
        Critical
    }
}
