namespace torneTec.Common.ManagedAbstractionLayer.EventLogSubstitute
{
    #region enum EventLogEntryType

    /// <summary>
    /// Specifies the event type of an event log entry.
    /// </summary>
    public enum EventLogEntryType
    {
        /// <summary>
        /// ToString of these names is written into the log line, so renaming a member changes the
        /// file format.
        /// </summary>
        Error = 1,
        Warning = 2,
        Information = 4,
    }

    #endregion
}
