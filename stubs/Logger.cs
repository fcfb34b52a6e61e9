// Stand-in for Enterprise Library's Logging block, which no registry here serves: only the member that
// the project calls, handing each entry to System.Diagnostics.Trace, whose listeners the program sets.
namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    #region References

    using System;
    using System.Diagnostics;

    #endregion

    /// <summary>
    /// Writes log entries.
    /// </summary>
    public static class Logger
    {
        #region Methods

        /// <summary>
        /// Writes one entry, formatted as time, category, severity, title and message, to the trace listeners.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="category">The category.</param>
        /// <param name="priority">The priority.</param>
        /// <param name="eventId">The event id.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="title">The title.</param>
        public static void Write(object message, string category, int priority, int eventId, TraceEventType severity, string title)
        {
            Trace.WriteLine(string.Format("{0:O} [{1}] {2} {3}: {4}", DateTime.Now, category, severity, title, message));
        }

        #endregion
    }
}
