/*
 * Holds the options a logger reads: whether logging is on, the lowest severity written, the file
 * path, and flags for cross-process locking, forced flushing and server-side writing.
 */
using System;


namespace GenieLog
{
    public struct LogSettings
    {
        public bool LoggingEnabled;
        public LogActionType MinLogLevel;
        public String FilePath;
        public bool MultiInstance;
        public bool bForceFlush;
        public bool bIsServerLog;

        /// <summary>
        /// The flush and server flags default to false when omitted.
        /// </summary>
        public LogSettings(bool _LoggingEnabled, LogActionType _MinLogLevel, String _FilePath, bool _MultiInstance, bool _ForceFlush = false, bool _IsServerLog = false)
        {
            this.LoggingEnabled = _LoggingEnabled;
            this.MinLogLevel = _MinLogLevel;
            this.FilePath = _FilePath;
            this.MultiInstance = _MultiInstance;
            this.bForceFlush = _ForceFlush;
            this.bIsServerLog = _IsServerLog;
        }
    }
}
