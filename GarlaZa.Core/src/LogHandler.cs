namespace GarlaZa.Core
{
	/// <summary>
	/// Handles event logging.
	/// </summary>
	public static class LogHandler
	{
		/// <summary>
		/// Routine to write log entry.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="type">Log entry type.</param>
		public static void WriteLogEntry(string message, LogEntryType type)
		{
			// Entries without an explicit source are written under the source name "GarlaZa".
			WriteLogEntry("GarlaZa", message, type);
		}

		/// <summary>
		/// Routine to write log entry.
		/// </summary>
		public static void WriteLogEntry(string source, string message, LogEntryType type)
		{
			// Any failure while writing, for example a missing event source or lacking permission,
			// is swallowed so logging never breaks the caller.
			try
			{
				// The cast relies on the enum values 1, 2 and 4 matching
				// System.Diagnostics.EventLogEntryType Error, Warning and Information.
				System.Diagnostics.EventLog.WriteEntry(source, message, (System.Diagnostics.EventLogEntryType)type);
			}
			catch
			{
				// Ignore - no operation.
			}
		}
	}
}
